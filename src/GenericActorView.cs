/*
 * Drives how a battle actor looks. It registers itself as the parent BattleActor's view and
 * combines body color tokens in a CoValueColor, passing the result to the IActorRenderer and child
 * views. It also flips a chosen node to face left or right. After Init, a per-frame scheduler
 * coroutine aims the eyes, times and colors the outline, and pulses the body color while HP is in
 * danger. It can also spawn baked mesh clones that fade out.
 */
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// 매클래스에서 각각 Awake, Start에서 이벤트 등록을 하기 때문에 OnEnable, OnDiable는
    /// 오버라이드해 쓸 일이 의미없을듯.
    /// </summary>
    public class GenericActorView : ActorMainView, IBattleActorView, IFlashingView, IClosable, IClearInit
    {
        /// <summary>
        /// Outline state read each frame by CO_Update. hideTime is in actor time, and colors, when
        /// set, is sampled across duration.
        /// </summary>
        private struct OutlineContext
        {
            public bool show;
            public float hideTime;
            public float duration;
            public Gradient colors;
        }
        /// <summary>
        /// The direction the art faces when not flipped; FaceDirection compares against it to
        /// choose the sign of the X scale.
        /// </summary>
        public FaceDirection assetFacing = FaceDirection.FACING_RIGHT;
        public Transform nodeFlip;
        private FaceDirection faceDirection;
        protected BattleActor cachedActor;

        private IActorRenderer cachedRenderer;

        public IActorEyeDrawer cachedEye;

        private bool isLookLocked;
        private Scheduler.UpdateHandle handleUpdate;
        private bool isDangerHp;
        private float dangerSinValue;
        /// <summary>
        /// Multiplicative token on BodyColor used for the danger HP pulse; white leaves the body
        /// color unchanged.
        /// </summary>
        private CoValue<Color>.Token dangerHpFlashingColorToken;
        private OutlineContext outlineContext;
        
        protected override void Awake()
        {
            base.Awake();
            BodyColor = new CoValueColor(Color.white);
            BodyColor.Changed += BodyColor_Changed;
            dangerHpFlashingColorToken = BodyColor.ClaimToken(Color.white,
                CoValue<Color>.CoModes.MULTIPLICATIVE);
            cachedActor = GetComponentInParent<BattleActor>();
            if(cachedActor != null)
            {
                cachedActor.View = this;
            }

            cachedRenderer = GetComponent<IActorRenderer>();
            transform.ResetLocalXYZ();

            BuildChildViews();
        }

        void Start()
        {
            Init();
        }

        protected override void DoClose()
        {
            ClearChildViews();
            
            if(dangerHpFlashingColorToken == null) { } else { dangerHpFlashingColorToken.Close(); } dangerHpFlashingColorToken = null;
            
            if(BodyColor == null) { } else { BodyColor.Close(); } BodyColor = null;
            nodeFlip = null;
            
            cachedActor = null;
            cachedRenderer = null;
            cachedEye = null;
            IsInitialized = false;
        }

        public void Clear() {
            handleUpdate.Invalidate();
        }

        public void Init() {
            if(IsInitialized) return;
            IsInitialized = true;
            
            // The flip node is chosen in this order: the weapon's own flip node, then a WobbleUnit
            // under the actor, then this transform. So a node is always set once Init has run.
            WeaponActor w = cachedActor as WeaponActor;
            if(w != null) {
                nodeFlip = w.NodeViewFlipMotion;
            }

            if(nodeFlip == null ) {
                Transform wobble = cachedActor?.transform.GetComponentInChildren<WobbleUnit>()?.transform;
                if(wobble != null) {
                    nodeFlip = wobble;
                } else {
                    nodeFlip = transform;
                }
            }
            
            if(cachedActor?.Hp != null) {
                cachedActor.Hp.flashingView = this;
            }

            // Reapplies the stored direction so the newly chosen node gets the matching scale.
            FaceDirection = faceDirection;
            
            // The update loop reads the actor every frame, so it starts only when an actor was
            // found.
            if(cachedActor != null) {
                CO_Update().StartSchedulerUpdate(ref handleUpdate);
            }
        }

        public IActorRenderer ActorRenderer => cachedRenderer;

        /// <summary>
        /// Sets X scale to 1 when the direction matches assetFacing and to -1 otherwise; art facing
        /// right and shown facing left gets -1. The setter does nothing while locked, and with no
        /// node it only stores the direction.
        /// </summary>
        public FaceDirection FaceDirection {
            get { return faceDirection; }
            set {
                if(isLookLocked) return;
                
                faceDirection = value;
                if(nodeFlip == null) {
                    return;
                }

                switch(faceDirection) {
                    case FaceDirection.FACING_LEFT:
                        nodeFlip.SetScaleX(assetFacing == FaceDirection.FACING_LEFT ? 1f : -1f);
                        break;
                    case FaceDirection.FACING_RIGHT:
                        nodeFlip.SetScaleX(assetFacing == FaceDirection.FACING_RIGHT ? 1f : -1f);
                        break;
                }
            }
        }
        
        /// <summary>
        /// faceDirection을 더 이상 수정하지 않도록 잠근다.
        /// </summary>
        public void LookLock() {
            // This also blocks the reapply in Init, so a view locked before Init keeps its node's
            // current scale.
            isLookLocked = true;
        }

        public CoValueColor BodyColor {
            get;
            protected set;
        }
        
        /// <summary>
        /// Runs when the combined color changes and pushes it to the renderer and to the child
        /// views.
        /// </summary>
        private void BodyColor_Changed(Color c) {
            if(cachedRenderer != null) {
                cachedRenderer.BodyColor = c;
            }
            DispatchChildViewBodyColor(c);
        }
        
        public Color OutlineColor {
            get => cachedRenderer.OutlineColor;
            set => cachedRenderer.OutlineColor = value;
        }

        /// <summary>
        /// Setting the flash amount or color also forwards it to child views, so they flash
        /// together.
        /// </summary>
        public float FlashAmount {
            get => cachedRenderer.FlashAmount;
            set {
                cachedRenderer.FlashAmount = value;
                DispatchChildViewFlashAmount(value);
            }
        }

        public Color FlashColor {
            get => cachedRenderer.FlashColor;
            set {
                cachedRenderer.FlashColor = value;
                DispatchChildViewFlashColor(value);
            }
        }
        public void Show() {
            cachedRenderer.Renderer.enabled = true;
        }

        public void Hide() {
            cachedRenderer.Renderer.enabled = false;
        }

        /// <summary>
        /// Restarts the pulse phase at 0, which samples the gradient at t 0.5. Turning the pulse
        /// off writes white, so the multiplicative token stops tinting.
        /// </summary>
        public void SetDangerHp(bool active) {
            isDangerHp = active;
            dangerSinValue = 0f;
            if(!active) {
                dangerHpFlashingColorToken.Value = Color.white;
            }
        }

        /// <summary>
        /// The outline lasts for duration in actor time, starting at the gradient's first key and
        /// moving toward its end as hideTime nears.
        /// </summary>
        public void ShowOutline(Gradient colors, float duration)
        {
            outlineContext.show = true;
            outlineContext.hideTime = cachedActor.ActorTime + duration;
            outlineContext.duration = duration;
            outlineContext.colors = colors;
            OutlineColor = colors.Evaluate(0f);
        }
        
        /// <summary>
        /// Same timing as ShowOutline, but with no gradient the color stays white for the whole
        /// duration.
        /// </summary>
        public void FlashingOutline(float duration)
        {
            outlineContext.show = true;
            outlineContext.hideTime = cachedActor.ActorTime + duration;
            outlineContext.duration = duration;
            outlineContext.colors = null;
            OutlineColor = Color.white;
        }

        /// <summary>
        /// Bakes the renderer's current mesh into the target's MeshFilter, which the target must
        /// have, and places the target at this view's position and rotation.
        /// </summary>
        private void BakeView(GameObject to) {
            MeshFilter g_filter = to.GetComponent<MeshFilter>();

            g_filter.sharedMesh = cachedRenderer.BakeMesh();
            to.transform.position = transform.position;
            to.transform.localScale = (transform.lossyScale).Multiply(new Vector3(transform.localScale.x, 1f, 1f));
            to.transform.localRotation = transform.rotation;
        }
        public void SpawnTintClone(Gradient tint, float fadeout_time) {
            AssetPath way_2 = "@Fx/mesh-tint+fx".ToAssetPath();

            FxObject clone = way_2.NewNow<FxObject>(Stage.Shared.NodeFxOver, false);
            clone.AllInitComponent();
            BakeView(clone.gameObject);
            clone.useFadeout = true;
            clone.fadeoutTime = fadeout_time;
            TintColorModer tint_color = clone.GetComponent<TintColorModer>();
            tint_color.texture = cachedRenderer.Texture;
            // Without a gradient the clone still fades out over fadeout_time, but no color is
            // taken from a gradient.
            if(tint != null) {
                tint_color.SetColor(tint.Evaluate(0f), 0f);
                clone.fadeoutGradient = tint;
                clone.useGradient = true;    
            }
        }
        
        public void SpawnMultiplyClone(Gradient multiply, float fadeout_time) {
            AssetPath way_2 = "@Fx/mesh-afterimage+fx".ToAssetPath();

            FxObject clone = way_2.NewNow<FxObject>(Stage.Shared.NodeFxOver, false);
            clone.AllInitComponent();
            BakeView(clone.gameObject);
            clone.useFadeout = true;
            clone.fadeoutTime = fadeout_time;
            FlashRendererColorModer tint_color = clone.GetComponent<FlashRendererColorModer>();
            tint_color.texture = cachedRenderer.Texture;
            tint_color.method = ColorModerMethods.MULTIPLY;
            // Under MULTIPLY, SetColor at t 0 gives the clone's base material color; the gradient
            // is then handed to the clone for its fade.
            if(multiply != null) {
                tint_color.SetColor(multiply.Evaluate(0f), 0f);
                clone.fadeoutGradient = multiply;
                clone.useGradient = true;    
            }
        }

        private System.Collections.IEnumerator CO_Update() {
            while(true) {

                // The dot product with up picks the eye direction. A unit look of (0,1) gives 1
                // and UP, (1,0) gives 0 and FRONT, and (0,-1) gives -1 and DOWN.
                if(cachedEye != null) {
                    float dot = Vector2.Dot(Vector2.up, cachedActor.LookDirection);
                    if(dot >= 0.35f) {
                        cachedEye.EyeDirection = ActorEyeDirectionTypes.UP;
                    } else if(dot <= -0.35f) {
                        cachedEye.EyeDirection = ActorEyeDirectionTypes.DOWN;
                    } else {
                        cachedEye.EyeDirection = ActorEyeDirectionTypes.FRONT;
                    }
                }
                
                // Hiding is checked before sampling, so a zero duration hides the outline at once
                // and the division below never runs while it is shown.
                if(outlineContext.hideTime <= cachedActor.ActorTime) {
                    outlineContext.show = false;
                }

                cachedRenderer.ShowOutline = outlineContext.show;

                if(outlineContext.show && outlineContext.colors != null) {
                    // Progress is elapsed time over duration; with duration 2 and 0.5 left, the
                    // gradient is sampled at 0.75.
                    OutlineColor = outlineContext.colors.Evaluate(1f - (outlineContext.hideTime - cachedActor.ActorTime) / outlineContext.duration);
                }

                if(isDangerHp) {
                    var cost = GameSettings.Shared.actorColors;
                    // The phase grows by frequency times actor delta time, and sin is mapped from
                    // [-1, 1] to [0, 1]; a phase of pi/2 gives t of 1.
                    dangerSinValue += cost.dangerHpFreq * cachedActor.ActorDeltaTime;
                    float t = (Mathf.Sin(dangerSinValue) + 1f) * 0.5f;
                    dangerHpFlashingColorToken.Value = cost.dangerHpFlashing.Evaluate(t);
                }
                
                BodyColor.Update(false);
                yield return null;
            }
        }

        Transform IBattleActorView.transform => this.transform;
    }
}
