/*
 * A panel of battle servant slots. On Start it localizes the header, numbers each slot by its
 * array position, subscribes to slot clicks and fills the slots from user data. Clicking an
 * unlocked slot remembers its index and pushes the servant manage UI in select mode, with this
 * panel as the return listener. When that UI returns with anything but CANCEL, the chosen instance
 * is stored in the remembered slot. The slots are then redrawn and user data is saved.
 */
using UnityEngine;
using System.Linq;
using TMPro;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;

namespace Evnonex
{
	public class HomeRaidServantUI : SerializedMonoBehaviour, IUiReturnListener
	{
		public TMP_Text tHeader;

		[UnityEngine.SerializeField]
		public HomeRaidServantSlotUI[] slotUis;

		/// <summary>
		/// Stays -1 until a slot is clicked.
		/// </summary>
		int selectingSlotIndex = -1;

		void OnDestroy()
		{
			tHeader = null;
			slotUis = null;
		}

		// Use this for initialization
		void Start()
		{
			Init();
		}

		void Init()
		{
			tHeader.text = $"{"RAID.UI.SERVANT.SELECT.TITLE".ToLocalized()}";

			var count = slotUis.Length;

			for(var i = 0; i < count; i++) {
				var slot = slotUis[i];
				slot.index = i;
				slot.DidSlotClick += Handle_DidSlotClick;
			}

			UpdateServantInfo();
		}

		public void UpdateServantInfo()
		{
			var user = VKGameSystem.Shared.userData;
			var servants = user.GetInstancedServantModels();
			var enables = user.GetBattleActiveInstancedServantModels();

			// With no list, every slot keeps its current display.
			if(enables == null) {
				return;
			}

			// Only positions covered by both arrays get info or a lock. For example, 4 slots and 3
			// entries fill slots 0 to 2, and slot 3 is blanked by the second loop.
			var min_count = Mathf.Min(slotUis.Length, enables.Length);
			var i = 0;

			for(; i < min_count; i++) {
				var slot = slotUis[i];
				var info = enables[i];

				// A null entry marks a locked position.
				if(info != null) {
					var model = new ServantLiveModel();
					model.Load(info);

					slot.UpdateInfo(model);
				}
				else{
					slot.UpdateLocked();
				}
			}

			// Continues from where the first loop stopped.
			for(; i < slotUis.Length; i++) {
				var slot = slotUis[i];
				slot.UpdateBlank();
			}
		}

		void Handle_DidSlotClick(HomeRaidServantSlotUI slot)
		{
			if(slot.isLocked) {
				return;
			}
			KyExtension.DWarning($"DidClick Slot {slot.index}");

			selectingSlotIndex = slot.index;

			var ui = "home@HomeServantManageUI".ToAssetPath().NewNow<HomeServantManageUI>();
			ui.isSelectModel = true;
			HomeUI.Shared.UiManager.PushUi(ui, this);
		}

		public void OnChildUiReturn(LayeredUiManager.UiReturn r)
		{
			if(r.type == LayeredUiReturnTypes.CANCEL) {
				return;
			}

			MasterAudio.PlaySoundAndForget("Equip");

			// The "as" cast yields null if the value is not a ServantInstanceModel; that null is
			// passed on unchanged.
			var instance = r.value as ServantInstanceModel;
			var user = VKGameSystem.Shared.userData;

			// The return carries only the model, so the slot comes from the index stored at click
			// time.
			user.SetBattleActiveServant(selectingSlotIndex, instance);
			UpdateServantInfo();

			VKGameSystem.Shared.SaveUserData();
		}
	}
}
