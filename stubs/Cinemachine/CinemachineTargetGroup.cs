// Stand-in for Cinemachine.CinemachineTargetGroup (Cinemachine plug-in): its transform sits at the
// weighted centre of its targets.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        /// Moves the group's transform to the weighted mean position of its targets with weight.
        internal void UpdateCenter()
        {
            Vector3 sum = Vector3.zero;
            float total = 0f;
            foreach (Target t in m_Targets)
            {
                if (t.target == null || t.weight <= 0f) { continue; }
                sum += t.target.position * t.weight;
                total += t.weight;
            }
            if (total > 0f) { transform.position = sum * (1f / total); }
        }
    }
}
