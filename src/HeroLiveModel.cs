/*
 * Runtime model of one hero, pairing a hero instance record with its base record and exposing each
 * combat stat as the Final value of the matching CoValueFloat in LiveStatValue. The constructor
 * zeroes the stat set so every property has an object to read. Once loading finishes, OnLoaded
 * calls SetupLiveVars, which fills each stat's Base from the leveling table, the base model,
 * Config and fixed numbers, and then rebuilds the equipped weapon list. Weapon switching walks
 * equippedWeapons through currentWeaponIndex, wrapping to 0 past the end.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evnonex{

    public class HeroLiveModel : InstanceDbLiveModel<HeroInstanceDbModel, HeroBaseModel>, IActorLiveModel{
        
        /// <summary>
        /// A public field rather than a property, so LiveStatValue.SetZero() and writes to .Base
        /// act on the stored struct instead of a copy.
        /// </summary>
        public ActorStatValues LiveStatValue;
        
        /// <summary>
        /// Each stat getter throws if its field in LiveStatValue has been nulled by Close.
        /// </summary>
        public float HpMax { get { return LiveStatValue.hpMax.Final; } }
        public float HpRegen { get { return LiveStatValue.hpRegen.Final;} }

        public float StaminaMax { get { return LiveStatValue.staminaMax.Final; } }
        public float StaminaRegen { get { return LiveStatValue.staminaRegen.Final; } }
        public float AttackPower { get { return LiveStatValue.attackPower.Final; } }

        public float SpCurrent { get; set; }
        public float SpMax { get { return LiveStatValue.spMax.Final; } }
        public float SpGainScale { get { return LiveStatValue.spGainScale.Final; } }

        public float AimError { get { return LiveStatValue.aimError.Final; } }
        public float WeaponRepairPerSec { get { return LiveStatValue.weaponRepairPerSec.Final; } }
        
        public float CollisionImpulsPower { get { return LiveStatValue.collisionImpulsPower.Final; } }
        public float MovingSpeed { get { return LiveStatValue.movingSpeed.Final; } }
        
        public float CriticalRate { get { return LiveStatValue.criticalRate.Final; } }
        public float CriticalDamageScale { get { return LiveStatValue.criticalDamageScale.Final; } }
        
        public float EvasionDurationScale { get { return LiveStatValue.evasionDurationScale.Final; } }
        
        public float RangeAttackPower { get { return LiveStatValue.rangeAttackPower.Final; } }
        
        public float ChargeAttackScale { get { return LiveStatValue.chargeAttackScale.Final; } }

        public float SkillCurrent { get; set; }
        public float SkillMax { get { return 100.0f; } }

        /// <summary>
        /// The capacity of 3 only presizes the list; GrabEquippedWeaponLiveModels adds one entry
        /// per non-null key, however many there are.
        /// </summary>
        public List<WeaponLiveModel> equippedWeapons = new List<WeaponLiveModel>(3);
        /// <summary>
        /// Can point past the end of the list; it is wrapped to 0 only when the current weapon is
        /// read or NextWeapon runs.
        /// </summary>
        public int currentWeaponIndex;

        public float AimForStatDisplay {
            get { return GetAimForStatDisplay(this.AimError); }
        }

        /// <summary>
        /// Subtracts the aim error from 100: an error of 12 shows 88, and an error above 100 gives
        /// a negative figure.
        /// </summary>
        public static float GetAimForStatDisplay(float aimerr){
            return 100.0f - aimerr;
        }

        /// <summary>
        /// Grows with max stamina: 25 plus one fifth of it, so a max of 100 gives 25 + 20 = 45.
        /// </summary>
        public static float GetBaseStaminaRegen(float stmax) {
            return 25.0f + stmax / 5.0f;
        }

        public HeroLiveModel() {
            // Puts a CoValueFloat of 0 in every stat so that the getters and the Base writes in
            // SetupLiveVars find objects in place before any data is loaded.
            LiveStatValue.SetZero();
        }

        /// <summary>
        /// Drops the weapon list reference before base cleanup; nothing in this class rebuilds the
        /// list afterwards.
        /// </summary>
        public override void Close(){
            equippedWeapons = null;
            base.Close();
        }

        public float RotateSpeed { get { return this.baseModel.rotateSpeed; } }
        public float BrakeScale { get { return 2.7f;} }
        public int DropSouls { get { return 0; } }

        public DefenseModel Defense { get { return this.baseModel.defense; } }
        public ToughnessModel Toughness { get { return this.baseModel.toughness; } }
        /// <summary>
        /// A hero supplies no AI map or action list, so IActorLiveModel callers get null here.
        /// </summary>
        public Dictionary<BattleActor.AiStates, TypeString> AiMap { get { return null; } }
        public BattleActorActionListModel Actions { get { return null; } }

        public DbModel BaseDbModel { get { return this.baseModel; } }

        /// <summary>
        /// Wraps the index first, so a stale index reads slot 0. With an empty list the index
        /// becomes 0 and the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public WeaponLiveModel CurrentWeaponLiveModel {
            get {
                this.LoopWeaponIndex();
                return this.equippedWeapons[this.currentWeaponIndex];
            }
        }

        /// <summary>
        /// Only the upper end is checked; a negative index is left as it is.
        /// </summary>
        void LoopWeaponIndex(){
            if(this.currentWeaponIndex >= this.equippedWeapons.Count){
                this.currentWeaponIndex = 0;
            }
        }

        /// <summary>
        /// With three weapons, index 2 becomes 3, wraps to 0, and weapon 0 is returned.
        /// </summary>
        public WeaponLiveModel NextWeapon(){

            ++this.currentWeaponIndex;
            LoopWeaponIndex();

            return this.CurrentWeaponLiveModel;
        }

        /// <summary>
        /// Runs after base.OnLoaded, so SetupLiveVars reads baseModel and instanceModel as the base
        /// class leaves them.
        /// </summary>
        protected override void OnLoaded(){
            base.OnLoaded();
            this.SetupLiveVars();
        }

        public void SetupLiveVars(){
            // The defense and hero rows are both looked up by the base model's db key.
            string dbkey = this.baseModel.GetDbKey();
            var heroLevelTable = VkDB.heroLevelingTable;
            var defense = VkDB.defenseTable[dbkey];
            var hero = VkDB.heroTable[dbkey];
            
            VkDB.SetupDefenseStat(baseModel, ref defense);

            // Read again after SetupDefenseStat, so the stats below use the hero row as it stands
            // after that call.
            hero = VkDB.heroTable[dbkey];

            // Each leveled stat reads the leveling-table row picked by the hero's grade for that
            // stat and this instance's level in it.
            this.LiveStatValue.hpMax.Base = heroLevelTable.GetData(hero.gradeHp, instanceModel.hpLevel).hp;
            this.LiveStatValue.hpRegen.Base = 0.0f;

            this.LiveStatValue.staminaMax.Base = heroLevelTable.GetData(hero.gradeStamina, instanceModel.staminaLevel).stamina;
            // Reads staminaMax.Final, so this line must stay after the staminaMax.Base write; a
            // Final of 150 gives 25 + 30 = 55.
            this.LiveStatValue.staminaRegen.Base = GetBaseStaminaRegen(this.LiveStatValue.staminaMax.Final);

            this.LiveStatValue.attackPower.Base = heroLevelTable.GetData(hero.gradeAttack, instanceModel.attackLevel).attack;

            this.LiveStatValue.spMax.Base = heroLevelTable.GetData(hero.gradeSp, instanceModel.spLevel).spScale;
            this.LiveStatValue.spGainScale.Base = 1.0f;

            this.LiveStatValue.aimError.Base = heroLevelTable.GetData(hero.gradeAim, instanceModel.aimLevel).aimError;
            this.LiveStatValue.movingSpeed.Base = this.baseModel.movingSpeed;
            this.LiveStatValue.weaponRepairPerSec.Base = Config.settings.weaponRepairPerSec;
            
            this.LiveStatValue.collisionImpulsPower.Base = this.baseModel.collisionImpulsPower;
            
            // Stats with no table source get fixed bases: no critical chance, a 2.5x critical
            // damage scale, and scales of 1.0 for SP gain, evasion duration and charge attack.
            this.LiveStatValue.criticalRate.Base = 0.0f;
            this.LiveStatValue.criticalDamageScale.Base = 2.5f;

            this.LiveStatValue.evasionDurationScale.Base = 1.0f;
            
            // Comes from the same row as aimError, chosen by the aim grade and aim level.
            this.LiveStatValue.rangeAttackPower.Base = heroLevelTable.GetData(hero.gradeAim, instanceModel.aimLevel).rangeAttack;

            this.LiveStatValue.chargeAttackScale.Base = 1.0f;

            // Runs last, so each stat setup also reloads the weapons from the instance keys.
            this.GrabEquippedWeaponLiveModels();
        }

        /// <summary>
        /// Null keys are skipped, so list positions shift: keys [A, null, B] give [A, B], and index
        /// 1 is B. If the key list itself is null, the list stays empty and currentWeaponIndex
        /// keeps its old value.
        /// </summary>
        public void GrabEquippedWeaponLiveModels(){
            this.equippedWeapons.Clear();
            if(this.instanceModel.equippedWeaponInstanceKeys != null){
                var count = this.instanceModel.equippedWeaponInstanceKeys.Count;
                for(int i = 0; i < count; ++i){
                    var key = this.instanceModel.equippedWeaponInstanceKeys[i];
                    if(key == null) {
                        continue;
                    }

                    // Every call loads a fresh WeaponLiveModel per key; the previous entries were
                    // only removed from the list.
                    var wlive = new WeaponLiveModel();
                    wlive.Load(key);
                    this.equippedWeapons.Add(wlive);
                }
                this.currentWeaponIndex = 0;
            }
        }

        /// <summary>
        /// Updates the instance record first, then rebuilds the whole list. This also resets
        /// currentWeaponIndex to 0 when the key list exists.
        /// </summary>
        public void SetEquipWeapon(int slot_index, WeaponInstanceDbModel imodel){
            this.instanceModel.SetEquipWeapon(slot_index, imodel);
            this.GrabEquippedWeaponLiveModels();
        }
    }
}
