using System.Collections;
using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A monster of the battle, beside its actor: on Start it builds the live model of its
    /// monster key, starts the actor and enters the stage's world; it reports its damage and death
    /// to the stage and leaves the world when it dies.
    /// </summary>
    public class MonsterUnit : ClosableMonoBehaviour {
        /// <summary>
        /// Key of the monster's table row and base model; a spawner may set it before Start.
        /// </summary>
        public string modelKey;

        Coroutine routineRolling;

        public BattleActor Actor { get; protected set; }
        public AiActorLiveModel LiveModel { get; protected set; }
        public HpUnit Hp { get { return Actor.Hp; } }

        protected override void Awake() {
            base.Awake();
            Actor = GetComponent<BattleActor>();
        }

        /// <summary>
        /// The souls it drops come from its model.
        /// </summary>
        void Start() {
            LiveModel = AiActorLiveModel.CreateMonster(modelKey, null);
            var dropper = GetComponentInChildren<OnDiedDropper>();
            if (dropper != null) {
                dropper.dropDefine.amount = LiveModel.DropSouls;
            }

            Actor.Init(LiveModel);
            Hp.Died -= Hp_Died;
            Hp.Died += Hp_Died;
            Hp.DamagedWithHit -= Hp_DamagedWithHit;
            Hp.DamagedWithHit += Hp_DamagedWithHit;
            Actor.Run();
            BattleStage.Shared.World.Enter(Actor);
        }

        void Hp_DamagedWithHit(HpUnit hp, HitContext hit) {
            BattleStage.Shared.HandleMonsterDamaged(this, hit);
        }

        void Hp_Died(HpUnit hp) {
            BattleStage.Shared.World.Exit(Actor);
            BattleStage.Shared.HandleMonsterDead(this);
        }

        /// <summary>
        /// Knocks the monster away with impulse and plays its roll. A dead monster never rolls;
        /// a boss or a monster still rolling only when forced.
        /// </summary>
        public bool TryRolling(Vector2 impulse, bool force) {
            if (Actor.IsDead) return false;
            if (!force && (LiveModel.Type == MonsterTypes.BOSS || routineRolling != null)) return false;
            Actor.CachedMovingUnit.AddForce(impulse, ForceMode2D.Impulse);
            this.SafeStartCoroutine(ref routineRolling, CO_Rolling());
            return true;
        }

        IEnumerator CO_Rolling() {
            yield return Actor.BodyMotion.PlayAndWaitFinish(ActorMotionTypes.ROLL);
            routineRolling = null;
        }

        protected override void DoClose() {
            this.SafeStopCoroutine(ref routineRolling);
            LiveModel?.Close();
            LiveModel = null;
            Actor = null;
        }
    }
}
