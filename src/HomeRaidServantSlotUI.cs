/*
 * One servant slot that shows a name and level and raises DidSlotClick with itself when its button
 * is pressed. It has three display states. UpdateInfo enables the button and spawns a servant unit
 * under nodeAttach. UpdateLocked disables the button and sets isLocked. UpdateBlank only resets
 * the text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Sirenix.OdinInspector;

namespace Evnonex
{
	public class HomeRaidServantSlotUI : SerializedMonoBehaviour
	{
		public TMP_Text tName;
		public TMP_Text tLevel;

		public RectTransform	nodeAttach;
		public Button			btnSlot;

		public int index;

		public event Action<HomeRaidServantSlotUI> DidSlotClick;

		public bool isLocked { get; protected set; }

		ServantUnit	servant;

		void OnDestroy()
		{
			tName = null;
			tLevel = null;

			nodeAttach = null;
			btnSlot = null;

			servant = null;
		}

		// Use this for initialization
		void Start()
		{
			Init();
		}

		void Init()
		{
			btnSlot.onClick.AddListener(Handle_SlotClicked);
		}

		/// <summary>
		/// Leaves isLocked, the button state and any spawned unit as they were.
		/// </summary>
		public void UpdateBlank()
		{
			tName.text = "NONE";
			tLevel.text = "00";
		}

		public void UpdateInfo(ServantLiveModel model)
		{
			isLocked = false;
			btnSlot.interactable = true;

			// The name key is shown as is, not localized.
			tName.text = $"{model.baseModel.nameKey}";
			// The 00 format pads to two digits, e.g. level 7 shows "07".
			tLevel.text = $"{model.instanceModel.level:00}";

			// Destroying the previous unit keeps at most one servant under nodeAttach per slot.
			if(servant != null) {
				GameObject.Destroy(servant.gameObject);
				servant = null;
			}

			var new_servant = ServantUnit.CreateWithSelectAi(model);
			new_servant.transform.parent = nodeAttach;
			new_servant.transform.Reset();

			var ai_runner = new_servant.Actor.AiRunner as ServantSelectAI;
			ai_runner.flyingMove = false;

			// An existing SortingGroup in the unit is reused; otherwise one is added to its root.
			// The unit then sorts one above the parent canvas, e.g. canvas order 5 gives 6.
			var sg = new_servant.gameObject.GetComponentInChildren<SortingGroup>();
			if(sg == null) {
				sg = new_servant.gameObject.AddComponent<SortingGroup>();
			}
			sg.sortingLayerID = CommonConsts.kSORTING_LAYER_ID_UI;
			sg.sortingOrder = GetComponentInParent<ILayerableUi>().canvas.sortingOrder + 1;
			// Puts every object under nodeAttach, including the new unit, on the UI layer.
			nodeAttach.SetLayerAllChildren(CommonConsts.kLAYER_UI);

			servant = new_servant;
		}

		/// <summary>
		/// Any unit spawned by an earlier UpdateInfo stays in place.
		/// </summary>
		public void UpdateLocked()
		{
			isLocked = true;
			btnSlot.interactable = false;

			tName.text = "NONE";
			tLevel.text = "00";
		}

		void Handle_SlotClicked()
		{
			this.DidSlotClick?.Invoke(this);
		}
	}
}
