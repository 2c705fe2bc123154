using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The body animation of an actor. Each ActorMotionTypes is an animator state of the same name
    /// in lower case; "move" blends idle, walk and run by the moving speed parameter. While
    /// EnablePlaying is false the animator stands still.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class ActorBodyMotion : ClosableMonoBehaviour, IActorBodyMotionOwner
    {
        public static readonly int kMOVE_SPEED_HASH = KyExtension.AnimatorHash("move-speed");
        private static readonly int[] kMOTION_HASHES = {
            KyExtension.AnimatorHash("move"),
            KyExtension.AnimatorHash("ko"),
            KyExtension.AnimatorHash("dazy"),
            KyExtension.AnimatorHash("roll"),
            KyExtension.AnimatorHash("evasion"),
        };

        private float playSpeed = 1f;

        public Animator CachedAnimator { get; protected set; }

        public CoBool EnablePlaying { get; protected set; }

        protected override void Awake() {
            base.Awake();
            CachedAnimator = GetComponent<Animator>();
            EnablePlaying = new CoBool(true);
            EnablePlaying.Changed += EnablePlaying_Changed;
        }

        protected override void DoClose() {
            EnablePlaying?.Close();
            EnablePlaying = null;
            CachedAnimator = null;
        }

        public void SetMovingSpeed(float speed) {
            CachedAnimator.SetFloat(kMOVE_SPEED_HASH, speed);
        }

        public void Play(ActorMotionTypes type) {
            Play(type, 1f);
        }

        /// <summary>
        /// Ends when the motion's state has played to its end, or when another motion replaced it.
        /// </summary>
        public IEnumerator PlayAndWaitFinish(ActorMotionTypes type, float speed = 1f) {
            int hash = Play(type, speed);
            while(CachedAnimator != null) {
                var info = CachedAnimator.GetCurrentAnimatorStateInfo(0);
                if(info.shortNameHash != hash || info.normalizedTime >= 1f) {
                    break;
                }
                yield return null;
            }
        }

        private int Play(ActorMotionTypes type, float speed) {
            int hash = kMOTION_HASHES[(int)type];
            playSpeed = speed;
            ApplySpeed();
            CachedAnimator.Play(hash, 0, 0f);
            return hash;
        }

        private void ApplySpeed() {
            CachedAnimator.speed = EnablePlaying.Value ? playSpeed : 0f;
        }

        private void EnablePlaying_Changed(CoBool enable) {
            ApplySpeed();
        }
    }
}
