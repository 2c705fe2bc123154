using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A character that stands in the stage to be talked to or struck; it counts the damage it has
    /// taken since Init.
    /// </summary>
    public class NpcActor : BattleActor {
        public float TotalDamaged { get; protected set; }

        public override void Init(IActorLiveModel model) {
            TotalDamaged = 0f;
            base.Init(model);
            Hp.Damaged -= Hp_Damaged;
            Hp.Damaged += Hp_Damaged;
        }

        void Hp_Damaged(HpUnit hp, float amount) {
            TotalDamaged += amount;
        }
    }
}
