/*
 * Runs a visual effect's life cycle as a small state machine driven by Update. Init starts it in
 * WAIT. A lifetime or a finished SimpleAniPlayer ends the wait, an optional pre-delay follows, and
 * Fadeout then interpolates scale and color before the object is released or destroyed. Scale is
 * written through a multiplicative CoValue token, claimed once in Init, as the fade factor times
 * the baseScale captured in Awake. For a reused object Clear must come before Init, because Init
 * returns at once while IsInitialized is still set.
 */
using System;
using Evnonex;
using UnityEngine;

namespace Evnonex
{
    public class FxObject : ClosableMonoBehaviour, IGameObjectDestroyable, IPoolable, IScaleModifier, IClearInit
    {
        /// <summary>
        /// NONE holds until Init runs, and again after Clear. WAIT, DELAY and FADEOUT are advanced
        /// by Update, and WILL_DESTROY hands the object to ReleaseOrDestroy on the following
        /// Update.
        /// </summary>
        public enum States
        {
            NONE,
            WAIT,
            DELAY,
            FADEOUT,
            WILL_DESTROY
        }
        /// <summary>
        /// Sets where Fadeout reparents the effect: NOCHANGE keeps the current parent, and the
        /// other two move it under the stage's over or under effect node.
        /// </summary>
        public enum FadeoutNodes
        {
            NOCHANGE,
            FX_OVER,
            FX_UNDER
        }

        [Sirenix.OdinInspector.BoxGroup("Basic")] public bool useFadeout = true;
        [Sirenix.OdinInspector.BoxGroup("Basic")] public Transform viewNode;
        [Sirenix.OdinInspector.BoxGroup("Basic")] public bool killOnAniComplete = true;
        /// <summary>
        /// Seconds spent in WAIT before fading. Init turns negatives into 0, and 0 turns the timer
        /// off, so then only animation completion or a direct Fadeout call ends the wait.
        /// </summary>
        [Sirenix.OdinInspector.BoxGroup("Basic")] public float lifeTime = 1f;
        /// <summary>
        /// Extra seconds held in DELAY between the end of WAIT and the start of the fade; 0 or less
        /// skips DELAY.
        /// </summary>
        [Sirenix.OdinInspector.BoxGroup("Basic")] public float fadeoutPreDelayTime;
        [Sirenix.OdinInspector.BoxGroup("Fadeout")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public float fadeoutTime;
        [Sirenix.OdinInspector.BoxGroup("Fadeout")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public Interpolate.EaseType fadeoutMethod = Interpolate.EaseType.EaseOutCirc;
        [Sirenix.OdinInspector.BoxGroup("Scale")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public Vector2 fadeoutScale;
        /// <summary>
        /// When set, fadeoutScale is taken relative to the scale factor at fade start instead of as
        /// an absolute target; see the example in Fadeout.
        /// </summary>
        [Sirenix.OdinInspector.BoxGroup("Scale")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public bool useRefFadeoutScale;
        [Sirenix.OdinInspector.BoxGroup("Color")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public Color fadeoutColor;
        [Sirenix.OdinInspector.BoxGroup("Color")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public bool useGradient;
        [Sirenix.OdinInspector.BoxGroup("Color")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public Gradient fadeoutGradient;
        [Sirenix.OdinInspector.BoxGroup("Misc")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public FadeoutNodes fadeoutNode;
        [Sirenix.OdinInspector.BoxGroup("Misc")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public bool disablePhysicsOnFade;
        /// <summary>
        /// Takes effect only together with disablePhysicsOnFade, because DisablePhysic checks that
        /// flag.
        /// </summary>
        [Sirenix.OdinInspector.BoxGroup("Misc")][Sirenix.OdinInspector.ShowIf("useFadeout", true)] public bool disablePhysicsOnDelay;
        /// <summary>
        /// Suppresses only the lifetime trigger in WAIT; a completed animation with
        /// killOnAniComplete set still starts the fade.
        /// </summary>
        [HideInInspector] public bool useManualFadeout;

        /// <summary>
        /// Raised at the start of Fadeout, before any reparenting. Clear drops all subscribers.
        /// </summary>
        public event Action<FxObject> WillFadeout;

        /// <summary>
        /// Local scale captured in Awake. Every scale written through coScaleToken is scaleMod
        /// multiplied by it component-wise.
        /// </summary>
        [HideInInspector] public Vector3 baseScale;

        IColorModer colorModer;
        /// <summary>
        /// Absolute Time.time from which WAIT may end by lifetime.
        /// </summary>
        float deadTime;
        InterpolationVector2 ipScale;
        /// <summary>
        /// Current fade scale factor, one before any fade; the next fade interpolation starts from
        /// it.
        /// </summary>
        Vector3 scaleMod = Vector3.one;
        SimpleAniPlayer cachedSimpleAni;
        /// <summary>
        /// Absolute Time.time at which DELAY hands over to Fadeout.
        /// </summary>
        float preDelayFinTime;

        public bool IsInPool { get; set; }
        public IPool LinkedPool { get; set; }
        public States State { get; protected set; }
        public GameObject ViewNodeGameObject
        {
            get { return viewNode != null ? viewNode.gameObject : this.gameObject; }
        }
        /// <summary>
        /// Counts as complete when the view node has no SimpleAniPlayer, so with killOnAniComplete
        /// set such an effect leaves WAIT on its first Update.
        /// </summary>
        public bool IsAniComplete
        {
            get { return cachedSimpleAni == null || cachedSimpleAni.IsDone; }
        }

        CoValue<Vector3>.Token coScaleToken;

        protected override void Awake()
        {
            base.Awake();
            this.baseScale = this.transform.localScale;
            // Looked up on the view node rather than on this object. When none is found, fades
            // change scale only.
            this.colorModer = this.ViewNodeGameObject.GetComponent(typeof(IColorModer)) as IColorModer;
            this.cachedSimpleAni = this.ViewNodeGameObject.GetComponent<SimpleAniPlayer>();
        }

        void Start()
        {
            // Objects already linked to a pool are not initialized here. They stay in NONE, where
            // Update does nothing, until Init is called.
            if (LinkedPool == null)
                this.Init();
        }

        /// <summary>
        /// NONE does nothing, and only WAIT, DELAY and FADEOUT move on by themselves.
        /// </summary>
        void Update()
        {
            switch (State)
            {
                case States.WAIT:
                    // Parsed as (killOnAniComplete && IsAniComplete) || (!useManualFadeout &&
                    // lifeTime > 0 && deadTime <= Time.time). Example: Init at time 10 with
                    // lifeTime 1 gives deadTime 11, so the first frame at or after 11 ends the
                    // wait.
                    if (killOnAniComplete && IsAniComplete || !useManualFadeout && lifeTime > 0f && deadTime <= Time.time)
                    {
                        if (fadeoutPreDelayTime > 0f)
                        {
                            // Example: a wait ending at time 11 with a 0.5 second pre-delay leaves
                            // DELAY at time 11.5.
                            preDelayFinTime = Time.time + fadeoutPreDelayTime;
                            if (disablePhysicsOnDelay)
                                this.DisablePhysic();
                            State = States.DELAY;
                        }
                        else
                            this.Fadeout();
                    }
                    break;

                case States.DELAY:
                    if(Time.time >= preDelayFinTime)
                        this.Fadeout();
                    break;
                    
                case States.FADEOUT:
                    var delta = Time.deltaTime;
                    // The interpolation's elapsed ratio also serves as the color blend weight and
                    // the gradient position, so color follows the same timeline as scale.
                    ipScale.UpdateTime(delta);
                    var ipRatio = ipScale.ElapsedRatio;
                    if (colorModer != null)
                    {
                        if (useGradient && fadeoutGradient != null)
                            colorModer.SetColor(fadeoutGradient.Evaluate(ipRatio), ipRatio);
                        else
                            colorModer.SetColor(fadeoutColor, ipRatio);
                    }
                    scaleMod = (Vector3)ipScale.value;
                    this.coScaleToken.Value = scaleMod.Multiply(this.baseScale);
                    // WILL_DESTROY is only set here and is acted on in the next Update.
                    if (ipScale.IsFinished)
                        State = States.WILL_DESTROY;
                    break;

                case States.WILL_DESTROY:
                    this.ReleaseOrDestroy();
                    break;
            }
        }

        /// <summary>
        /// Can be called directly to end WAIT or DELAY early. Called again during FADEOUT, it
        /// restarts the interpolation from the current scaleMod.
        /// </summary>
        public void Fadeout()
        {
            if (WillFadeout != null)
                WillFadeout(this);
            switch (fadeoutNode)
            {
                case FadeoutNodes.FX_UNDER:
                    // Passing true keeps the world position, rotation and scale while the parent
                    // changes.
                    this.transform.SetParent(Stage.Shared.NodeFxUnder, true);
                    break;

                case FadeoutNodes.FX_OVER:
                    this.transform.SetParent(Stage.Shared.NodeFxOver, true);
                    break;
            }
            if (useFadeout)
            {
                // Physics is touched only on the fading path; with useFadeout off the object goes
                // straight to WILL_DESTROY and its Rigidbody2D is left as it is.
                this.DisablePhysic();
                // The interpolator is created on the first fade and reused by later fades until
                // DoClose closes it.
                if (this.ipScale == null)
                    this.ipScale = new InterpolationVector2();
                this.ipScale.easingFunc = Interpolate.Ease(fadeoutMethod);
                this.ipScale.begin = this.scaleMod;
                // Example: with scaleMod (0.5, 0.5) and fadeoutScale (2, 2), the fade ends at (1,
                // 1) when useRefFadeoutScale is set and at (2, 2) otherwise.
                this.ipScale.end = (useRefFadeoutScale ? fadeoutScale.Multiply(scaleMod) : fadeoutScale);
                this.ipScale.Reset(fadeoutTime);
                this.State = States.FADEOUT;
            }
            else
                this.State = States.WILL_DESTROY;
        }

        /// <summary>
        /// Acts on this object's own Rigidbody2D, not the view node's. Clear turns simulation back
        /// on under the same flag.
        /// </summary>
        void DisablePhysic()
        {
            if (disablePhysicsOnFade)
            {
                var rigidBody = this.GetComponent<Rigidbody2D>();
                if (rigidBody != null)
                    rigidBody.simulated = false;
            }
        }

        /// <summary>
        /// Drops the cached references and closes the interpolator; coScaleToken is left as it is.
        /// </summary>
        protected override void DoClose()
        {
            this.colorModer = null;
            this.ipScale?.Close();
            this.ipScale = null;
            this.cachedSimpleAni = null;
        }

        /// <summary>
        /// Clearing IsInitialized is what lets the next Init run. Resetting scaleMod to one makes
        /// that Init write baseScale unchanged.
        /// </summary>
        public void Clear()
        {
            this.IsInitialized = false;
            this.WillFadeout = null;
            this.State = States.NONE;
            this.scaleMod = Vector3.one;
            if (disablePhysicsOnFade)
            {
                var rigidBody = this.GetComponent<Rigidbody2D>();
                if (rigidBody != null)
                    rigidBody.simulated = true;
            }
        }

        public void Init()
        {
            if (IsInitialized)
                return;
            IsInitialized = true;
            // Negative lifetimes become 0, which disables the lifetime trigger in Update.
            lifeTime = (lifeTime > 0 ? lifeTime : 0);
            deadTime = Time.time + lifeTime;
            // Sets the color at blend weight 0, the starting point of a fade.
            if (colorModer != null)
                colorModer.SetColor(Color.white, 0);
            // The token is claimed once per instance and only updated on later Inits, so a reused
            // object does not claim a second one.
            if (coScaleToken == null)
                coScaleToken = this.GetCoScale().ClaimToken(scaleMod.Multiply(baseScale), CoValue<Vector3>.CoModes.MULTIPLICATIVE);
            else
                coScaleToken.Value = scaleMod.Multiply(baseScale);
            State = States.WAIT;
            if (cachedSimpleAni != null)
            {
                // Rewinds and replays the view node's animation, so the kill-on-complete timing
                // starts from this Init.
                cachedSimpleAni.Reset();
                cachedSimpleAni.Play();
            }
        }

        #region properties
        /// <summary>
        /// These explicit implementations forward to the inherited members, so through the
        /// interfaces gameObject and transform are this component's own.
        /// </summary>
        GameObject IGameObjectDestroyable.gameObject { get { return base.gameObject; } }
        Transform IScaleModifier.transform { get { return base.transform; } }
        #endregion
    }
}
