/*
 * Keeps one shared snapshot of the hero's battle stats. Create replaces any previous instance.
 * GrabHeroStat copies the live player hero's HP, stamina, SP, skill gauge, weapon index, potions
 * and per-weapon endurance. StatSetupRaidActiveModel fills the same fields with starting values
 * for the raid hero. Init is called from the constructor without being awaited, so IsInitialized
 * becomes true only once BattleStage reports ready.
 */
namespace Evnonex {
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using AiHero;
	using UnityAsync;

	/** 전투를 시작할 때 가지는 용사의 정보
	 *
	 * 전투 중에 시연 데이터 집계가 필요할 때 바뀐 정보를 내부적으로 반영
	 */
	public class BattleHeroContext : IClosable {
		private static BattleHeroContext shared;
		/// <summary>
		/// Keyed by each equipped weapon's database key; entries are overwritten per key but never
		/// removed.
		/// </summary>
		public readonly Dictionary<string, float> CurrentEnduranceMap = new Dictionary<string, float>( StringComparer.Ordinal );
		protected BattleHeroContext() {
			Init();
		}
		public static BattleHeroContext Shared => shared;
		public static BattleHeroContext Create() {
			Destroy();
			shared = new BattleHeroContext();
			return shared;
		}
		public static void Destroy() {
			if (shared != null) {
				shared.Close();
				shared = null;
			}
		}
		public void Close() {
			// Clears shared only while it still points at this instance, so closing an old context
			// leaves a newer one in place.
			if (ReferenceEquals(shared, this)) {
				shared = null;
			}
		}
		public bool IsInitialized { get; protected set; }
		public async void Init() {
			if ( IsInitialized ) {
				return;
			}

			if (!BattleStage.IsReady) {
				await Await.Until(() => BattleStage.IsReady);
			}

			IsInitialized = true;
		}
		public float CurrentHp { get; protected set; }
		public float CurrentStamina { get; protected set; }
		public float CurrentSp { get; protected set; }
		public float CurrentSkillGauge { get; protected set; }
		public int CurrentWeaponIndex { get; protected set; }
		public int CurrentPotionNum { get; protected set; }
		public void GrabHeroStat() {
			PlayerHeroAi heroAi = PlayerHeroAi.Shared;
			WeaponActor h = heroAi ? heroAi.WActor : null;
			// Without a player hero actor, all previous values stay unchanged.
			if ( h == null ) {
				return;
			}
			CurrentHp = h.Hp.HpCurrent;
			CurrentStamina = h.Stamina.current;
			CurrentSp = h.HeroLiveModel.SpCurrent;
			CurrentSkillGauge = h.HeroLiveModel.SkillCurrent;
			CurrentWeaponIndex = h.HeroLiveModel.currentWeaponIndex;
			CurrentPotionNum = heroAi.PotionCount;
			var equipWeapons = h.HeroLiveModel.equippedWeapons;
			foreach ( var wModel in equipWeapons ) {
				CurrentEnduranceMap[wModel.instanceModel.GetDbKey()] = wModel.CurrentEndurance;
			}
			KyExtension.DWarning($"[GRAB-STAT] hp:{CurrentHp}, sp:{CurrentSp}, weapon:{CurrentWeaponIndex}");
		}
		public void StatSetupRaidActiveModel() {
			var gameData = VKGameSystem.Shared.userData;
			var heroKey = gameData.RaidActiveHeroInstanceKey;
			var heroModel = new HeroLiveModel();
			heroModel.Load(heroKey);
			CurrentHp = heroModel.HpMax;
			// SP starts at 30 percent of max, so SpMax 200 gives 60, while HP and stamina start
			// full and the skill gauge starts empty.
			CurrentSp = heroModel.SpMax * 0.3f;
			CurrentSkillGauge = 0f;
			CurrentStamina = heroModel.StaminaMax;
			CurrentWeaponIndex = 0;
			CurrentPotionNum = gameData.potionNum;
			var equipWeapons  = heroModel.equippedWeapons;
			foreach (var wModel in equipWeapons) {
				CurrentEnduranceMap[wModel.instanceModel.GetDbKey()] = wModel.MaxEndurance;
			}
			KyExtension.DWarning($"[SETUP-STAT] hp:{CurrentHp}, sp:{CurrentSp}, weapon:{CurrentWeaponIndex}");
			heroModel.Close();
			heroModel = null;
		}
	}
}
