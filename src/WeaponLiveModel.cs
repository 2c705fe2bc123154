using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A weapon in use: its instance and kind, the stats of its level, and its endurance, which
    /// breaks the weapon at zero and mends it when full again.
    /// </summary>
    public class WeaponLiveModel : InstanceDbLiveModel<WeaponInstanceDbModel, WeaponModel> {
        float currentEndurance;

        public float AttackPower { get; protected set; }
        public float DamageCut { get; protected set; }
        public GeneralGrades PushGrade { get; protected set; }
        public GeneralGrades GuardGrade { get; protected set; }

        public float MaxEndurance { get; protected set; }
        /// <summary>
        /// Kept within 0..MaxEndurance. Reaching 0 breaks the weapon; a broken weapon is normal
        /// again only once it is full.
        /// </summary>
        public float CurrentEndurance {
            get { return currentEndurance; }
            set {
                currentEndurance = Mathf.Clamp(value, 0f, MaxEndurance);
                if (currentEndurance <= 0f) {
                    EnduranceState.Value = WeaponEnduranceStates.BREAK;
                } else if (currentEndurance >= MaxEndurance) {
                    EnduranceState.Value = WeaponEnduranceStates.NORMAL;
                }
            }
        }
        public float EnduranceFactor { get { return currentEndurance / MaxEndurance; } }
        public BasicFSM<WeaponLiveModel, WeaponEnduranceStates> EnduranceState { get; protected set; }
        public CoBool EnableEnduranceRecover { get; protected set; } = new CoBool(true);

        public WeaponArtsModel Arts { get { return baseModel.artsProxy.Value; } }
        public ChargeArtsModel ChargeArts { get { return Arts.defaultChargeArtsProxy.Value; } }

        public WeaponLiveModel() {
            EnduranceState = new BasicFSM<WeaponLiveModel, WeaponEnduranceStates>(this, WeaponEnduranceStates.NORMAL);
        }

        /// <summary>
        /// Endurance of a weapon by its endurance grade.
        /// </summary>
        public static float GetMaxEndurance(GeneralGrades g) {
            switch (g) {
                case GeneralGrades.S: return 200f;
                case GeneralGrades.A: return 150f;
                case GeneralGrades.B: return 100f;
                case GeneralGrades.C: return 70f;
                default: return 50f;
            }
        }

        protected override void OnLoaded() {
            base.OnLoaded();
            SetupVars();
        }

        /// <summary>
        /// Reads the weapon table row of the kind. A weapon not built yet (no instance) shows the
        /// stats of level 0; each level adds the kind's growth to the attack.
        /// </summary>
        public void SetupVars() {
            var wt = VkDB.weaponTable[baseModel.GetDbKey()];
            int level = instanceModel != null ? instanceModel.level : 0;
            AttackPower = wt.attackInit + baseModel.levelupGrowth * level;
            DamageCut = wt.damageCut;
            PushGrade = wt.pushGrade;
            GuardGrade = wt.guardGrade;
            MaxEndurance = GetMaxEndurance(baseModel.enduranceGrade);
            ResetEndurance();
        }

        public void ResetEndurance() {
            CurrentEndurance = MaxEndurance;
        }

        public AssetPath GetComboPath() {
            return Arts.pathCombo;
        }

        /// <summary>
        /// The art's motion a combo state plays, by the state's motion name; the charge state
        /// plays the charge attack's motion.
        /// </summary>
        public WeaponMotionModel GetMotionModel(WeaponComboState state) {
            if (state.isChargeState) {
                return ChargeArts.motion;
            }
            return Arts.motions[state.motionName];
        }

        public override void Close() {
            EnduranceState?.Close();
            EnduranceState = null;
            EnableEnduranceRecover?.Close();
            EnableEnduranceRecover = null;
            base.Close();
        }
    }
}
