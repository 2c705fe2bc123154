/*
 * Monster table row bound by Json.NET: each field reads the hyphenated JSON key named in its
 * JsonProperty, so renaming a field leaves the binding intact, while renaming a key breaks it.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex
{

[Serializable]
public struct MonsterTableData {

	[JsonProperty("key")]
	public string key;

	[JsonProperty("type")]
	public MonsterTypes type;

	[JsonProperty("hp")]
	public float hp;

	/// <summary>
	/// Reads the JSON key hp-gen; stamina-gen follows the same pattern below.
	/// </summary>
	[JsonProperty("hp-gen")]
	public float hpRegen;
	
	[JsonProperty("stamina")]
	public float stamina;

	[JsonProperty("stamina-gen")]
	public float staminaRegen;

	[JsonProperty("attack")]
	public float attackPower;

	[JsonProperty("speed")]
	public float movingSpeed;

	[JsonProperty("rotate")]
	public float rotateSpeed;

	/// <summary>
	/// Brake comes in as a GeneralGrades grade rather than as a raw number.
	/// </summary>
	[JsonProperty("brake")]
	public GeneralGrades brakeGrade;

	[JsonProperty("hate-init")]
	public float hateInit;

	[JsonProperty("survival-init")]
	public float survivalInit;

	[JsonProperty("hate-scale")]
	public float hateScale;

	[JsonProperty("survival-scale")]
	public float survivalScale;

	[JsonProperty("sight")]
	public float sight;

	/// <summary>
	/// Gold is a float scale while souls below are an int count, so a fractional soul value in JSON
	/// would not fit this field.
	/// </summary>
	[JsonProperty("drop-gold")]
	public float dropGoldScale;

	[JsonProperty("drop-soul")]
	public int dropSoul;

	[JsonProperty("spawn-fx")]
	public SpawnFxSizes spawnFxSize;
}

/// <summary>
/// StringEnumConverter makes Json.NET read and write these as NORMAL, SPECIAL or BOSS.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum MonsterTypes {
	NORMAL,
	SPECIAL,
	BOSS
}

} // namespace Evnonex
