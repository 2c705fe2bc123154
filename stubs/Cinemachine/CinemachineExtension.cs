// Stand-in for Cinemachine.CinemachineExtension (Cinemachine plug-in): a component beside a
// virtual camera that adjusts the camera's state after each pipeline stage.
using System;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineExtension : MonoBehaviour
    {
        [NonSerialized] CinemachineVirtualCameraBase vcam;

        /// Attaches this extension to the virtual camera on the same object.
        protected virtual void Awake()
        {
            vcam = GetComponent<CinemachineVirtualCameraBase>();
            if (vcam != null && !vcam.extensions.Contains(this)) { vcam.extensions.Add(this); }
        }

        protected virtual void OnDestroy()
        {
            if (vcam != null) { vcam.extensions.Remove(this); }
            vcam = null;
        }

        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);

        internal void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
        }
    }
}
