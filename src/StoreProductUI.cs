/*
 * Drives one store button whose behavior depends on payType: cash products go to in-app
 * purchasing, core-priced items open a confirmation popup and then spend cores, and ad items show
 * a rewarded ad. Start waits until in-app purchasing is initialized, fills in the price and
 * starter pack state, and only then wires the click handler. A core purchase takes two steps
 * through the layered UI manager: the popup is pushed with this component as its return listener,
 * childUiState records which popup is open, and OnChildUiReturn reads it to decide whether to buy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EasyMobile;
using UnityEngine.Purchasing;
using Sirenix.OdinInspector;

namespace Evnonex
{
    public class StoreProductUI : SerializedMonoBehaviour, IUiReturnListener
    {
        private enum ChildUiState
        {
            NONE,
            COREPAY_CONFIRM,
            CORE_LACK_MSG,
        }
        /// <summary>
        /// These flags back the inspector ShowIf attributes below, so only the fields for the
        /// chosen pay type are shown.
        /// </summary>
        bool IsAdType { get { return payType == StoreProductPayTypes.AD; } }
        bool IsCoreType { get { return payType == StoreProductPayTypes.CORE; } }
        bool IsCashType { get { return payType == StoreProductPayTypes.CASH; } }

        [BoxGroup("Product")]
        public StoreProductPayTypes payType;
        [BoxGroup("Product")]
        [ShowIf("IsCashType")]
        [ValueDropdown("GetCashProducts")]
        public string cashProductName;
        [BoxGroup("Product")]
        [ShowIf("IsCoreType")]
        public StoreProductPayCoreItems coreProductType;

        [BoxGroup("UI")]
        public TMP_Text tPrice;
        [BoxGroup("UI")]
        public GameObject goPrice;
        [BoxGroup("UI")]
        public GameObject goAlreadyPurchased;
        Button btnUi;

        /// <summary>
        /// Records which child popup this button opened last; it is set before a popup is pushed
        /// and reset to NONE after every return.
        /// </summary>
        ChildUiState childUiState;

        /// <summary>
        /// Feeds the inspector dropdown for cashProductName; the chosen text must equal an in-app
        /// product name for UpdateInfo to find its price.
        /// </summary>
        string[] GetCashProducts()
        {
            return new[] { "STARTER_PACK", "CORE10", "CORE25", "CORE60", "CORE160" };
        }

        void Awake()
        {
            btnUi = GetComponent<Button>();
        }
        void OnDestroy()
        {
            if (btnUi != null)
            {
                btnUi.onClick.RemoveAllListeners();
            }
            btnUi = null;
        }

        IEnumerator Start()
        {
            if (!InAppPurchasing.IsInitialized())
            {
                // Waiting here lets UpdateInfo read localized prices, and the button responds only
                // once purchasing is ready.
                yield return this.WaitUntil(InAppPurchasing.IsInitialized);
            }

            UpdateInfo();

            btnUi.onClick.AddListener(Handle_Click);
        }

        public void UpdateInfo()
        {
            if (payType == StoreProductPayTypes.CASH)
            {
                var products = InAppPurchasing.GetAllIAPProducts();
                // Products without localized data are skipped, and the matching product's
                // localized price string becomes the label; CORE and AD buttons are left unchanged
                // by this method.
                foreach (var product in products)
                {
                    var localizedData = InAppPurchasing.GetProductLocalizedData(product.Name);
                    if (localizedData == null)
                    {
                        continue;
                    }
                    if (product.Name == cashProductName)
                    {
                        tPrice.text = localizedData.localizedPriceString;
                    }
                }

                // Only the starter pack reflects ownership: once the user owns it the price is
                // hidden, the purchased marker is shown and the button is disabled, and calling
                // UpdateInfo again refreshes this.
                if (cashProductName == "STARTER_PACK")
                {
                    var data = VKGameSystem.Shared.userData;
                    if (data.isOwnStarterPack)
                    {
                        goPrice.SetActive(false);
                        goAlreadyPurchased.SetActive(true);
                        btnUi.enabled = false;
                    }
                    else
                    {
                        goPrice.SetActive(true);
                        goAlreadyPurchased.SetActive(false);
                        btnUi.enabled = true;
                    }
                }
            }

        }

        void Handle_Click()
        {
            KyExtension.DLog(string.Format("[STORE.CLICK] {0}, {1}, {2}", payType, cashProductName, coreProductType));
            switch (payType)
            {
                case StoreProductPayTypes.CASH:
                    {
                        InAppPurchasing.Purchase(cashProductName);
                    }
                    break;
                case StoreProductPayTypes.CORE:
                    {
                        // Each core item has its own localized confirmation text, while
                        // PurchaseCorePay holds the matching cost and reward.
                        string localize_msg_key = null;
                        switch (coreProductType)
                        {
                            case StoreProductPayCoreItems.CORE3: localize_msg_key = "STORE.COREPAY.CORE3"; break;
                            case StoreProductPayCoreItems.CORE10: localize_msg_key = "STORE.COREPAY.CORE10"; break;
                            case StoreProductPayCoreItems.CORE30: localize_msg_key = "STORE.COREPAY.CORE30"; break;
                            case StoreProductPayCoreItems.POTION1: localize_msg_key = "STORE.COREPAY.POTION1"; break;
                        }
                        var ok_cancel_popup = HomeGeneralConfirmUI.Create();
                        ok_cancel_popup.SetInfo("STORE.COREPAY.SUBJECT".ToLocalized(), localize_msg_key.ToLocalized());
                        // The state must be set before pushing so that OnChildUiReturn treats this
                        // popup's return as the purchase confirmation.
                        childUiState = ChildUiState.COREPAY_CONFIRM;
                        MonoBehaviourSingleton<HomeUI>.Shared.UiManager.PushUi(ok_cancel_popup, this);
                    }
                    break;

                case StoreProductPayTypes.AD:
                    {
                        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Ok");
                        // If no rewarded ad is ready, the click only plays the sound.
                        if (Advertising.IsRewardedAdReady())
                        {
                            Advertising.ShowRewardedAd();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Spends cores and grants the item's rewards; for example, CORE10 costs 10 cores and adds
        /// 17 * 1000 = 17000 souls, while POTION1 costs 5 cores and adds one potion and no souls.
        /// </summary>
        void PurchaseCorePay()
        {
            int publish_core_num = 0;
            Keiwando.BigInteger.BigInteger add_souls = 0;

            int add_potion_num = 0;

            switch (coreProductType)
            {
                case StoreProductPayCoreItems.CORE3:
                    publish_core_num = 3;
                    add_souls = 5 * 1000;
                    break;
                case StoreProductPayCoreItems.CORE10:
                    publish_core_num = 10;
                    add_souls = 17 * 1000;
                    break;
                case StoreProductPayCoreItems.CORE30:
                    publish_core_num = 30;
                    add_souls = 60 * 1000;
                    break;

                case StoreProductPayCoreItems.POTION1:
                    publish_core_num = 5;
                    add_potion_num = 1;
                    break;
                // An unlisted item logs an error and returns before any cores are spent.
                default:
                    KyExtension.DError(string.Format("[ERROR] coreProductType:{0}", coreProductType));
                    return;
            }

            var data = VKGameSystem.Shared.userData;
            // Rewards are added and saved only when TryPayCores succeeds; otherwise a popup
            // reports the shortage.
            if (data.TryPayCores(publish_core_num))
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Purchase");
                data.souls += add_souls;
                data.potionNum += add_potion_num;
                data.Save();
            }
            else
            {
                var msg_popup = HomeGeneralConfirmUI.Create();
                msg_popup.SetInfo("STORE.CORE_LACK.SUBJECT".ToLocalized(), "STORE.CORE_LACK.MSG".ToLocalized());
                childUiState = ChildUiState.CORE_LACK_MSG;
                MonoBehaviourSingleton<HomeUI>.Shared.UiManager.PushUi(msg_popup, this);
            }
        }

        /// <summary>
        /// Only a CONFIRM result that answers COREPAY_CONFIRM buys the item; every other result or
        /// state does nothing.
        /// </summary>
        public void OnChildUiReturn(LayeredUiManager.UiReturn r)
        {
            switch (childUiState)
            {
                case ChildUiState.NONE:
                    break;

                case ChildUiState.COREPAY_CONFIRM:
                    {
                        if (r.type == LayeredUiReturnTypes.CONFIRM)
                        {
                            PurchaseCorePay();
                        }
                    }
                    break;

                case ChildUiState.CORE_LACK_MSG:
                    {
                        // no action
                    }
                    break;
            }
            // The reset runs after the switch, so it also clears a CORE_LACK_MSG state that
            // PurchaseCorePay set during this call; because that state takes no action, the
            // shortage popup's return behaves the same either way.
            childUiState = ChildUiState.NONE;
        }
    }
}
