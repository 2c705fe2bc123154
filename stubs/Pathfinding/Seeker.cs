// Stand-in for Pathfinding.Seeker (A* Pathfinding Project). There is no navigation graph here: the
// path found is the straight segment from start to end, delivered to the callback on a later frame
// as A*'s asynchronous search would. One request is in flight per seeker; a new one replaces it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace Pathfinding
{
    public class Seeker : MonoBehaviour
    {
        sealed class Request
        {
            public Path path;
            public OnPathDelegate callback;
            public bool cancelled;
        }

        Request current;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            // A request still in flight is dropped without a callback, as A* does on a new request.
            if (current != null)
            {
                current.cancelled = true;
            }
            var request = new Request
            {
                path = new Path(new List<Vector3> { start, end }),
                callback = callback,
            };
            current = request;
            Engine.Schedule(() => true, () => Deliver(request));
            return request.path;
        }

        /// Cancels the request in flight: its path is marked as an error; with abort the callback is
        /// never called, otherwise it still gets the failed path.
        public void CancelCurrentPathRequest(bool abort = true)
        {
            if (current == null)
            {
                return;
            }
            current.path.error = true;
            if (abort)
            {
                current.cancelled = true;
                current = null;
            }
        }

        void Deliver(Request request)
        {
            if (current == request)
            {
                current = null;
            }
            if (request.cancelled || this == null)
            {
                return;
            }
            request.callback?.Invoke(request.path);
        }
    }
}
