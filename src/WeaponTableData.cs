/*
 * Weapon table row bound by Json.NET, followed by the WeaponTargetDistances bands: attack values,
 * grades, build costs, asset names, condition damage and buff lists.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex
{

[Serializable]
public struct WeaponTableData
{
	[JsonProperty("key")]
	public string key;

	[JsonProperty("arts")]
	public WeaponTypes artsType;

	[JsonProperty("grade")]
	public int grade;

	/// <summary>
	/// Attack is given as two end values, with growth stored separately in levelupGrowth.
	/// </summary>
	[JsonProperty("attack-init")]
	public float attackInit;

	[JsonProperty("attack-final")]
	public float attackFinal;

	[JsonProperty("growth")]
	public float levelupGrowth;

	[JsonProperty("endurance")]
	public GeneralGrades enduranceGrade;

	[JsonProperty("guard-grade")]
	public GeneralGrades guardGrade;

	/// <summary> guard success </summary>
	[JsonProperty("damage-cut")]
	public float damageCut;

	[JsonProperty("push")]
	public GeneralGrades pushGrade;

	/// <summary> lt 값으로 등급을 산정함. lt가 작을 수록 1등급. ok </summary>
	[JsonProperty("build-cost")]
	public long buildCost;

	/// <summary>
	/// Build cost is a long, so it can exceed the int limit of 2,147,483,647.
	/// </summary>
	[JsonProperty("build-cost-core")]
	public int buildCoreCost;

	[JsonProperty("reveal-runcount")]
	public int revealRequireRuncount;

	[JsonProperty("asset-bundle")]
	public string bundleName;

	[JsonProperty("view1")]
	public string view1AssetName;

	[JsonProperty("view2")]
	public string view2AssetName;

	[JsonProperty("slot-view")]
	public string viewSlot;

	[JsonProperty("runner-use")]
	public bool useRunner;

	/// <summary>
	/// This array is kept apart from cdamageAmounts, and this struct does not check that their
	/// lengths match.
	/// </summary>
	[JsonProperty("cdamage")]
	public ConditionTypes[] cdamageTypes;

	[JsonProperty("cdamage-amount")]
	public float[] cdamageAmounts;

	/// <summary>
	/// If buff is missing from the JSON, Json.NET leaves this array null.
	/// </summary>
	[JsonProperty("buff")]
	public BuffTypes[] buffTypes;

	[JsonProperty("charge")]
	public string chargeKey;
}

/// <summary>
/// Distance bands returned by ITargetingController.GetTargetDistance; NONE is the default zero
/// value.
/// </summary>
public enum WeaponTargetDistances
{
	NONE,
	NEAR,
	NORMAL,
	FAR
}

} // namespace Evnonex
