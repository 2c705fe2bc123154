/*
 * Pause menu singleton: Start freezes time through BattleStage and wires the buttons, Continue
 * closes the menu, and Destroy restores time scale 1 even when no menu is open.
 */
namespace Evnonex {
	using UnityEngine;
	using UnityEngine.UI;
	using Sirenix.OdinInspector;

	public class BattleSettingUI : SerializedMonoBehaviour {
		private static BattleSettingUI shared;

		public Button btnContinue;
		public Button btnHome;

		public static BattleSettingUI Shared => shared;
		public static BattleSettingUI Create() {
			Destroy();
			var ui = "UI/Battle/BattleSettingUI".NewResourceGameObjectAsset<BattleSettingUI>();
			shared = ui;
			return ui;
		}
		public static void Destroy() {
			BattleStage.Shared.UnityTimeScale = 1f;
			if ( shared != null ) {
				Destroy(shared.gameObject);
			}
			shared = null;
		}
		private void Start() {
			BattleStage.Shared.UnityTimeScale = 0f;
			btnContinue.onClick.AddListener(Handle_Continue);
			btnHome.onClick.AddListener(Handle_Home);
		}
		private void Handle_Home() {
			var heroAi = AiHero.PlayerHeroAi.Shared;
			if (heroAi != null) {
				// Deals damage equal to HpMax, which is enough to bring a hero at full health to
				// zero.
				heroAi.WActor.Hp.Damage(heroAi.WActor.Hp.HpMax, true);
			}
		}
		private void Handle_Continue() {
			Destroy();
		}
		private void OnDestroy() {}
	}
}
