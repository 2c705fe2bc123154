// Stand-in for Cinemachine.CinemachineBrain (Cinemachine plug-in): picks the live virtual camera
// and moves its own camera there after each frame's updates.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        /// The enabled virtual camera of highest priority; among equals, the latest enabled or moved
        /// to the top.
        public CinemachineVirtualCameraBase ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (CinemachineVirtualCameraBase vcam in CinemachineVirtualCameraBase.Live)
                {
                    if (vcam == null || !vcam.isActiveAndEnabled) { continue; }
                    if (best == null || vcam.Priority > best.Priority || (vcam.Priority == best.Priority && vcam.stamp > best.stamp))
                    {
                        best = vcam;
                    }
                }
                return best;
            }
        }

        void LateUpdate()
        {
            CinemachineVirtualCameraBase vcam = ActiveVirtualCamera;
            if (vcam == null) { return; }
            CameraState state = vcam.UpdateState(Time.deltaTime);
            Vector3 pos = state.FinalPosition;
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            Camera cam = GetComponent<Camera>();
            if (cam != null && vcam is CinemachineVirtualCamera v) { cam.orthographicSize = v.m_Lens.OrthographicSize; }
        }
    }
}
