using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The battle world over a walk graph: the graph covers the active graph node, and its
    /// obstacles are the solid terrain colliders under that node. A scan asked for with ScanGraph
    /// runs at the next LateUpdate, so terrain made or destroyed in the same frame is counted.
    /// </summary>
    public class GraphWorld : World
    {
        public Transform GraphNode { get; protected set; }

        /// <summary>
        /// Bounds of the terrain found by the last scan.
        /// </summary>
        public List<Bounds> Obstacles { get; } = new List<Bounds>();

        public bool IsScanPending { get; protected set; }

        protected override void DoClose()
        {
            GraphNode = null;
            Obstacles.Clear();
            base.DoClose();
        }

        public void ActiveGraph(Transform node)
        {
            GraphNode = node;
            ScanGraph();
        }

        public void ScanGraph()
        {
            IsScanPending = true;
        }

        public void LateUpdate()
        {
            if (!IsScanPending || GraphNode == null) return;
            IsScanPending = false;

            Obstacles.Clear();
            foreach (var c in GraphNode.GetComponentsInChildren<Collider2D>())
            {
                if (c.isTrigger || c.gameObject.layer != CommonConsts.kLAYER_TERRAIN) continue;
                Obstacles.Add(c.bounds);
            }
        }
    }
}
