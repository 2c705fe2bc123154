/*
 * A layered screen that, on Start, loads a separate overlay holding the Next and Prev buttons and
 * turns their clicks into RequestUiClose events: Next closes with CONFIRM and no value, Prev with
 * CANCEL and kPREV. It listens to the UI manager's stack changes so the overlay is shown only
 * while this screen is the top UI. On destroy it also destroys the overlay object.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using Evnonex.AiHero;

namespace Evnonex
{
	public class HomeRaidReadyUI : SerializedMonoBehaviour, ILayerableUi
	{
		public Canvas canvas {
			get {
				return GetComponent<Canvas>();
			}
		}

		public CanvasGroup canvasGroup {
			get {
				return GetComponent<CanvasGroup>();
			}
		}

		HomeRaidReadyOverUI	overUi;

		public HomeRaidServantUI servantUi;

		private bool isInitialized;
		public event Action<LayeredUiReturnTypes, System.Object> RequestUiClose;

		/// <summary>
		/// Sent as the value of the CANCEL close raised by the Prev button.
		/// </summary>
		public const string kPREV = "prev";

		public bool IsBlocked { get; set; }

		GameObject ILayerableUi.gameObject
		{
			get {
				return gameObject;
			}
		}

		void OnDestroy()
		{
			servantUi = null;

			// Errors are swallowed here, for example when Init never ran and overUi is still null.
			try {
				overUi.gameObject.SafeDestroy();
			}
			catch(Exception) {}

			overUi = null;
		}

		// Use this for initialization
		void Start()
		{
			Init();
		}

		async void Init()
		{
			// Stops a second Init from loading a second overlay.
			if(isInitialized) {
				return;
			}

			overUi = "home@HomeRaidReadyOverUI".ToAssetPath().NewNow<HomeRaidReadyOverUI>();
			overUi.btnNext.onClick.AddListener(Handle_ClickStart);
			overUi.btnPrev.onClick.AddListener(Handle_ClickPrev);
			overUi.canvas.worldCamera = HomeUI.Shared.uiCamera;
			// Two above this canvas keeps the buttons drawn over it, e.g. order 10 gives the
			// overlay 12.
			overUi.canvas.sortingOrder = canvas.sortingOrder + 2;
			((Component)overUi).gameObject.SetActive(true);

			// Removing first keeps the handler subscribed once even if this runs again.
			HomeUI.Shared.UiManager.UiStackChanged -= Handle_StackChanged;
			HomeUI.Shared.UiManager.UiStackChanged += Handle_StackChanged;

			isInitialized = true;
		}

		void Handle_StackChanged(int count)
		{
			// Another UI pushed on top hides the overlay; it reappears when this screen is on top
			// again.
			if(HomeUI.Shared.UiManager.PeekTopUi != this) {
				overUi?.gameObject?.SetActive(false);
			}
			else{
				overUi?.gameObject?.SetActive(true);
			}
		}

		void Handle_ClickPrev()
		{
			RequestUiClose?.Invoke(LayeredUiReturnTypes.CANCEL, kPREV);
		}

		void Handle_ClickStart()
		{
			RequestUiClose?.Invoke(LayeredUiReturnTypes.CONFIRM, null);
		}
	}
}
