using System.Collections.Generic;
using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A servant in use: its instance and kind, and the live model its actor runs with. A servant
    /// does not die; its stamina holds one shot and refills in the shot's recast time.
    /// </summary>
    public class ServantLiveModel : InstanceDbLiveModel<ServantInstanceModel, ServantBaseModel>, IActorLiveModel {
        public const int kMAX_LEVEL = 10;
        /// <summary>
        /// Servants keep pace with a walking hero.
        /// </summary>
        public const float kMOVING_SPEED = 10f;

        public float AttackPower { get; protected set; }

        public float HpMax { get { return float.MaxValue; } }
        public float HpRegen { get { return 0f; } }
        public float StaminaMax { get { return baseModel.servantShot.cost; } }
        public float StaminaRegen { get { return baseModel.servantShot.cost / baseModel.servantShot.recast; } }
        public float RotateSpeed { get { return 0f; } }
        public float MovingSpeed { get { return kMOVING_SPEED; } }
        public float BrakeScale { get { return 1f; } }
        public int DropSouls { get { return 0; } }
        public DbModel BaseDbModel { get { return baseModel; } }
        public DefenseModel Defense { get { return null; } }
        public ToughnessModel Toughness { get { return null; } }
        public Dictionary<BattleActor.AiStates, TypeString> AiMap { get { return null; } }
        public BattleActorActionListModel Actions { get { return null; } }

        protected override void OnLoaded() {
            base.OnLoaded();
            SetupVars();
        }

        /// <summary>
        /// Attack grows evenly from the table's level 1 power to its level 10 power; a servant not
        /// owned yet (no instance) shows level 1.
        /// </summary>
        public void SetupVars() {
            var st = VkDB.servantTable[baseModel.GetDbKey()];
            int level = instanceModel != null ? instanceModel.level : 1;
            float t = Mathf.Clamp01((level - 1) / (float)(kMAX_LEVEL - 1));
            AttackPower = st.powerLv1 + (st.powerLv10 - st.powerLv1) * t;
        }
    }
}
