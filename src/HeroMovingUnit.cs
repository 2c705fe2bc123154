/*
 * Drives a player hero's movement each frame from the input context and the weapon arts' moving
 * model, writing the unit's velocity, dust rate and body-motion speed. Update does nothing until
 * IsInitialized is true, and Init waits for the actor's AI runner to be a PlayerHeroAi before
 * calling base.Init and wiring the controllers. Two state machines share the actor's time scaler.
 * MovingState follows move input and clears dash and boost on IDLE. EvasionState marks a dodge
 * that StartEvasionRoutine begins and that its coroutine or StopEvasionRoutine ends. Changes in
 * the arts controller's state also clear dash and boost, and can arm a short speed boost.
 */
using System.Collections;
using UnityEngine;
using UnityAsync;
using Chronos;
using DarkTonic.MasterAudio;

using ReType = System.Action<int>;

namespace Evnonex{
    public class HeroMovingUnit : BasicMovingUnit{
        /// <summary>
        /// Looked up among the parents in Awake; the class reaches the actor's models, views and
        /// controllers through it.
        /// </summary>
        public WeaponActor wactor;
        
        public BasicFSM<HeroMovingUnit, MovingStates> MovingState { get; protected set; }
        
        public enum MoveDustTypes{
            NONE,
            WALK,
            DASH,
        }
        
        public enum MovingStates{
            IDLE,
            MOVE,
        }

        Evnonex.AiHero.PlayerHeroAi heroAi;
        WeaponArtsController artsController;
        PlayerHeroInputController inputController;

        /// <summary>
        /// Read again on each access, so a change of the weapon's arts model applies from the next
        /// use.
        /// </summary>
        ArtsMovingModel MovingModel { get { return this.wactor.ArtsModel.moving; } }

        /// <summary>
        /// Seconds of MOVE spent outside an arts action; dashing begins once this reaches dashTime.
        /// </summary>
        float moveDashReadyElapsed = 0.0f;
        /// <summary>
        /// Extra speed on top of walk speed, raised by accel while dashing.
        /// </summary>
        float dashVelocity = 0.0f;
        /// <summary>
        /// Remaining seconds of the speed boost; counted down only while moving outside evasion.
        /// </summary>
        float moveBoostLeftTime = 0.0f;

        /// <summary>
        /// Values passed to BodyMotion.SetMovingSpeed for the idle, walk and run animation.
        /// </summary>
        public const float kSPEED_IDLE = 0.0f;
        public const float kSPEED_WALK = 0.5f;
        public const float kSPEED_RUN = 1.0f;

        /// <summary>
        /// Both machines exist from Awake so DoClose and Clear can use them; their time scaler is
        /// set only in Init.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            this.wactor = this.GetComponentInParent<WeaponActor>();

            this.MovingState = new BasicFSM<HeroMovingUnit, MovingStates>(this, MovingStates.IDLE);
            this.MovingState.SetOnChanged(this.Handle_MovingStateChanged);

            this.EvasionState = new BasicFSM<HeroMovingUnit, EvasionStates>(this, EvasionStates.INACTIVE);
            this.EvasionState.SetOnChanged(this.Handle_EvasionStateChanged);
        }

        /// <summary>
        /// Unsubscribes from the arts controller before closing the machines so no later state
        /// change calls back into them.
        /// </summary>
        protected override void DoClose(){
            if(this.artsController != null) this.artsController.State.Changed -= this.ActionController_StateChanged;
            this.MovingState?.Close();
            this.MovingState = null;
            
            this.EvasionState?.Close();
            this.EvasionState = null;
            base.DoClose();
        }

        /// <summary>
        /// StopEvasionRoutine runs after EvasionState.Clear, so its cleanup still removes the
        /// afterimage schedule and sets INACTIVE.
        /// </summary>
        public override void Clear() {
            
            this.heroAi = null;
            if(this.artsController != null) this.artsController.State.Changed -= this.ActionController_StateChanged;
            this.artsController = null;
            this.inputController = null;

            this.MovingState?.Clear();
            this.EvasionState?.Clear();
            this.StopEvasionRoutine();
            
            base.Clear();
        }

        /// <summary>
        /// Because this is async void, the caller regains control at the first await, before
        /// base.Init runs. The wait checks the condition until the AI runner is a PlayerHeroAi.
        /// </summary>
        public override async void Init() {
            if(!this.IsInitialized) {
                await Await.Until(()=>this.wactor.AiRunner as Evnonex.AiHero.PlayerHeroAi != null);
                
                base.Init();
                this.IsKinematic = false;
                this.EvasionState.Timescaler = this.MovingState.Timescaler = this.wactor.CachedTimeScaler;
                this.heroAi = this.wactor.AiRunner as Evnonex.AiHero.PlayerHeroAi;
                this.artsController = this.wactor.ArtsController;
                this.inputController = this.heroAi.InputController;
                // Removing before adding keeps a single subscription if this body runs more than
                // once.
                this.artsController.State.Changed -= this.ActionController_StateChanged;
                this.artsController.State.Changed += this.ActionController_StateChanged;

                // This value caps speed in UpdateMove before the multipliers: walk 4 plus dash 2
                // stays at 6, while 12 would be cut to 10.
                this.MoveSpeed.Base = 10.0f;
                this.SetViewMove();
            }

            
        }
        
        void Update() {
            if(this.IsInitialized && this.wactor.IsRunning) {
                this.UpdateMove(this.wactor.ActorDeltaTime);
            }
        }

        /// <summary>
        /// Sets MovingState from input, advances the dash, then either holds evasion speed or
        /// computes the walk, dash or brake speed, and finally syncs the weapon view.
        /// </summary>
        void UpdateMove(float delta) {
            var moving = this.MovingModel;
            var actor = this.wactor.CachedMovingUnit;
            
            var input = this.inputController.inputContext;
            // Heading and speed start from last frame's velocity; braking reduces that speed, not
            // the input's.
            var dir = actor.Velocity.normalized;
            var vel = actor.Velocity.magnitude;
            bool is_action2_active = this.wactor.ArtsController.IsRunning;

            // Entering IDLE runs Handle_MovingStateChanged, which clears dash and boost.
            if(input.HasMoveInput) this.MovingState.Value = MovingStates.MOVE;
            else this.MovingState.Value = MovingStates.IDLE;

            switch(this.MovingState.Value){
                case MovingStates.IDLE:    break;
                case MovingStates.MOVE:
                    // Dash readiness counts Unity's frame time, while the dash speed below grows
                    // with the actor's delta.
                    if(!is_action2_active) this.moveDashReadyElapsed += Time.deltaTime;

                    if(!is_action2_active && this.moveDashReadyElapsed >= moving.dashTime) {
                        // Total speed is capped at walkVelocity * dashScaleMax. Example: walk 4 and
                        // max 1.5 cap the total at 6.
                        this.dashVelocity = Mathf.Min(this.dashVelocity + moving.accel * delta, moving.walkVelocity * (moving.dashScaleMax - 1.0f));
                        this.UpdateMoveDust(MoveDustTypes.DASH);
                    }
                    else {
                        this.UpdateMoveDust(MoveDustTypes.WALK);
                    }
                    break;
            }

            // During evasion the speed is forced to evasionSpeed every frame. If the unit is
            // standing still, GetVelocityDirection supplies the heading instead of a zero vector.
            switch(this.EvasionState.Value){
                case EvasionStates.ACTIVE:
                    dir = dir == Vector2.zero ? actor.GetVelocityDirection() : dir;
                    actor.Velocity = dir * moving.evasionSpeed;
                    break;
                default: // EvasionStates.INACTIVE
                    var corrected_dir = dir;
                    var moving_scale = 1.0f;
                    float ipower = input.MovePower;
                    switch(this.MovingState.Value) {
                        case MovingStates.IDLE: break;
                        case MovingStates.MOVE:
                            // The boost applies only while time is left; a 0.3 s boost lasts about
                            // 18 frames at 60 fps.
                            moving_scale = this.moveBoostLeftTime > 0.0f ? moving.moveBoostScale : 1.0f;
                            this.moveBoostLeftTime -= delta;
                            // While moving, the heading follows the input direction, not the
                            // current velocity.
                            corrected_dir = input.MoveDirection;
                            break;
                    }
                    corrected_dir = corrected_dir == Vector2.zero ? actor.GetVelocityDirection() : corrected_dir;
                    // Cancels the boost during the 0.2 s window after an evasion, as defined by
                    // IsEvasionArtsState.
                    if(this.IsEvasionArtsState) moving_scale = 1.0f;
                    // A boosted move uses full input power, so a half-tilted stick still gets full
                    // walkVelocity before the boost scale.
                    if(moving_scale > 1.0f) ipower = 1.0f;
                    // Above walk speed, or when idle, speed decays by walkBrake per second instead
                    // of being set. Leaving a dodge at 20 with a brake of 30 loses 0.5 per frame
                    // at 60 fps.
                    if(vel > moving.walkVelocity || this.MovingState.Value == MovingStates.IDLE) {
                        vel -= moving.walkBrake * delta;
                    }
                    else {
                        vel = moving.walkVelocity * ipower + this.dashVelocity;
                    }

                    float charge_scale = !this.inputController.IsCharging ? 1.0f : 0.5f;
                    // Clamped to 0..MoveSpeed.Final before the multipliers, so the boost can go
                    // past the cap and charging lowers the result: 6 under a cap of 10 becomes 3
                    // while charging.
                    vel = Mathf.Clamp(vel, 0.0f, this.MoveSpeed.Final) * charge_scale * moving_scale * this.wactor.CachedActionController.ActionRunnerMovingScale;
                    actor.Velocity = corrected_dir * vel;
                    

                    // Uses the speed after scaling, so charging can drop a run animation to walk.
                    this.UpdateMoveView(this.wactor.WeaponView.Direction, vel);
                    break;
            }

            // Runs after either evasion branch so the weapon view follows the body.
            this.wactor.WeaponView.UpdatePosition();
        }

        /// <summary>
        /// Clears dash speed, dash wait and boost together; called on IDLE, on arts state changes
        /// and when evasion starts.
        /// </summary>
        void ClearMoveDashAndBoost() {
            this.dashVelocity = 0.0f;
            this.moveBoostLeftTime = 0.0f;
            this.moveDashReadyElapsed = 0.0f;
        }

        void ReadyMoveBoost() {
            this.moveBoostLeftTime = MovingModel.moveBoostTime;
        }

        /// <summary>
        /// Starting or ending an arts action cancels the dash. Returning to IDLE with timing events
        /// arms the boost after the clear, which would otherwise zero it.
        /// </summary>
        void ActionController_StateChanged(MotionActionController sender, MotionActionController.States oldvalue, MotionActionController.States newvalue) {
            switch(newvalue) {
                case MotionActionController.States.IDLE:
                    this.ClearMoveDashAndBoost();
                    if(artsController.TimingEventCount > 0) this.ReadyMoveBoost();
                    break;
                case MotionActionController.States.RUNNING:
                    this.ClearMoveDashAndBoost();
                    break;
            }
        }

        /// <summary>
        /// Sets the actor's dust spawn delay; a dash halves the walk delay.
        /// </summary>
        public void UpdateMoveDust(MoveDustTypes type) {
            
            switch(type) {
                case MoveDustTypes.NONE: this.wactor.dustSpawnDelay = 0.0f; break;
                case MoveDustTypes.WALK: this.wactor.dustSpawnDelay = 0.5f; break;
                case MoveDustTypes.DASH: this.wactor.dustSpawnDelay = 0.25f; break;
            }
        }

        /// <summary>
        /// Maps speed to three animation steps: 0 or less is idle, up to heroViewRunVelocity is
        /// walk, and above that is run. With a threshold of 5, a speed of 5 walks and 5.1 runs.
        /// </summary>
        void UpdateMoveView(Vector2 viewdir, float velmag) {            
            float move_speed = 0.0f;
            if(velmag <= 0.0f) move_speed = HeroMovingUnit.kSPEED_IDLE;
            else if(velmag <= Config.settings.heroViewRunVelocity) move_speed = HeroMovingUnit.kSPEED_WALK;
            else move_speed = HeroMovingUnit.kSPEED_RUN;
            
            this.wactor.BodyMotion.SetMovingSpeed(move_speed);
        }

        void Handle_MovingStateChanged(HeroMovingUnit sender, MovingStates oldvalue, MovingStates newvalue) {
            switch(newvalue) {
                case MovingStates.IDLE:
                    this.ClearMoveDashAndBoost();
                    this.UpdateMoveDust(MoveDustTypes.NONE);
                    break;
                case MovingStates.MOVE:
                    break;
            }
        }

        public BasicFSM<HeroMovingUnit, EvasionStates> EvasionState { get; protected set; }
        
        public enum EvasionStates{
            INACTIVE,
            ACTIVE,
        }

        /// <summary>
        /// A per-instance key object, so Scheduler.Del in cleanup removes only this unit's
        /// afterimage entry.
        /// </summary>
        readonly object keyEvasionAfterimage = new object();
        /// <summary>
        /// Null when no evasion coroutine is running; StartEvasionRoutine checks this.
        /// </summary>
        Coroutine routineEvasionAction;

        /// <summary>
        /// True while evading and during the first 0.2 of Elapsed after the state returns to
        /// INACTIVE.
        /// </summary>
        public bool IsEvasionArtsState { get { return this.EvasionState.Value == EvasionStates.ACTIVE || (this.EvasionState.Value == EvasionStates.INACTIVE && this.EvasionState.Elapsed <= 0.2f) ; } }

        /// <summary>
        /// Drag is zeroed while dodging and set to 0.5 afterwards; entering ACTIVE also clears dash
        /// and boost and hides the weapon.
        /// </summary>
        protected virtual void Handle_EvasionStateChanged(HeroMovingUnit sender, EvasionStates oldvalue, EvasionStates newvalue){
            switch(newvalue){
                case EvasionStates.INACTIVE:
                    this.Drag = 0.5f;
                    this.SetViewMove();
                    this.wactor.WeaponView.Show();
                    break;
                case EvasionStates.ACTIVE:
                    this.ClearMoveDashAndBoost();
                    this.Drag = 0.0f;
                    this.SetViewEvasion();
                    this.wactor.WeaponView.Hide();
                    MasterAudio.PlaySoundAndForget("Dodge");
                    break;
            }
        }

        /// <summary>
        /// A stopped coroutine never reaches its own ending, so the same cleanup runs here.
        /// </summary>
        public virtual void StopEvasionRoutine() {
            this.SafeStopCoroutine(ref this.routineEvasionAction);
            this.CleanupEvasionRoutine();
        }

        /// <summary>
        /// Ends any evasion in progress, then stops the current arts action and its combo before
        /// dodging.
        /// </summary>
        public void StartEvasionRoutine(Vector2 dir) {
            if(this.routineEvasionAction != null) {
                this.StopEvasionRoutine();
            }
            this.artsController.Stop();
            this.artsController.ClearCombo();
            this.SafeStartCoroutine(ref this.routineEvasionAction, this.CO_EvasionAction(dir));
        }

        /// <summary>
        /// Sets the dodge velocity at once, and ACTIVE makes UpdateMove keep it until the wait
        /// ends. Duration scales with the hero stat: evasionTime 0.4 and a scale of 1.25 give 0.5.
        /// </summary>
        private IEnumerator CO_EvasionAction(Vector2 dir) {
            var moving = this.MovingModel;

            this.wactor.Look(dir, true);
            this.Velocity = dir * moving.evasionSpeed;
            this.Fx.SpawnBounce(this.WorldPosition2D);
            this.Fx.SpawnDash(this.WorldPosition2D, dir);
            this.wactor.WeaponView.Hide();
            this.wactor.View.SpawnTintClone(this.wactor.ActorGradient.evasion, 0.2f);

            this.EvasionState.Value = EvasionStates.ACTIVE;
            Scheduler.SetWithKey(this, this.keyEvasionAfterimage, (ReType)((index) => { this.SpawnEvasionAfterimage(0.35f); }), 0.02f, 999, false);

            float duration = moving.evasionTime * this.wactor.HeroLiveModel.EvasionDurationScale;
            yield return ScheduleExtension.WaitScaledSec(duration);
            // Nulled before cleanup so a later StartEvasionRoutine does not stop a coroutine that
            // has already finished.
            this.routineEvasionAction = null;
            this.CleanupEvasionRoutine();
        }

        private void CleanupEvasionRoutine(){
            Scheduler.Del(this.keyEvasionAfterimage);
            this.EvasionState.Value = EvasionStates.INACTIVE;
        }

        /// <summary>
        /// Returns false when the lookup finds a monster near dir, and true when none is found;
        /// corrected_dir comes from the lookup in both cases.
        /// </summary>
        protected bool CorrectDirectionToEnemy(Vector2 dir, float correction, out Vector2 corrected_dir) {
            var monster = BattleStage.Shared.World.GetMostSimilarDirectionMonster<BattleActor>(this.WorldPosition2D, dir, correction, out corrected_dir);
            if(monster != null) {
                KyExtension.DWarning(KyExtension.Form("DIR CORRECTED org:{0} -> new:{1} / error:{2}", dir, corrected_dir, Vector2.Angle(dir, corrected_dir)));
                return false;
            }

            return true;
        }

        public void SpawnEvasionAfterimage(float duration){
            wactor.View.SpawnMultiplyClone(wactor.ActorGradient.evasion, duration);
        }
        
        
        /// <summary>
        /// Plays MOVE unless the unit or actor is closed or the actor is dead.
        /// </summary>
        internal void SetViewMove(){
            if(this.IsClosed || this.wactor.IsClosed || this.wactor.IsDead) return;
            this.wactor.BodyMotion.Play(ActorMotionTypes.MOVE);

        }

        /// <summary>
        /// Checks only death, not whether the unit is closed.
        /// </summary>
        internal void SetViewEvasion(){
            if(this.wactor.IsDead) return;
            this.wactor.BodyMotion.Play(ActorMotionTypes.EVASION);
        }

        
    }
}
