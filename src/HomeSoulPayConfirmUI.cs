/*
 * Shows a confirm dialog for spending souls. Create instantiates the prefab, and the caller fills
 * it through SetInfo and listens to RequestUiClose. On confirm, the cost is tested against the
 * user's souls: an affordable cost closes the dialog with CONFIRM and the caller's userData, while
 * an unaffordable one opens the purchase prompt instead.
 */
using System;
using Keiwando.BigInteger;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
	public class HomeSoulPayConfirmUI : MonoBehaviour, ILayerableUi
	{
		private const string kPATH = "home@HomeSoulPayConfirmUI";

		public static HomeSoulPayConfirmUI Create()
		{
			var ui = kPATH.ToAssetPath().NewNow<HomeSoulPayConfirmUI>();
			return ui;
		}

		public TMP_Text tSubject;
		public TMP_Text tMessage;

		public Button btnConfirm;

		public TMP_Text tCost;

		/// <summary>
		/// Caller-supplied value handed back unchanged with the CONFIRM close event.
		/// </summary>
		[HideInInspector]
		public object userData;

		public Canvas canvas
		{
			get { return GetComponent<Canvas>(); }
		}

		public CanvasGroup canvasGroup
		{
			get { return GetComponent<CanvasGroup>(); }
		}

		public event Action<LayeredUiReturnTypes, System.Object> RequestUiClose;

		public bool IsBlocked { get; set; }

		GameObject ILayerableUi.gameObject
		{
			get { return gameObject; }
		}

		private long soulCost;

		private void OnDestroy()
		{
			tSubject = null;
			tMessage = null;
			tCost = null;

			btnConfirm = null;
			RequestUiClose = null;

			userData = null;
		}

		private void Start()
		{
			btnConfirm.onClick.AddListener(Handle_ConfirmClicked);
		}

		public void SetInfo(string subject, string msg, long cost)
		{
			tSubject.text = subject;
			tMessage.text = msg;
			// "#,##0" groups digits and always keeps one: 1234567 shows as 1,234,567 and 0 as 0,
			// with the separator taken from the current culture.
			tCost.text = $"{cost:#,##0}";
			btnConfirm.interactable = true;
			soulCost = cost;
		}

		private void Handle_ConfirmClicked()
		{
			// With a zero or negative cost the click does nothing and the dialog stays open.
			if (soulCost <= 0)
				return;

			var user = VKGameSystem.Shared.userData;

			//	비용만큼 지불 할 수 있는지 검사
			if (user.TestPayableSouls((BigInteger)soulCost) == true)
			{
				RequestUiClose?.Invoke(LayeredUiReturnTypes.CONFIRM, userData);
			}
			else
			{
				HomePurchaseAskDelegater.ShowAsk();
			}
		}
	} /* HomeSoulPayConfirmUI */
} /* namespace Evnonex */
