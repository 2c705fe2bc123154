/*
 * Scatters a set of parts outward from this object while they spin and change scale, optionally
 * tints them over a fixed lifetime, then releases or destroys the object. Awake fixes one random
 * target per part. Each DoScatter run steps CO_Scatter through the scheduler, which re-randomises
 * timing, rotation and scale, waits the delay, then calls UpdateScatter each frame until lifeTime
 * ends. parts, scales and interpolations are matched by index, so scales needs at least as many
 * entries as parts.
 */
using System.Collections;
using UnityEngine;


namespace Evnonex {
    public class PartsScatter : Sirenix.OdinInspector.SerializedMonoBehaviour,
    IGameObjectDestroyable
    {
        [Sirenix.OdinInspector.BoxGroup ("Scatter - parts")] 
        [SerializeField] private Transform[] parts;
        [Sirenix.OdinInspector.BoxGroup ("Scatter - parts")] 
        [SerializeField] private Vector2[] scales;

        [Sirenix.OdinInspector.BoxGroup ("Scatter - radius")] 
        public float minScatter = 10f;
        [Sirenix.OdinInspector.BoxGroup ("Scatter - radius")] 
        public float maxScatter = 100f;

        [Sirenix.OdinInspector.BoxGroup ("Scatter - time")] 
        public float minScatterTime = 0.5f;
        [Sirenix.OdinInspector.BoxGroup ("Scatter - time")] 
        public float maxScatterTime = 0.75f;
        [Sirenix.OdinInspector.BoxGroup ("Scatter - time")] 
        public float delay = 0.2f;
        [Sirenix.OdinInspector.BoxGroup ("Scatter - time")] 
        public float lifeTime = 3f;

        [Sirenix.OdinInspector.BoxGroup ("Scatter - etc")] 
        public float rotationSpeed = 35f;
        [Sirenix.OdinInspector.BoxGroup ("Scatter - etc")] 
        public Interpolate.EaseType easingType = Interpolate.EaseType.EaseOutExpo;

        [Sirenix.OdinInspector.BoxGroup ("Scatter - scale")] 
        public float fadeoutRefScale;
        [Sirenix.OdinInspector.BoxGroup ("Scatter - scale")] 
        public float partsScale = 1f;


        private IColorModer colorModer;

        /// <summary>
        /// End points are assigned only in Awake, so repeated DoScatter runs send each part to the
        /// same spot.
        /// </summary>
        private InterpolationVector3[] interpolations;

        [Sirenix.OdinInspector.BoxGroup ("Run")] 
        public bool autoRun = false;


        [Sirenix.OdinInspector.BoxGroup ("color")] 
        public Gradient gradient;
        [Sirenix.OdinInspector.BoxGroup ("color")] 
        public AnimationCurve gradientCurve;


        void Awake() {
            int length = this.parts.Length;
            this.interpolations = new InterpolationVector3[length];

            for (int i = 0; i < length ; i++)
            {
                // UpdateScatter reads xy as the local position and z as a scale factor, so a begin
                // z of 1 starts each part at full base scale. insideUnitCircle has length at most
                // 1, so the point (0.5, 0) with radius 40 gives an offset of (20, 0).
                InterpolationVector3 iv = new InterpolationVector3 {
                    easingFunc = Interpolate.Ease(this.easingType),
                    begin = new Vector3(0, 0, 1.0f),
                    end = (UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(minScatter, maxScatter)).ToXYN(fadeoutRefScale),
                };

                this.interpolations[i] = iv;
            }

            // Optional; without it CO_Scatter skips the gradient step.
            colorModer = GetComponent<IColorModer>();
        }


        private Scheduler.UpdateHandle handleScatter;

        async void Start()
        {
            if( this.autoRun ) {
                await UnityAsync.Await.NextUpdate();
                this.DoScatter();
            }
        }

        public void DoScatter() {
            this.CO_Scatter().StartSchedulerUpdate(ref this.handleScatter);
        }

        private IEnumerator CO_Scatter()
        {
            // ... reset ...
            int length = this.interpolations.Length;
            for (int i = 0; i < length; i++)
            {
                var iv = this.interpolations[i];
                var part = this.parts[i];

                // Per-part durations, 0.5 to 0.75 s by default, let parts land at different times.
                // UpdateScatter skips a finished part, so it stops spinning where it landed.
                iv.Reset(UnityEngine.Random.Range(this.minScatterTime, this.maxScatterTime));

                part.SetRotationZ(UnityEngine.Random.Range(0f, 360f));
                part.SetScaleXY(this.scales[i] * this.partsScale);
            }
            // Delta 0 applies the reset state without advancing time or adding rotation, so parts
            // are placed before the delay rather than keeping the last run's pose.
            this.UpdateScatter(0);


            // delay...
            if( this.delay > 0 ) {
                yield return this.delay.WaitScaledSec();
            }


            // ... main ...
            float beginTime = Time.time;

            // lifeTime counts from after the delay, independently of each part's own duration.
            float deadTime = Time.time + this.lifeTime;

            var currentProgress = new InterpolationFloat {
                begin = 0, end = 1,
                easingFunc = Interpolate.Ease(this.easingType),
            };
            // Only elapsedSec over durationSec is read below, so colour progress is linear in time
            // and the eased value goes unused.
            currentProgress.Reset(this.lifeTime);

            while( deadTime >= Time.time ) {
                this.UpdateScatter(Time.deltaTime);

                if( colorModer != null ) {
                    currentProgress.UpdateTime(Time.deltaTime);

                    // With lifeTime 3, 1.5 s in gives 0.5, which gradientCurve remaps before
                    // gradient is sampled.
                    float progress = currentProgress.elapsedSec / currentProgress.durationSec;
                    var delegatedGradient = this.gradientCurve.Evaluate(progress);
                    colorModer.SetColor(this.gradient.Evaluate(delegatedGradient), delegatedGradient);
                }

                yield return null;
            }

            this.handleScatter.Invalidate();
            this.ReleaseOrDestroy();
        }

        void OnDestroy()
        {
            // Invalidated before the fields below are nulled, since CO_Scatter reads them on each
            // step.
            this.handleScatter.Invalidate();

            this.interpolations = null;
            this.parts = null;
            this.scales = null;
            this.colorModer = null;
            this.gradient = null;
            this.gradientCurve = null;
        }


        void UpdateScatter(float delta) {
            int length = this.parts.Length;
            for (int i = 0; i < length; i++)
            {
                var point = this.interpolations[i];
                var part = this.parts[i];

                if( point.IsFinished ) {
                    continue;
                }

                point.UpdateTime(delta);

                part.SetLocalXY(point.value.XY());
                part.SetScaleXY(this.scales[i] * this.partsScale * point.value.z);
                // Rotation is rotationSpeed times delta, e.g. 35 × 0.02 = 0.7 per frame at 50 fps.
                part.AddRotation(0, 0, this.rotationSpeed * delta);
            }
        }
        
        GameObject IGameObjectDestroyable.gameObject => base.gameObject;
    }
}
