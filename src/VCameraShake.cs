/*
 * Offsets a Cinemachine camera's position by a decaying, oscillating shake. Shake picks one of
 * three configured profiles and runs a scheduled coroutine that writes shakeOffset each frame. The
 * pipeline callback adds that offset as a position correction in the Body stage, so the camera
 * moves only while the coroutine is writing a nonzero offset. The last instance to wake is
 * reachable through Shared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using Sirenix.OdinInspector;

namespace Evnonex
{
    /// <summary>
    /// Base on VolcanoShake
    /// https://github.com/Cinemachine/com.unity.cinemachine/tree/master/Samples~/VolcanoShake
    /// </summary>
    [SaveDuringPlay]
    [AddComponentMenu("")] // Hide in menu
    [ExecuteInEditMode]
    public class VCameraShake : CinemachineExtension
    {
        private static VCameraShake shared;
        public static VCameraShake Shared{get{return shared;}}
        Vector3 shakeOffset = Vector3.zero;
        private bool isInitialized = false;
        public enum ShakeTypes
        {
            LIGHT,
            MEDIUM,
            HEAVY,
        }
        [SerializeField, BoxGroup("Shake")]
        public ShakeDefineData lightShake;
        [SerializeField, BoxGroup("Shake")]
        public ShakeDefineData mediumShake;
        [SerializeField, BoxGroup("Shake")]
        public ShakeDefineData heavyShake;
        Scheduler.UpdateHandle handleShake;

        protected override void PostPipelineStageCallback(
            CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, 
            ref CameraState state, float deltaTime)
        {
            switch (stage)
            {
                case CinemachineCore.Stage.Body:
                    {
                        // The offset is applied only in Body; every other stage leaves the state
                        // untouched.
                        state.PositionCorrection += shakeOffset;
                    }
                    break;

                case CinemachineCore.Stage.Aim:
                    break;
                case CinemachineCore.Stage.Noise:
                    break;
                case CinemachineCore.Stage.Finalize:
                    break;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // A newer instance takes over Shared; in play mode the older component is destroyed,
            // and in edit mode only the reference is replaced.
            if (shared != null && shared != this)
            {
                if (Application.isPlaying)
                {
                    Destroy(shared);
                }
            }
            shared = this;
        }

        void Start()
        {
            Init();
        }

        protected override void OnDestroy()
        {
            handleShake.Invalidate();
            base.OnDestroy();
        }

        void Init()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
        }

        public void Shake(ShakeTypes type)
        {
            // The coroutine runs through the scheduler and is tracked in handleShake, which
            // OnDestroy invalidates.
            CO_Shake(type).StartSchedulerUpdate(ref handleShake);
        }

        System.Collections.IEnumerator CO_Shake(ShakeTypes type)
        {
            ShakeDefineData sdd = default(ShakeDefineData);
            switch (type)
            {
                case ShakeTypes.LIGHT:
                    sdd = lightShake;
                    break;
                case ShakeTypes.MEDIUM:
                    sdd = mediumShake;
                    break;
                case ShakeTypes.HEAVY:
                    sdd = heavyShake;
                    break;
            }

            // The amplitude eases from the profile's amplitude down to 0 over its duration, using
            // the profile's easing type.
            InterpolationFloat ip = new InterpolationFloat() {
                begin = sdd.amplitude,
                end = 0,
                easingFunc = Interpolate.Ease(sdd.easeType)
            };
            ip.Reset(sdd.duration);
            float angle = 0;
            while (ip.IsFinished == false)
            {
                // The angle grows by 360 degrees per second times freq, so with freq 2 a 0.25 s
                // frame adds 180 degrees, which gives two full sine cycles per second.
                angle += Time.deltaTime * 360 * sdd.freq;
                float sin = Mathf.Sin(angle * Mathf.Deg2Rad);
                ip.UpdateTime(Time.deltaTime);
                // Each frame picks a fresh random direction and scales it by the current amplitude
                // and the sine.
                shakeOffset = VectorExtension.RandomDirection(this) * ip.value * sin;
                yield return null;
            }
            // Clearing the offset after the interpolation finishes returns the camera to its
            // unshaken position.
            shakeOffset = Vector3.zero;
        }
    }
}
