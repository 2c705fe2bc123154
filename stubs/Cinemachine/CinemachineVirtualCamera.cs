// Stand-in for Cinemachine.CinemachineVirtualCameraBase and CinemachineVirtualCamera (Cinemachine
// plug-in): a camera placement with a priority; it follows its Follow target in x and y.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        /// Enabled virtual cameras in the order they were enabled or moved to the top.
        internal static readonly List<CinemachineVirtualCameraBase> Live = new List<CinemachineVirtualCameraBase>();
        static int nextStamp;

        public int Priority = 10;

        [NonSerialized] internal int stamp;
        [NonSerialized] internal readonly List<CinemachineExtension> extensions = new List<CinemachineExtension>();

        /// Makes this camera the most recent among cameras of its priority, so it wins their tie.
        public void MoveToTopOfPrioritySubqueue()
        {
            stamp = ++nextStamp;
        }

        void OnEnable()
        {
            if (!Live.Contains(this)) { Live.Add(this); }
            MoveToTopOfPrioritySubqueue();
        }

        void OnDisable()
        {
            Live.Remove(this);
        }

        /// Runs this camera's pipeline for the frame: places it, then lets each enabled extension
        /// adjust the state after every stage.
        internal CameraState UpdateState(float deltaTime)
        {
            var state = new CameraState { RawPosition = PlaceCamera() };
            foreach (CinemachineCore.Stage stage in new[] { CinemachineCore.Stage.Body, CinemachineCore.Stage.Aim, CinemachineCore.Stage.Noise, CinemachineCore.Stage.Finalize })
            {
                foreach (CinemachineExtension ext in extensions.ToArray())
                {
                    if (ext != null && ext.enabled) { ext.InvokePostPipelineStageCallback(this, stage, ref state, deltaTime); }
                }
            }
            return state;
        }

        internal abstract Vector3 PlaceCamera();
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };

        /// The object whose x and y the camera keeps to.
        public Transform Follow { get; set; }

        internal override Vector3 PlaceCamera()
        {
            if (Follow != null)
            {
                Follow.GetComponent<CinemachineTargetGroup>()?.UpdateCenter();
                Vector3 target = Follow.position;
                transform.position = new Vector3(target.x, target.y, transform.position.z);
            }
            return transform.position;
        }
    }
}
