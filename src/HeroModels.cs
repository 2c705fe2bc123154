/*
 * Data models for heroes. HeroBaseModel holds the static definition built from a hero table row,
 * and HeroInstanceDbModel holds one owned hero's saved upgrade levels and equipped weapon keys.
 * SetupWithHeroTable fills the base model's asset paths, stats and skill proxy. DoAfterLevelUp
 * reads the base model's slot unlock levels to size the instance's equip slot list. Both classes
 * release their references in DoClose before calling the base close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine; // Specific Implementations of Hero

namespace Evnonex
{
	#region BaseModel

	public class HeroBaseModel : ActorBaseModel
	{
		[JsonProperty ("body")]
		public AssetPath pathBody;

		[JsonProperty ("handLeft")]
		public AssetPath pathHandLeft;

		[JsonProperty ("handRight")]
		public AssetPath pathHandRight;

        public WeaponTypes weaponMastery1;
		public WeaponTypes weaponMastery2;

		[JsonProperty ("spSkill")]
		[JsonConverter (typeof(DataProxy<HeroSpSkillModel>.Converter))]
		public DataProxy<HeroSpSkillModel> spSkillModelProxy;

		public LocaleStringKey nameKey;

		public string heroClassName;

		public float collisionImpulsPower;
		
		public int[] equipSlotUnlockLevels;

        public long summonCost;

        protected override void DoClose ()
		{
			if (spSkillModelProxy != null) {
				spSkillModelProxy.Close ();
			}
			spSkillModelProxy = null;

			if (pathBody != null) {
				pathBody.Close ();
			}
			pathBody = null;

			if (pathHandLeft != null) {
				pathHandLeft.Close ();
			}
			pathHandLeft = null;

			if (pathHandRight != null) {
				pathHandRight.Close ();
			}
			pathHandRight = null;

			heroClassName = null;

			equipSlotUnlockLevels = null;

            base.DoClose ();
		}

		/// <summary>
		/// Only the key is set; the other fields stay default until SetupWithHeroTable runs.
		/// </summary>
		public static HeroBaseModel Create (string key)
		{
			HeroBaseModel m = new HeroBaseModel ();
			m.dbKey = key;
			return m;
		}


		public void SetupWithHeroTable (ref HeroTableData db)
		{
			// The name key appends .NAME to the table key, e.g. key H01 gives H01.NAME.
			nameKey = new LocaleStringKey ($"{db.key}.NAME");

			// Asset paths are bundle@asset strings and are set only when the row has a bundle
			// name; otherwise they keep their earlier values.
			if (!db.bundleName.IsNullOrEmpty ()) {
				pathBody = (AssetPath)($"{db.bundleName}@{db.assetBodyName}");
				pathHandRight = (AssetPath)($"{db.bundleName}@{db.assetHandRightName}");
				pathHandLeft = (AssetPath)($"{db.bundleName}@{db.assetHandLeftName}");
			}

			rotateSpeed = db.rotateSpeed;

			collisionImpulsPower = db.chargePower;
			weaponMastery1 = db.weapon1;
			weaponMastery2 = db.weapon2;
			equipSlotUnlockLevels = CommonExtension.Clone<int[]> (db.equipSlotUnlockLevels);

			spSkillModelProxy = new DataProxy<HeroSpSkillModel> (db.specialSkillKey);

            summonCost = db.summonCost;
			heroClassName = db.className;
        }
	}

	#endregion

	#region DbModel

	public class HeroInstanceDbModel : InstanceDbModel
	{
		/// <summary>
		/// 변경이 있을 때마다 1씩 늘린다.
		/// 0 has no meaning
		/// </summary>
		public const int kVERSION = 0;

		/// <summary>
		/// Per-stat upgrade levels, summed by TotalLevel.
		/// </summary>
		public int hpLevel;
		public int staminaLevel;
		public int attackLevel;
		public int aimLevel;
		public int spLevel;

		public int weaponEquipSlotNum;

		public List<string> equippedWeaponInstanceKeys;

		/// <summary>
		/// Counts filled slots, with null entries treated as empty, e.g. [a, null, b, null] gives
		/// 2.
		/// </summary>
		[JsonIgnore]
		public int EquippedWeaponCount {
			get {
				int count = 0;
				for (int i = 0, iEnd = equippedWeaponInstanceKeys.Count; i < iEnd; i++) {
					var wpkey = equippedWeaponInstanceKeys [i];
					if (wpkey == null)
						continue;
					count++;
				}
				return count;
			}
		}

		/// <summary>
		/// Writes the key into the slot, drops duplicates and refills to weaponEquipSlotNum.
		/// Distinct also merges null entries and shifts later keys down, e.g. [a, b, null] with a
		/// placed in slot 1 becomes [a, null] before the fill.
		/// </summary>
		public void SetEquipWeapon(int slot_index, WeaponInstanceDbModel imodel)
		{
			equippedWeaponInstanceKeys[slot_index] = imodel.GetDbKey ();
			equippedWeaponInstanceKeys = equippedWeaponInstanceKeys.Distinct ().ToList ();

			equippedWeaponInstanceKeys.Fill (weaponEquipSlotNum);
		}


		public bool isLocked = false;
		public bool isHidden = false;

		#region override

		protected override void DoClose ()
		{
			equippedWeaponInstanceKeys = null;
			base.DoClose ();
		}

        #endregion

        #region calculated properties

        [JsonIgnore]
		public int TotalLevel {
			get {
				// Every upgrade level adds one to a starting level of 1, so all zeros give 1.
				return 1 + hpLevel + staminaLevel + attackLevel +  spLevel + aimLevel;
			}
		}

		/// <summary>
		/// 현재 TotalLevel에 따라 EquippedWeaponCount를 미리 체크한다.
		/// Hero의 Table데이터로부터 체크하므로, 테이블 변경에 따라 결과가 다르다. 
		/// </summary>
		public void DoAfterLevelUp ()
		{
			// Slot count steps with total level: 2 slots below the first unlock level, 3 from it
			// and 4 from the second, e.g. unlock levels [10, 20] with a total of 15 give 3.
			var lv = TotalLevel;
			var bmodel = BaseModelKey.GetKeyedModel<HeroBaseModel> ();
			// Needs at least two unlock levels in the base model.
			var lvslot2nd = bmodel.equipSlotUnlockLevels [0];
			var lvslot3rd = bmodel.equipSlotUnlockLevels [1];
			if (lv >= lvslot3rd) {
				weaponEquipSlotNum = 4;
			}
			else if (lv >= lvslot2nd) {
				weaponEquipSlotNum = 3;
			}
			else {
				weaponEquipSlotNum = 2;
			}
			// 미리 Fill을 해두어서 어차피 UI가 그려질 때 갯수만큼 그려줄 수 있어서 실제 삽입은 WeaponInstanceDbModel로 넘어간다.
			if (equippedWeaponInstanceKeys == null)
				return;
			// The fill runs only when a key list exists; the slot count set above is kept either
			// way.
			equippedWeaponInstanceKeys.Fill (weaponEquipSlotNum);
		}
		#endregion
	}

	#endregion
}
