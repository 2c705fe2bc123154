// Stand-in for Cinemachine.CinemachineCore, CameraState, LensSettings and SaveDuringPlayAttribute
// (Cinemachine plug-in): plain values; nothing is rendered.
using System;
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        CinemachineCore() { }

        /// The steps of a virtual camera's pipeline, in the order they run.
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    /// What a virtual camera's pipeline computes for one frame.
    public struct CameraState
    {
        internal Vector3 RawPosition;

        /// Added to the raw position by extensions.
        public Vector3 PositionCorrection;

        internal Vector3 FinalPosition { get { return RawPosition + PositionCorrection; } }
    }

    [Serializable]
    public struct LensSettings
    {
        /// Half the view's height in world units, for an orthographic camera.
        public float OrthographicSize;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SaveDuringPlayAttribute : Attribute { }
}
