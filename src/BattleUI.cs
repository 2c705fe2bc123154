/*
 * Battle HUD singleton that refreshes the score and stage text every frame and toggles the
 * settings menu on Escape or the settings button.
 */
namespace Evnonex {
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class BattleUI : MonoBehaviourSingleton<BattleUI> {
		public TMP_Text tRoom;
		public TMP_Text tScore;
		public Button btnSetting;
		public static BattleUI Create() {
			Destroy();
			var ui = "UI/Battle/BattleUI".NewResourceGameObjectAsset<BattleUI>();
			return ui;
		}
		private void Start() {
			btnSetting.onClick.AddListener(Handle_Setting);
		}
		private void Update() {
			if (Input.GetKeyUp(KeyCode.Escape)) {
				Handle_Setting();
			}
			UpdateScore();
			UpdateRoomInfo();
		}
		private void UpdateScore() {
			if (RaidRunContext.Shared != null) {
				tScore.text = $"{RaidRunContext.Shared.Score}";
			}
		}
		private void UpdateRoomInfo() {
			var brc = BattleRunComposer.Shared;
			if (brc != null) {
				// The room index is zero-based, so index 0 of 5 rooms shows Stage 1/5.
				tRoom.text = $"Stage {brc.CurrentStageRoomIndex + 1}/{brc.StageRoomCount}";
			}
		}
		private void Handle_Setting() {
			// Opens the menu when none exists and closes it otherwise, so a second Escape also
			// restores time scale 1.
			if (BattleSettingUI.Shared == null) {
				BattleSettingUI.Create();
			} else {
				BattleSettingUI.Destroy();
			}
		}
	}
}
