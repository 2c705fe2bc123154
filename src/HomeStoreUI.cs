/*
 * Runs the store panel. While it is enabled, it listens to in-app purchase and rewarded ad events
 * and grants rewards into the shared user data. Start waits for an enclosing IInitializable, hides
 * the restore object, and then marks itself ready. Completed purchases are matched by product
 * name, and each one ends with a user save and a purchase sound.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using EasyMobile;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
	/// <summary>
	/// 상점 UI
	/// </summary>
	public class HomeStoreUI : SerializedMonoBehaviour, IInitializable, ILayerableUi
	{
		public StoreProductUI uiStarterPack;
		public RectTransform nodeContents; /* nodes on ScrollView -> Content */

		public bool IsInitialized { get; protected set; }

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

		public GameObject goRestore;

		GameObject ILayerableUi.gameObject
		{
			get { return gameObject; }
		}

		private void OnDestroy()
		{
			uiStarterPack = null;
			nodeContents = null;
		}

		private void OnEnable()
		{
			// Handlers added here are removed in OnDisable, so a disabled store grants nothing and
			// re-enabling it does not attach a second copy.
			InAppPurchasing.PurchaseCompleted += Handle_PurchaseComplete;
			InAppPurchasing.PurchaseFailed += Handle_PurchaseFailed;
			Advertising.RewardedAdCompleted += Handle_RewardAdCompleted;
			Advertising.RewardedAdSkipped += Handle_RewardAdSkipped;
		}

		private void OnDisable()
		{
			InAppPurchasing.PurchaseCompleted -= Handle_PurchaseComplete;
			InAppPurchasing.PurchaseFailed -= Handle_PurchaseFailed;
			Advertising.RewardedAdCompleted -= Handle_RewardAdCompleted;
			Advertising.RewardedAdSkipped -= Handle_RewardAdSkipped;
		}

		private IEnumerator Start()
		{
			var pre_init = gameObject.transform.GetComponentInParentExcludeSelf<IInitializable>();
			if (pre_init != null && pre_init.IsInitialized == false)
			{
				yield return this.WaitUntil(() => pre_init.IsInitialized);
			}

			goRestore.SetActive(false);

			IsInitialized = true;
		}

		/// <summary>
		/// 시작 패키지 구입 처리
		/// </summary>
		private void OnPurchasedStarterPack()
		{
			var user = VKGameSystem.Shared.userData;

			// The user data applies the starter pack grant, and the product view is refreshed
			// afterwards to reflect it.
			user.TryHandlePurchaseStarterPack();

			uiStarterPack.UpdateInfo();
		}

		private void Handle_PurchaseFailed(IAPProduct p)
		{
			KyExtension.DWarning($"[STORE.FAILED] Purchase : {p.Name}, {p.Id}");
		}

		/// <summary>
		/// 영수증 검증 완료
		/// </summary>
		private void Handle_PurchaseComplete(IAPProduct p)
		{
			KyExtension.DWarning($"[STORE.PURCHASE] {p.Name}");

			var user = VKGameSystem.Shared.userData;
			// Matches on product name. An unknown name grants nothing but still saves and plays
			// the sound. Example: with 5 cores, CORE25 leaves 30.
			switch (p.Name)
			{
				case "STARTER_PACK":
					OnPurchasedStarterPack();
					break;

				case "CORE10":
					user.cores += 10;
					break;

				case "CORE25":
					user.cores += 25;
					break;

				case "CORE60":
					user.cores += 60;
					break;

				case "CORE160":
					user.cores += 160;
					break;
			}

			user.Save();

			MasterAudio.PlaySoundAndForget("Purchase");
		}

		private void Handle_RewardAdSkipped(RewardedAdNetwork arg1, AdPlacement arg2)
		{
			KyExtension.DLog("[STORE] RewardAd Skipped");
		}

		private void Handle_RewardAdCompleted(RewardedAdNetwork arg1, AdPlacement arg2)
		{
			KyExtension.DWarning("[STORE] RewardAd Completed");

			var user = VKGameSystem.Shared.userData;
			// Each completed rewarded ad adds 1000 souls whatever the network or placement, and
			// the change is saved straight away.
			user.souls += 1000;
			user.Save();
		}
	} // class: HomeStoreUI
} // namespace Evnonex
