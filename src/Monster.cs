/*
 * Holds monster data at two levels. AiActorBaseModel is per-type data read from JSON.
 * AiActorLiveModel is built for each actor by CreateMonster, which combines a row of the monster
 * table with the base model, loading the base model by key when none is passed. HP and attack are
 * scaled by the stage-wide multipliers when the live model is built. Speed, defense, AI map,
 * pattern and scales are read through to the base model on each access.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Evnonex
{
	public class AiActorBaseModel : ActorBaseModel
	{
		/// <summary>
		/// The action list and the pattern are held as DataProxy values. The live model reaches
		/// them through Value when they are read.
		/// </summary>
		[JsonProperty("actions")] [JsonConverter(typeof(DataProxy<BattleActorActionListModel>.Converter))]
		public DataProxy<BattleActorActionListModel> actionsProxy;

		[JsonProperty("pattern")] [JsonConverter(typeof(DataProxy<AiPatternModel>.Converter))]
		public DataProxy<AiPatternModel> patternProxy;

		[JsonProperty("exModel")] public ModelValue exModel;
		// Weapon Art Runtime FSM
		[JsonProperty("wartsFsm")] public AssetPath pathWartsFsm;
		[JsonProperty("wartsWeapon")] public string weaponKey;

		[JsonProperty("wartsHand")] public AssetPath pathWartsHand;

		///// <summary>
		///// The amount of `Hate` per second(bonus)
		///// </summary>
		[JsonProperty("hateScale")] public float hateScale = 1;

		///// <summary>
		///// the amount of `Survival` per second(bonus)
		///// </summary>
		[JsonProperty("survivalScale")] public float survivalScale = 1;

		/// <summary>
		/// Defaults to 50 degrees when the JSON omits it.
		/// </summary>
		[JsonProperty("sight")] public Degree sight = (Degree)50f;

		[JsonProperty("spawnFxSize")] public SpawnFxSizes spawnFxSize = SpawnFxSizes.MEDIUM;

		/// <summary>
		/// Closes the extra model, the action and pattern proxies and the FSM path, nulling each so
		/// that a second close skips them.
		/// </summary>
		protected override void DoClose()
		{
			exModel?.Close();
			exModel = null;
			actionsProxy?.Close();
			actionsProxy = null;
			patternProxy?.Close();
			patternProxy = null;
			pathWartsFsm?.Close();
			pathWartsFsm = null;
			weaponKey = null;
			base.DoClose();
		}
    }


	/// <summary>
	/// Is generated from AiActorBaseModel,    
	/// and Always allocated for every actor with unique data that is modified according to the game's progress status
	/// </summary>
	public class AiActorLiveModel : IClosable, IActorLiveModel, IWeaponFsmOverrider
	{
        public AiActorBaseModel baseModel;

		public int level;
		/// <summary>
		/// The default is replaced by CreateMonster with the value mapped from the base model's
		/// brake grade.
		/// </summary>
		public float BrakeScale { get; set; } = 0.2f;
		public float HateInit { get; set; } = 0.5f;

        // Base Monster Data
        public MonsterTypes Type { get; set; }
        public float HpMax { get; set; }
		public float HpRegen { get; set; }			// 'Recovery Amount' per turn
		public float StaminaMax { get; set; }
		public float StaminaRegen { get; set; }
		public float AttackPower { get; set; }
		/// <summary>
		/// Read-through properties reflect the base model at the moment of access and throw once
		/// Close has nulled baseModel.
		/// </summary>
		public float RotateSpeed => baseModel.rotateSpeed;
		public float MovingSpeed => baseModel.movingSpeed;
		public int DropSouls => baseModel.soulDrop;
		public DefenseModel Defense => baseModel.defense;

		public float SurvivalInit { get; set; }

		/// <summary>
		/// Only the reference to the shared base model is dropped; the base model itself is not
		/// closed here.
		/// </summary>
		public virtual void Close()
		{
			baseModel = null;
		}

		public Dictionary<BattleActor.AiStates, TypeString> AiMap => baseModel.aiRunners;

		// Main actions of the monster
		public BattleActorActionListModel Actions => baseModel.actionsProxy?.Value;

		public DbModel BaseDbModel => baseModel;

		/// <summary>
		/// Unlike Actions, this has no null check, so a base model without a pattern proxy throws
		/// here.
		/// </summary>
		public AiPatternModel Pattern => baseModel.patternProxy.Value;

		public ToughnessModel Toughness => baseModel.toughness;
		public float HateScale => baseModel.hateScale;
		public float SurvivalScale => baseModel.survivalScale;

		/// <summary>
		/// Example: grade B gives 0.8; a grade outside S to D gives 0.
		/// </summary>
		public static float GetBrakeScale(GeneralGrades g)
		{
			switch (g)
			{
				case GeneralGrades.S: return 2.5f;
				case GeneralGrades.A: return 1.5f;
				case GeneralGrades.B: return 0.8f;
				case GeneralGrades.C: return 0.4f;
				case GeneralGrades.D: return 0.1f;
				default: return 0;
			}
		}

		// Data table for "Monsters" in the game..
		public static AiActorLiveModel CreateMonster(string key, AiActorBaseModel base_model)
		{
			// The key selects the table row and is also used to load the base model when the
			// caller passes none.
			var tbl = VkDB.monsterTable[key];
			if (base_model == null)
				base_model = LocalDBExtension.GetKeyedModel<AiActorBaseModel>(key);
			// Example: a table hp of 100 with a stage HpScale of 1.5 gives HpMax 150. Regen,
			// stamina and the initial hate and survival values are copied unscaled.
			AiActorLiveModel model = new AiActorLiveModel()
			{
                baseModel = base_model,
				Type = tbl.type,
				HpMax = tbl.hp * BattleStage.Shared.HpScale,
				HpRegen = tbl.hpRegen,
				StaminaMax = tbl.stamina,
				StaminaRegen = tbl.staminaRegen,
				AttackPower = tbl.attackPower * BattleStage.Shared.AttackScale,
				HateInit = tbl.hateInit,
	            SurvivalInit = tbl.survivalInit,
				BrakeScale = GetBrakeScale(base_model.brakeGrade)
			};
			return model;
		}
		public AssetPath GetWeaponFsmOveridePath()
		{
			// Supplies the base model's weapon-art FSM path to the IWeaponFsmOverrider consumer.
			return baseModel.pathWartsFsm;
		}
	}
}
