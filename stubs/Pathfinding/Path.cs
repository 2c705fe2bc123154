// Stand-in for Pathfinding.Path and OnPathDelegate (A* Pathfinding Project): a computed path as the
// Seeker hands it to its caller.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        internal Path(List<Vector3> vectorPath)
        {
            this.vectorPath = vectorPath;
        }

        /// True when no path could be delivered (for example, the request was cancelled).
        public bool error;

        /// The path's points, from start to end, in world space.
        public List<Vector3> vectorPath;
    }
}
