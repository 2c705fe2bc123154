/*
 * Holds the data shapes for buffs and breakables: JSON table rows, the IBuff contract, the
 * IBuffOwner that accepts buffs and the BuffTypes catalog. A buff goes in through
 * IBuffOwner.AddBuff, which returns a BuffHandle. It then changes an ActorStatValues passed by ref
 * on activation and deactivation.
 */
using System;
using Newtonsoft.Json;

namespace Evnonex
{
	[Serializable]
	public struct BreakableTableData
	{
		[JsonProperty("key")]
		public string key;

		[JsonProperty("hp")]
		public float hp;

		[JsonProperty("hp-gen")]
		public float hpRegen;
	}

	[Serializable]
	public struct BuffTableData
	{
		/// <summary>
		/// The key column holds the BuffTypes member name itself, so each row's key must match a
		/// member name exactly.
		/// </summary>
		[JsonProperty("key")]
		public BuffTypes type;

		[JsonProperty("desc-key")]
		public LocaleStringKey descString;
	}

	/// <summary>
	/// HandleActivate and HandleDeactivate take the stats by ref, so a buff can change or replace
	/// the caller's value directly.
	/// </summary>
	public interface IBuff : IClosable
	{
		string UniqueId { get; }
		BattleActor owner { get; set; }
		float Duration { get; }
		BuffTypes Type { get; }
		float Mod { get; set; }
		bool IsInvalid { get; }
		bool IsPassive();
		void Invalidate();
		void HandleActivate(ref ActorStatValues stats);
		void HandleDeactivate(ref ActorStatValues stats);
	}

	public interface IBuffOwner
	{
		BuffHandle AddBuff(IBuff b);
	}
	
	/// <summary>
	/// 버프 타입
	/// </summary>
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum BuffTypes
	{
		/// <summary>
		/// Every member has an explicit number, so reordering keeps integer values stable. JSON
		/// still uses the names.
		/// </summary>
		NULL = 0,
		//====캐릭터 스텟==========================
		P_ST_UP1 = 1,
		P_ST_UP2 = 2,
		P_ST_UP3 = 3,
		P_ST_REGEN1 = 4,
		P_ST_REGEN2 = 5,
		P_ST_REGEN3 = 6,
		P_HPMAX_UP1 = 7,
		P_HPMAX_UP2 = 8,
		P_HPMAX_UP3 = 9,
		P_HPMAX_DOWN1 = 10,
		P_HPMAX_DOWN2 = 11,
		P_HP_REGEN1 = 12,
		P_SOULCATCH1 = 13,
		P_EVASION_TIME1 = 14,
		P_EVASION_TIME2 = 15,
		P_RANGE_ATKUP1 = 16,
		P_RANGE_ATKUP2 = 17,
		P_CR_SCALEUP1 = 18,
		P_CR_SCALEUP2 = 19,
		P_CR_RATEUP1 = 20,
		P_CR_RATEUP2 = 21,
		P_VAMP1 = 22,
		P_VAMP2 = 23,
		P_CHARGEUP1 = 24,
		P_CHARGEUP2 = 25,
		P_DMG_REFLECT1 = 26,
		P_DMG_REFLECT2 = 27,
		P_ONCR_ATK_UP1 = 28,
		P_ONCR_ATK_UP2 = 29,
		P_SPMAX_UP1 = 30,
		P_SPMAX_UP2 = 31,
		P_SPGAIN_UP1 = 32,
		P_SPGAIN_UP2 = 33,
		P_SPGAIN_UP3 = 34,
		P_ATK_UP1 = 35,
		P_GUARD_UP1 = 36,
		ATK_AMOUNT_UP = 37,
	}
}
