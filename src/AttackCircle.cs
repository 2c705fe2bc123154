/*
 * Draws a ring-shaped attack area and can flash it for a set time. Awake caches the sensor,
 * collider, donut mesh and renderer, and it records the material's starting tint and the ring
 * thickness. The flashing coroutine, ClearFlashing and Clear all put those two recorded values
 * back. While it flashes, the ring is drawn twice as thick. Its tint follows an exponential ease
 * from 0 to 1, read through the flashingColors gradient when one is set, or blended from white to
 * the recorded tint otherwise. Init and Clear reset the ring when it is taken from or returned to
 * the pool.
 */
using System.Collections;
using Chronos;
using UnityEngine;

namespace Evnonex
{
    [RequireComponent(typeof(DonutMesh))]
    public class AttackCircle : MonoBehaviour, IPoolable, IClearInit {
        [HideInInspector]
        public TargetSensor CachedSensor {get; protected set;}
        [HideInInspector]
        public CircleCollider2D CachedCircleCollider {get; protected set;}
        private DonutMesh donut;
        private Renderer cachedRenderer;
        public Gradient flashingColors;
        private Color original;
        [HideInInspector]
        public Timeline timeline;
        private float donutThickness;
        
        private void Awake() {
            CachedSensor = GetComponent<TargetSensor>();
            CachedCircleCollider = GetComponent<CircleCollider2D>();
            donut = GetComponent<DonutMesh>();
            cachedRenderer = GetComponent<Renderer>();
            // The resting tint is read once here. Init may later replace it with the gradient's
            // end color.
            original = cachedRenderer.material.GetColor(ShaderConsts.Tint);
            donutThickness = donut.DonutThickness;
        }
        
        private void OnDestroy() {
            Clear();
            this.SafeStopCoroutine(ref routineFlashing);
            cachedRenderer = null;
            donut = null;
            flashingColors = null;
        }

        /// <summary>
        /// Created on the first flash and reused after that. Reset(duration) rewinds it for each
        /// new flash.
        /// </summary>
        private InterpolationFloat ipFlashing;
        private Coroutine routineFlashing;

        /// <summary>
        /// True from SetFlashing until the flash ends or is stopped, because both paths leave
        /// routineFlashing null.
        /// </summary>
        public bool IsFlashing {
            get {
                return routineFlashing != null;
            }
        }

        public void SetFlashing(float duration) {
            this.SafeStartCoroutine(ref routineFlashing, CO_Flashing(duration));
        }

        private IEnumerator CO_Flashing(float duration) {
            if (ipFlashing == null) {
                ipFlashing = new InterpolationFloat();
                ipFlashing.easingFunc = Interpolate.EaseInExpo;
                ipFlashing.begin = 0f;
                ipFlashing.end = 1f;
            }
            ipFlashing.Reset(duration);
            // Doubles the thickness recorded in Awake, not the current one, so flashes never
            // compound. A base of 0.2 gives 0.4 on every flash.
            donut.DonutThickness = donutThickness * 2f;
            if (this.flashingColors != null) {
                while (!ipFlashing.IsFinished) {
                    // Uses the Chronos timeline's delta when one is assigned, so the flash follows
                    // that timeline's time scale. Without one it uses unscaled time and keeps
                    // running when Time.timeScale is 0.
                    ipFlashing.UpdateTime(timeline == null ? Time.unscaledDeltaTime : timeline.deltaTime);
                    Color c = flashingColors.Evaluate(ipFlashing.value);
                    cachedRenderer.material.SetColor(ShaderConsts.Tint, c);
                    yield return null;
                }
            } else {
                while (!ipFlashing.IsFinished) {
                    ipFlashing.UpdateTime(timeline == null ? Time.unscaledDeltaTime : timeline.deltaTime);
                    // At value 0 the tint is pure white, and it reaches the recorded tint at 1.
                    // With EaseInExpo the white holds for most of the duration and fades late.
                    Color c = Color.Lerp(Color.white, this.original, ipFlashing.value);
                    cachedRenderer.material.SetColor(ShaderConsts.Tint, c);
                    yield return null;
                }
            }
            cachedRenderer.material.SetColor(ShaderConsts.Tint, this.original);
            donut.DonutThickness = donutThickness;
            // Clearing the handle here is what turns IsFlashing false after a flash finishes on
            // its own.
            routineFlashing = null;
        }

        public float Radius {
            get {
                return donut.Radius;
            }
            // Writes the same value to the mesh and the collider so the drawn ring and the hit
            // area match. The getter reads only the mesh.
            set {
                CircleCollider2D cc = CachedCircleCollider;
                float r = value;
                donut.Radius = r;
                cc.radius = r;
            }
        }

        /// <summary>
        /// Stops a running flash and writes back the tint and thickness recorded in Awake or Init.
        /// </summary>
        public void ClearFlashing() {
            this.SafeStopCoroutine(ref routineFlashing);
            cachedRenderer.material.SetColor(ShaderConsts.Tint, this.original);
            donut.DonutThickness = this.donutThickness;
        }

#region IPoolable Members
        public bool IsInPool {get; set;}
        public IPool LinkedPool {get; set;}
        
#endregion

#region IClosable Members

        /// <summary>
        /// Ends a running flash so the ring isn't left thick or tinted. It also detaches the
        /// timeline, so the next user runs on unscaled time unless it assigns a new one.
        /// </summary>
        public void Clear() {
            if (routineFlashing != null) {
                ClearFlashing();
            }
            timeline = null;
        }
        
#endregion
        
        /// <summary>
        /// With a gradient, the resting tint becomes the gradient's color at 1. That is where every
        /// flash ends, so flash and resting state meet without a jump.
        /// </summary>
        public void Init() {
            if (flashingColors != null) {
                original = flashingColors.Evaluate(1f);
                cachedRenderer.material.SetColor(ShaderConsts.Tint, this.original);
            }
        }
    }

}
