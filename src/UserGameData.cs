using System;
using System.Collections.Generic;
using System.Linq;
using Keiwando.BigInteger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnonex
{
	/// <summary>
	/// The player's own data: currencies, potions, settings, and the keys of the hero, weapon and
	/// servant instances kept in VkDB. VkDB keeps those instances in PlayerPrefs, which
	/// LocalDataLoader clears on every cold start, so Save writes them into the user data file too
	/// (through ES2, to a file) and loading puts them back into VkDB.
	/// </summary>
	public class UserGameData
	{
		public const string kSAVE_PATH = "user.data";
		const string kHERO_INSTANCES = "heroInstances";
		const string kWEAPON_INSTANCES = "weaponInstances";
		const string kSERVANT_INSTANCES = "servantInstances";

		const int kSTART_POTION_NUM = 1;
		/// <summary>
		/// A potion heals this fraction of max HP.
		/// </summary>
		const float kPOTION_POWER = 0.3f;

		static readonly ES2Settings saveSettings = new ES2Settings(ES2Settings.SaveLocation.File);

		[JsonConverter(typeof(BigIntegerConverter))]
		public BigInteger souls;
		public int cores;
		public int potionNum = kSTART_POTION_NUM;
		public float potionPower = kPOTION_POWER;
		public int battleRunCount;

		public List<string> heroInstanceKeys = new List<string>();
		public List<string> weaponInstanceKeys = new List<string>();
		public List<string> servantInstanceKeys = new List<string>();
		/// <summary>
		/// The servants taken into battle, in slot order.
		/// </summary>
		public List<string> battleActiveServantKeys = new List<string>();

		[JsonProperty("raidActiveHeroInstanceKey")]
		string raidActiveHeroInstanceKey;

		public bool isOffVibration;
		public bool useBgm = true;
		public bool useSfx = true;
		public LocaleTextManager.LocaleTypes localeType;
		public bool isOwnStarterPack;

		public event Action<UserGameData, string, string> DidRaidActiveHeroInstanceKeyChanged;

		/// <summary>
		/// The hero taken into raids; setting another key raises DidRaidActiveHeroInstanceKeyChanged.
		/// </summary>
		[JsonIgnore]
		public string RaidActiveHeroInstanceKey {
			get { return raidActiveHeroInstanceKey; }
			set {
				var oldvalue = raidActiveHeroInstanceKey;
				if (oldvalue == value) { return; }
				raidActiveHeroInstanceKey = value;
				DidRaidActiveHeroInstanceKeyChanged?.Invoke(this, oldvalue, value);
			}
		}

		#region save & load

		/// <summary>
		/// Loads the saved user data, or starts new data on the first start. Every hero of the hero
		/// table gets its instance: a hero free to summon is owned from the start with its initial
		/// weapons, the others stay locked until bought with souls.
		/// </summary>
		public static UserGameData LoadOrCreate()
		{
			UserGameData data;
			if (ES2.Exists(kSAVE_PATH, saveSettings)) {
				data = FromSaveJson(JObject.Parse(ES2.Load<string>(kSAVE_PATH, saveSettings)));
			}
			else {
				data = new UserGameData();
			}

			if (data.AddMissingHeroInstances()) {
				data.Save();
			}
			return data;
		}

		/// <summary>
		/// Writes the saved instance models back into VkDB, then reads the user data.
		/// </summary>
		public static UserGameData FromSaveJson(JObject jo)
		{
			RestoreInstances(jo[kHERO_INSTANCES].ToObject<HeroInstanceDbModel[]>());
			RestoreInstances(jo[kWEAPON_INSTANCES].ToObject<WeaponInstanceDbModel[]>());
			RestoreInstances(jo[kSERVANT_INSTANCES].ToObject<ServantInstanceModel[]>());
			return jo.ToObject<UserGameData>();
		}

		static void RestoreInstances<T>(T[] models) where T : InstanceDbModel
		{
			foreach (var model in models) {
				model.SaveInstanceDB();
			}
		}

		public JObject ToSaveJson()
		{
			var jo = JObject.FromObject(this);
			jo[kHERO_INSTANCES] = JArray.FromObject(GetInstancedHeroModels());
			jo[kWEAPON_INSTANCES] = JArray.FromObject(GetInstancedWeaponModels());
			jo[kSERVANT_INSTANCES] = JArray.FromObject(GetInstancedServantModels());
			return jo;
		}

		public void Save()
		{
			ES2.Save(ToSaveJson().ToString(), kSAVE_PATH, saveSettings);
		}

		bool AddMissingHeroInstances()
		{
			var held = new HashSet<string>(GetInstancedHeroModels().Select(m => m.BaseModelKey));
			bool added = false;
			foreach (var pair in VkDB.heroTable.defineMap) {
				if (held.Contains(pair.Key)) { continue; }

				var table = pair.Value;
				var hero = InstanceDbModel.CreateNew<HeroInstanceDbModel>(pair.Key.GetKeyedModel<HeroBaseModel>());
				hero.isLocked = table.summonCost > 0;
				hero.isHidden = table.hidden;
				hero.equippedWeaponInstanceKeys = new List<string>();
				// A locked hero gets its weapons too, so it can fight once it is unlocked.
				if (table.initialWeaponKeys != null) {
					foreach (var weapon_key in table.initialWeaponKeys) {
						var weapon = InstanceDbModel.CreateNew<WeaponInstanceDbModel>(weapon_key.GetKeyedModel<WeaponModel>());
						weapon.isLocked = false;
						weapon.SaveInstanceDB();
						weaponInstanceKeys.Add(weapon.GetDbKey());
						hero.equippedWeaponInstanceKeys.Add(weapon.GetDbKey());
					}
				}
				// Sets the slot count for level 1 and pads the slots.
				hero.DoAfterLevelUp();
				hero.SaveInstanceDB();
				heroInstanceKeys.Add(hero.GetDbKey());

				if (raidActiveHeroInstanceKey == null && !hero.isLocked) {
					raidActiveHeroInstanceKey = hero.GetDbKey();
				}
				added = true;
			}
			return added;
		}

		#endregion

		#region payment

		public bool TestPayableSouls(BigInteger cost)
		{
			return souls >= cost;
		}

		public bool TestPayableSouls(long cost)
		{
			return TestPayableSouls((BigInteger)cost);
		}

		/// <summary>
		/// Takes the souls and saves, or returns false and leaves the balance as it was.
		/// </summary>
		public bool TryPaySouls(BigInteger cost)
		{
			if (!TestPayableSouls(cost)) { return false; }
			souls -= cost;
			Save();
			return true;
		}

		public bool TryPaySouls(long cost)
		{
			return TryPaySouls((BigInteger)cost);
		}

		public bool TryPayCores(int cost)
		{
			if (cores < cost) { return false; }
			cores -= cost;
			Save();
			return true;
		}

		/// <summary>
		/// Both are paid or neither: a shortage of either leaves both balances as they were.
		/// </summary>
		public bool TryPaySoulAndCores(int core_cost, long soul_cost)
		{
			if (cores < core_cost || !TestPayableSouls(soul_cost)) { return false; }
			cores -= core_cost;
			souls -= (BigInteger)soul_cost;
			Save();
			return true;
		}

		/// <summary>
		/// Boot and the store UI both handle the same purchase, so only the first call counts.
		/// </summary>
		public bool TryHandlePurchaseStarterPack()
		{
			if (isOwnStarterPack) { return false; }
			isOwnStarterPack = true;
			Save();
			return true;
		}

		#endregion

		#region instances

		public HeroInstanceDbModel[] GetInstancedHeroModels()
		{
			return heroInstanceKeys.Select(k => k.LoadInstanceDB<HeroInstanceDbModel>()).ToArray();
		}

		/// <summary>
		/// The instance of a hero of the hero table, found by the hero's base key.
		/// </summary>
		public HeroInstanceDbModel GetHeroInstance(string base_key)
		{
			return Array.Find(GetInstancedHeroModels(), m => m.BaseModelKey == base_key);
		}

		public WeaponInstanceDbModel[] GetInstancedWeaponModels()
		{
			return weaponInstanceKeys.Select(k => k.LoadInstanceDB<WeaponInstanceDbModel>()).ToArray();
		}

		public ServantInstanceModel[] GetInstancedServantModels()
		{
			return servantInstanceKeys.Select(k => k.LoadInstanceDB<ServantInstanceModel>()).ToArray();
		}

		public ServantInstanceModel[] GetBattleActiveInstancedServantModels()
		{
			return battleActiveServantKeys.Select(k => k.LoadInstanceDB<ServantInstanceModel>()).ToArray();
		}

		/// <summary>
		/// A slot past the last one filled takes the next slot. A servant stands in one slot at
		/// most, as a weapon does in HeroInstanceDbModel.SetEquipWeapon.
		/// </summary>
		public void SetBattleActiveServant(int slot_index, ServantInstanceModel imodel)
		{
			var key = imodel.GetDbKey();
			if (slot_index < battleActiveServantKeys.Count) {
				battleActiveServantKeys[slot_index] = key;
			}
			else {
				battleActiveServantKeys.Add(key);
			}
			battleActiveServantKeys = battleActiveServantKeys.Distinct().ToList();
		}

		/// <summary>
		/// With add_to_user the new instance is saved and the user holds it; without, it is only
		/// made.
		/// </summary>
		public static ServantInstanceModel CreateServantInstance(string base_key, bool add_to_user)
		{
			var imodel = InstanceDbModel.CreateNew<ServantInstanceModel>(base_key.GetKeyedModel<ServantBaseModel>());
			if (add_to_user) {
				imodel.SaveInstanceDB();
				var user = VKGameSystem.Shared.userData;
				user.servantInstanceKeys.Add(imodel.GetDbKey());
				user.Save();
			}
			return imodel;
		}

		public static void DeleteServantInstance(ServantInstanceModel imodel)
		{
			var user = VKGameSystem.Shared.userData;
			var key = imodel.GetDbKey();
			user.servantInstanceKeys.Remove(key);
			user.battleActiveServantKeys.Remove(key);
			imodel.DeleteInstanceDB();
			user.Save();
		}

		#endregion

		/// <summary>
		/// Souls are written as a decimal string, since they can outgrow a long.
		/// </summary>
		public class BigIntegerConverter : JsonConverter
		{
			public override bool CanConvert(Type object_type)
			{
				return object_type == typeof(BigInteger);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue(value.ToString());
			}

			public override object ReadJson(JsonReader reader, Type object_type, object existing_value, JsonSerializer serializer)
			{
				return BigInteger.Parse(Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture));
			}
		}
	}
}
