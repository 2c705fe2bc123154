/*
 * Weapon arts table row bound by Json.NET: grades, walk, dash, boost and evasion tuning, weapon
 * offsets, and draw order of weapons and hands.
 */
using Newtonsoft.Json;

namespace Evnonex
{

[System.Serializable]
public struct WeaponArtsTableData {

	[JsonProperty("key")]
	public string key;

	/// <summary>
	/// WeaponTypes carries its own StringEnumConverter, so arts is read by name, such as SPEAR.
	/// </summary>
	[JsonProperty("arts")]
	public WeaponTypes artsType;

	/// endurance 공식에 의한 보정
	/// 공격이 막기동작에 막혔을 때 곱해주는 등급에 따른 데미지 감소 비율 보정
	[JsonProperty("tough-reduction-grade")]
	public GeneralGrades toughReductionGrade;

	/// <summary>
	/// Binds from the JSON key critical-grade, whatever the field is called.
	/// </summary>
	[JsonProperty("critical-grade")]
	public GeneralGrades ciriticalGrade;

	/// guard 공식에 의한 보정
	[JsonProperty("endurance-scale")]
	public float enduranceReduceScale;

	[JsonProperty("accel")]
	public float movingAccel;

	[JsonProperty("dash-scale")]
	public float movingDashScale;

	[JsonProperty("dash-time")]
	public float movingDashTime;

	[JsonProperty("walk-brake")]
	public float movingWalkBrake;

	[JsonProperty("walk-vel")]
	public float movingWalkVelocity;

	[JsonProperty("move-boost-time")]
	public float movingBoostTime;

	[JsonProperty("move-boost-scale")]
	public float movingBoostScale;

	/// <summary>
	/// The evasion values speed, time, cost, cooltime and error correction are each read from
	/// separate keys.
	/// </summary>
	[JsonProperty("evs-speed")]
	public float movingEvasionSpeed;

	[JsonProperty("evs-time")]
	public float movingEvasionDuration;

	[JsonProperty("evs-cost")]
	public float movingEvasionCost;

	[JsonProperty("evs-cooltime")]
	public float movingEvasionCooltime;

	[JsonProperty("evs-err-correction")]
	public float movingEvasionDirErrorCorrection;

	// wp weight & yOffset
	[JsonProperty("wp-offset")]
	public float[] artsWeaponOffset;

	/// <summary>
	/// The weapon and hand order values are plain ints, taken from the table as given.
	/// </summary>
	[JsonProperty("wp-motion-order")]
	public int artsWeapon1Order;

	[JsonProperty("wp2-motion-order")]
	public int artsWeapon2Order;

	[JsonProperty("hand-left-order")]
	public int artsHandlLeftOrder;

	[JsonProperty("hand-right-order")]
	public int artsHandRightOrder;

	/// <summary>
	/// Read as a JSON true or false value.
	/// </summary>
	[JsonProperty("show-hands")]
	public bool artsShowHands;
}

} // namespace Evnonex
