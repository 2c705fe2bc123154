/*
 * Lifecycle bases for objects that run and then die. Mortal drives a coroutine through the
 * scheduler and stops it on Kill or Close. LivingMonoBehaviour moves through NULL, INITIALIZED,
 * LIVING, DYING and DIED using a command state machine. Init sets INITIALIZED, Run issues RUN, Die
 * issues DIE, and UpdateTime issues PREPARE_TO_DESTROY once a DYING object is ready. Changes raise
 * StateChanged, and LIVING or DIED also raise Running or Died. MonoBehaviourSingleton keeps one
 * static instance per type, replaced by whichever instance wakes last.
 */
using System.Collections;
using System.Collections.Generic;
using Evnonex;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Evnonex {
    public abstract class Mortal : IMortal {
        public bool IsDead { get; protected set; }
        protected Scheduler.UpdateHandle handleRun;

        public virtual void Close() {
            handleRun.Invalidate();
        }
        public void Run() {
            this.IsDead = false;
            // handleRun is passed by ref; Kill and Close invalidate this same field to end the
            // run.
            CO_Run().StartSchedulerUpdate(ref this.handleRun);

        }

        protected abstract IEnumerator CO_Run();


        protected void Kill() {
            this.IsDead = true;
            this.handleRun.Invalidate();
        }


        public void UpdateTime(float delta) {
        }
    }


    public abstract class LivingMonoBehaviour : ClosableMonoBehaviour, ILivingObject {
        public event ChangedAction<ILivingObject, LivingStates> StateChanged;
        public event System.Action<ILivingObject> Running;
        public event System.Action<ILivingObject> Died;

        public virtual bool IsDead {
            // IsClosed is tested first because DoClose sets LivingState to null, and the
            // short-circuit keeps a closed object from reading it.
            get { return this.IsClosed || this.LivingState.Value == LivingStates.DIED; }
        }
        public virtual bool IgnoreTimeScale { get; set; }

        public LivingStates CurrentLivingState {
            get { return this.LivingState.Value; }
        }
        public LivingSyncFlags LivingSyncFlag { get; set; }
        public bool IsRunning {
            get { return !this.IsClosed && (this.LivingState.Value == LivingStates.LIVING || this.LivingState.Value == LivingStates.DYING); }
        }



        CommandFSM<LivingMonoBehaviour, LivingStates, LivingCommands> livingState;
        /// <summary>
        /// Setting a new machine closes the previous one, then wires the three transitions, the
        /// change callback and the owner. Assigning the same instance returns early. Assigning
        /// null, as DoClose does, only closes the old machine.
        /// </summary>
        public CommandFSM<LivingMonoBehaviour, LivingStates, LivingCommands> LivingState {
            get { return this.livingState; }
            protected set {
                if (this.livingState == value) return;
                if (this.livingState != null) {
                    this.livingState.Close();
                }
                this.livingState = value;
                if (this.livingState != null) {
                    // DIE is accepted from INITIALIZED or LIVING, RUN only from INITIALIZED, and
                    // PREPARE_TO_DESTROY only from DYING.
                    this.livingState.SetTransition(new[] { LivingStates.INITIALIZED, LivingStates.LIVING }, LivingCommands.DIE, LivingStates.DYING);
                    this.livingState.SetTransition(LivingStates.INITIALIZED, LivingCommands.RUN, LivingStates.LIVING);
                    this.livingState.SetTransition(LivingStates.DYING, LivingCommands.PREPARE_TO_DESTROY, LivingStates.DIED);
                    this.livingState.SetOnChanged(InternalChangedLivingState);
                    this.livingState.Owner = this;
                }
            }
        }
        protected override void Awake() {
            base.Awake();
            this.IgnoreTimeScale = false;
            this.LivingState = new CommandFSM<LivingMonoBehaviour, LivingStates, LivingCommands>(LivingStates.NULL);
            this.LivingState.SetState(LivingStates.NULL, false);
            this.LivingSyncFlag = LivingSyncFlags.UPDATE;
        }

        public override void ClearEvent() {
            base.ClearEvent();
            this.StateChanged = null;
            this.Running = null;
            this.Died = null;
        }
        protected override void DoClose() {
            this.LivingState = null;
        }
        /// <summary>
        /// StateChanged fires for every change, before the state-specific Running or Died event.
        /// </summary>
        void InternalChangedLivingState(LivingMonoBehaviour owner, LivingStates old_state, LivingStates new_state) {
            if (StateChanged != null) {
                StateChanged(owner, old_state, new_state);
            }
            switch (new_state) {
                case LivingStates.LIVING:
                    if (Running != null) {
                        Running(this);
                    }
                    break;
                case LivingStates.DIED:
                    if (Died != null) {
                        Died(this);
                    }
                    break;
                default:
                    break;
            }

        }


        public virtual void Init() {
            if (this.IsClosed) return;
            DoInit();
            // INITIALIZED is assigned directly rather than reached through a command, and only
            // after DoInit has run.
            LivingState.Value = LivingStates.INITIALIZED;
        }
        protected abstract void DoInit();

        public virtual bool Run() {
            if (this.IsClosed) return false; 
            if (!DoRun()) return false;
            // DoRun must succeed before the RUN command is issued; the result is whatever RunQuery
            // reports.
            return LivingState.RunQuery(LivingCommands.RUN);
        }
        protected abstract bool DoRun();

        public virtual void UpdateTime(float delta_sec) {
            if (this.IsClosed) return;
            if( this.IgnoreTimeScale ) {
                // With IgnoreTimeScale set, the caller's delta is replaced by Unity's unscaled
                // frame delta.
                delta_sec = UnityEngine.Time.unscaledDeltaTime;
            }
            this.DoUpdateTime(delta_sec);
            // Dying is checked after DoUpdateTime, so a subclass can finish its death work in the
            // same tick before IsReadyToDestroy lets the object reach DIED.
            if (this.LivingState.Value == LivingStates.DYING && IsReadyToDestroy) {
                this.LivingState.RunQuery(LivingCommands.PREPARE_TO_DESTROY);
            }
        }
        protected abstract void DoUpdateTime(float delta_sec);

        protected virtual bool IsReadyToDestroy { get { return true; } }

        /// <summary>
        /// Returns early when the object is closed, dying or dead. With instantly set, the state
        /// goes straight to DIED, skipping DYING and the IsReadyToDestroy wait.
        /// </summary>
        public virtual void Die(bool instantly = false) {
            if (this.IsClosed || this.LivingState.Value == LivingStates.DYING || this.LivingState.Value == LivingStates.DIED) return;
            DoDie(instantly);
            if (instantly) {
                LivingState.SetState(LivingStates.DIED, false);
            } else {
                LivingState.RunQuery(LivingCommands.DIE);
            }
        }
        protected abstract void DoDie(bool instantly);

        public bool IsLiving { get { return !this.IsClosed && LivingState.Value == LivingStates.LIVING; } }
    }


    public class MonoBehaviourSingleton<T> : ClosableMonoBehaviour where T : ClosableMonoBehaviour {
        /// <summary>
        /// A separate static field exists for each closed generic type, so each T has its own
        /// instance.
        /// </summary>
        static T shared = null;

        public static T Shared { get { return shared; } }

        /// <summary>
        /// Returns the existing instance if there is one. Otherwise it builds a GameObject named
        /// after name or T, parents it without keeping world position, and attaches T.
        /// </summary>
        public static T Create(string name = null, Transform parent = null) {
            if (shared != null) return shared;
            var gobj = new GameObject(name ?? typeof(T).ToString());
            if (parent != null) {
                gobj.transform.SetParent(parent, false);
            }
            shared = gobj.GetOrAddComponent<T>();
            return shared;
        }
        public static void Destroy() {
            if (shared != null) {
                KyExtension.DWarning(string.Format("[{0} DESTROY and share == null]", shared.gameObject.name));
                GameObject.Destroy(shared.gameObject);
                // Unity's Destroy is deferred to the end of the frame, so Close runs now; the
                // later OnDestroy call to Close then returns at once because IsClosed is already
                // set.
                shared.Close();
                shared = null;
            }
        }

        protected override void Awake() {
            base.Awake();
            // A newly woken instance closes the current one and takes its place, so the last
            // instance to wake wins.
            if (shared != this) {
                shared?.Close();
                shared = this as T;
            }
        }

        protected override void DoClose() {
            // Only the current instance clears the field, so closing an older, replaced instance
            // leaves the newer one registered.
            if (shared == this) {
                shared = null;
            }
        }
    }







}
