// Stand-in for UnityEngine.Camera and Ray (Unity engine): an orthographic camera looking along +z,
// converting points of the 1280x720 screen to the world; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> enabledCameras = new List<Camera>();

        float m_OrthographicSize = 5f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;

        /// The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in enabledCameras)
                {
                    if (c.CompareTag("MainCamera")) { return c; }
                }
                return enabledCameras.Count > 0 ? enabledCameras[0] : null;
            }
        }

        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// Screen pixels (z = distance in front of the camera) to a world point.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            return new Vector3(
                cam.x + (position.x / Screen.width * 2f - 1f) * halfW,
                cam.y + (position.y / Screen.height * 2f - 1f) * halfH,
                cam.z + position.z);
        }

        /// Starts on the near plane under the screen point and points along the view (+z).
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), new Vector3(0f, 0f, 1f));
        }

        /// Whether the point lies in the view's rectangle (depth is not culled).
        internal bool Sees(Vector3 p)
        {
            Vector3 cam = transform.position;
            return Math.Abs(p.x - cam.x) <= orthographicSize * aspect && Math.Abs(p.y - cam.y) <= orthographicSize;
        }

        void OnEnable() { if (!enabledCameras.Contains(this)) { enabledCameras.Add(this); } }

        void OnDisable() { enabledCameras.Remove(this); }
    }
}
