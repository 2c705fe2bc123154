using System.Collections.Generic;

namespace Evnonex {
    /// <summary>
    /// Live model of an actor with no table data, such as a story character: it never runs out of
    /// hp, regenerates nothing, has no attack, no AI and no actions.
    /// </summary>
    public class DummyActorLiveModel : IActorLiveModel {
        public float HpMax { get { return float.MaxValue; } }
        public float HpRegen { get { return 0f; } }
        public float StaminaMax { get { return 0f; } }
        public float StaminaRegen { get { return 0f; } }
        public float AttackPower { get { return 0f; } }
        public float RotateSpeed { get { return 0f; } }
        public float MovingSpeed { get { return 0f; } }
        public float BrakeScale { get { return 0f; } }
        public int DropSouls { get { return 0; } }
        public DbModel BaseDbModel { get { return null; } }
        public DefenseModel Defense { get { return null; } }
        public ToughnessModel Toughness { get { return null; } }
        public Dictionary<BattleActor.AiStates, TypeString> AiMap { get { return null; } }
        public BattleActorActionListModel Actions { get { return null; } }

        public static IActorLiveModel Create() {
            return new DummyActorLiveModel();
        }
    }
}
