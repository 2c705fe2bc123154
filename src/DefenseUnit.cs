/*
 * Filters incoming damage through the DefenseModel and builds up condition damage per condition
 * type, starting a ConditionRunner once a type reaches 100. Init creates one ConditionInfo for
 * every ConditionTypes value except NULL. A finishing runner calls HandleConditionRunnerDestroyed,
 * which closes it and resets the build-up. Clear closes active runners and empties the table, so
 * Init must run again before ApplyConditionDamage is used.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// 방어력, 저항력, 상태이상 damage 처리까지.
    /// </summary>
    public class DefenseUnit : ClosableMonoBehaviour, IDamageResistFilter, IClearInit, IConditionDamageReceiver
    {
        /// <summary>
        /// Build-up record for one condition type; a non-null runner marks the condition as active
        /// and blocks further build-up.
        /// </summary>
        public class ConditionInfo
        {
            public ConditionTypes type;
            public float accum; // damage에 따라 누적.
            public ConditionRunner runner; // 상태이상 발동시 생성된다.
            public float enableTime; // 상태이상 발동 후, 잠시 휴식. 너무 빨리 발동하지 않도록.

            public bool IsRunning => runner != null;
        }

        /// <summary>
        /// Static, so the enum scan runs once and every instance shares the result.
        /// </summary>
        private static ConditionTypes[] conditionAllTypes;

        private Dictionary<ConditionTypes, ConditionInfo> conditions = new Dictionary<ConditionTypes, ConditionInfo>();
        private BattleActor actor;
        
        public DefenseModel Model { get; set; }

        public DefenseUnit() {
        }

        protected override void Awake() {
            base.Awake();
            // Registers itself on the parent BattleActor so the actor can reach its defense.
            actor = GetComponentInParent<BattleActor>();
            if(actor != null) {
                actor.CachedDefenseUnit = this;
            }
        }

        protected override void DoClose() {
            actor = null;
            Model = null;
            conditions = null;
        }

        void Start()
        {
            Init();
        }

        public void Clear() {
            IsInitialized = false;
            ClearAllConditions();
            conditions.Clear();
        }

        public void Init() {
            IsInitialized = true;
            if(conditionAllTypes == null) {
                conditionAllTypes = KyHelper.GetAllEnumsExclude<ConditionTypes>(ConditionTypes.NULL);
            }

            for(int i = 0; i < conditionAllTypes.Length; ++i) {
                var type = conditionAllTypes[i];
                // Each Init replaces existing entries with fresh ones. Setting enableTime to now
                // lets build-up begin at once.
                var info = new  ConditionInfo() {
                    type = type,
                    accum = 0f,
                    enableTime = Time.time,
                };
                conditions[type] = info;
            }
        }

        /// <summary>
        /// Subtracts a flat reduction, then scales by the grade's damage multiplier, clamping at 0.
        /// For example, 50 PHYSICAL damage with reduction 10 and scaler 1.2 becomes 48. Types not
        /// named in the switch, such as PURE, keep reduction 0 and scale 1.
        /// </summary>
        public float FilteringDamage(DamageTypes type, float amount) {
            if(Model == null) {
                return amount;
            }

            float reduction = 0f;
            float damage_scale = 1f;
            
            switch(type) {
                case DamageTypes.NULL:
                case DamageTypes.PHYSICAL: {
                    reduction = Model.reductions[DamageTypes.PHYSICAL];
                    damage_scale = Model.resist.damages[DamageTypes.PHYSICAL].ToDamageScaler();
                    break;
                }
                // BLUNT and THRUST average their own reduction and scaler with PHYSICAL's;
                // reductions of 10 and 20 give 15.
                case DamageTypes.BLUNT: {
                    reduction = (Model.reductions[DamageTypes.PHYSICAL] + Model.reductions[DamageTypes.BLUNT]) * 0.5f;
                    damage_scale = (
                        Model.resist.damages[DamageTypes.PHYSICAL].ToDamageScaler() + 
                        Model.resist.damages[DamageTypes.BLUNT].ToDamageScaler()
                    ) * 0.5f;
                    break;
                }
                case DamageTypes.THRUST: {
                    reduction = (Model.reductions[DamageTypes.PHYSICAL] + Model.reductions[DamageTypes.THRUST]) * 0.5f;
                    damage_scale = (
                        Model.resist.damages[DamageTypes.PHYSICAL].ToDamageScaler() + 
                        Model.resist.damages[DamageTypes.THRUST].ToDamageScaler()
                    ) * 0.5f;
                    break;
                }
                case DamageTypes.ARCANE: {
                    reduction = Model.reductions[DamageTypes.ARCANE];
                    damage_scale = Model.resist.damages[DamageTypes.ARCANE].ToDamageScaler();
                    break;
                }
                case DamageTypes.FIRE: {
                    reduction = Model.reductions[DamageTypes.FIRE];
                    damage_scale = Model.resist.damages[DamageTypes.FIRE].ToDamageScaler();
                    break;
                }
            }

            float ret = Mathf.Max(0f, (amount - reduction) * damage_scale);
            return ret;
        }

        /// <summary>
        /// Returns the build-up actually added. It is 0 when the amount is not positive, the type
        /// is NULL, a runner is active, or enableTime is still ahead.
        /// </summary>
        public float ApplyConditionDamage(ConditionTypes type, float amount) {
            if(amount <= 0f || type == ConditionTypes.NULL) {
                return 0f;
            }

            ConditionInfo info = conditions[type];
            if(info.IsRunning || info.enableTime > Time.time) {
                return 0f;
            }

            // Grade scaling applies before accumulating: 60 at a 1.5 scaler adds 90, so two such
            // hits pass 100.
            float final = amount * Model.resist.conditions[type].ToConditionDamageScaler();
            info.accum += final;
            if(info.accum >= 100f) {
                // Build-up resets when the condition triggers, and the return value still reports
                // this call's scaled amount.
                info.accum = 0f;
                ConditionRunner runner = null;
                switch(type) {
                    case ConditionTypes.POISON:
                        runner = new ConditionPoison();
                        break;
                    case ConditionTypes.PARALYSIS:
                        runner = new ConditionParalysis();
                        break;
                    case ConditionTypes.BURN:
                        runner = new ConditionBurn();
                        break;
                    case ConditionTypes.BLEED:
                        runner = new ConditionBleed();
                        break;
                }

                info.runner = runner;
                runner.actor = actor;
                runner.defenseUnit = this;
                runner.type = type;
                // The runner takes the whole DefenseModel so it can read its own resist grade.
                runner.Run(Model);
            }

            return final;
        }

        public void ClearAllConditions() {
            foreach(var kv in conditions) {
                ConditionInfo info = kv.Value;
                // Only entries with a runner are touched; build-up values are left as they are.
                if(!info.IsRunning) {
                    continue;
                }
                info.runner.Close();
                info.runner = null;
            }
        }

        public void HandleConditionRunnerDestroyed(ConditionTypes type) {
            // DoClose sets the conditions table to null, so callbacks are ignored once this unit
            // is closed.
            if(IsClosed) {
                return;
            }
            ConditionInfo info = conditions[type];
            info.runner.Close();
            info.runner = null;
            info.accum = 0f;
        }
        
    }
}
