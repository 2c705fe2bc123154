/*
 * Servant management panel driven by a HomeServantSelectUI list. In select mode it shows select
 * and cancel buttons that close the layer through RequestUiClose, the select button returning the
 * chosen servant's instance; otherwise it offers soul conversion. Selecting a servant updates the
 * stat and skill panels. A level-up pays souls from the cost table and saves, and a confirmed
 * conversion grants souls, deletes the servant and rebuilds the list. The pending confirmation is
 * kept in confirmState until the confirm layer returns through OnChildUiReturn.
 */
using System;
using DarkTonic.MasterAudio;
using UnityAsync;
using UnityEngine;
using Sirenix.OdinInspector;
using TMPro;

namespace Evnonex
{
    public class HomeServantManageUI : Sirenix.OdinInspector.SerializedMonoBehaviour, 
        IInitializable, ILayerableUi, IUiReturnListener
    {
        public TMP_Text tTitle;

        public HomeServantSelectUI selectUi;
        public UnityEngine.UI.Button btnCancel;
        public UnityEngine.UI.Button btnSelect;
        public GameObject goNoData;
        
        [BoxGroup("conversion")]
        public GameObject goConversion;
        [BoxGroup("conversion")]
        public UnityEngine.UI.Button btnConversionSoul;

        [HideInInspector]
        public bool isSelectModel = false;

        void OnDestroy()
        {
            tTitle = null;
            this.selectUi = null;
            this.statUi = null;
            btnCancel = btnSelect = null;
            goConversion = null;
            this.RequestUiClose = null;
            btnConversionSoul = null;
            goNoData = null;
        }

        void Start()
        {
            Init();
        }

        #region IInitializable
        async private void Init()
        {
            if (IsInitialized)
            {
                return;
            }
            
            goNoData.SetActive(false);
            if (isSelectModel)
            {
                goConversion.SetActive(false);
                btnSelect.gameObject.SetActive(true);
                btnCancel.gameObject.SetActive(true);
                btnSelect.onClick.AddListener(Handle_SelectClicked);
                btnCancel.onClick.AddListener(Handle_CancelClicked);
            }
            else
            {
                btnCancel.gameObject.SetActive(false);
                btnSelect.gameObject.SetActive(false);
                goConversion.SetActive(true);
                btnConversionSoul.onClick.AddListener(Handle_ConversionSoulClicked);
            }

            // The lookup skips this object, which is itself IInitializable and sets its flag only
            // after this wait.
            var pre_init = transform.GetComponentInParentExcludeSelf<IInitializable>();
            if (pre_init != null)
            {
                await Await.Until(() => pre_init.IsInitialized);
            }

            // Removing before adding keeps each handler from being registered twice.
            selectUi.DidItemSelected -= Handle_DidServantSelected;
            selectUi.DidItemSelected += Handle_DidServantSelected;
            selectUi.HasNoData -= Handle_NoDatas;
            selectUi.HasNoData += Handle_NoDatas;
            statUi.DidClickedLevelup += Handle_ClickLevelUp;

            IsInitialized = true;
        }

        public bool IsInitialized 
        { 
            get; protected set; 
        } = false;
        #endregion

        #region ILayerableUi

        public Canvas canvas 
        { 
            // Both components are fetched again on every access.
            get => GetComponent<Canvas>();
        }
        public CanvasGroup canvasGroup {
            get => GetComponent<CanvasGroup>();
        }

        public event Action<LayeredUiReturnTypes, object> RequestUiClose;

        public bool IsBlocked 
        {
            get;
            set;
        }

        GameObject ILayerableUi.gameObject => this.gameObject;
        #endregion

        #region ServantSelectUi

        public HomeHScrollSelectUiData<ServantLiveModel> CurrentSelectedServant 
        {
            get => selectUi.CurrentSelectedData;
        }

        private void Handle_DidServantSelected(ServantLiveModel lmodel, bool unlocked)
        {
            // A null model is ignored and leaves the panels unchanged.
            if (lmodel == null) { return; }
            string.Format("selected : {0}", lmodel.baseModel.GetDbKey()).DLog();
            
            UpdateStatGroup(lmodel);
            UpdateSkillGroup(lmodel);
        }

        /// <summary>
        /// Runs when the list reports no data; it hides conversion and both detail panels.
        /// </summary>
        private void Handle_NoDatas()
        {
            goNoData.SetActive(true);
            goConversion.SetActive(false);
            statUi.gameObject.SetActive(false);
            skillUi.gameObject.SetActive(false);
        }

#endregion

#region Servant Stat
        public HomeServantStatGroupUI statUi;

        private void UpdateStatGroup(ServantLiveModel model)
        {
            statUi.UpdateInfo(model);
        }

        private void Handle_ClickLevelUp(ServantLiveModel model)
        {
            Keiwando.BigInteger.BigInteger pay;
            // The cost is looked up by the servant cost type and the current level, before the
            // level is raised.
            var cdt = VkDB.levelupCostTable[LevelupCostTypes.SERVANT, model.instanceModel.level];
            pay = cdt.CostScaled;

            var uD = VKGameSystem.Shared.userData;
            // On success the level rises by one, derived values are recomputed, the instance and
            // user data are saved, and the list card and panels are redrawn; on failure the
            // purchase prompt opens.
            if (uD.TryPaySouls(pay))
            {
                MasterAudio.PlaySoundAndForget("Purchase");
                model.instanceModel.level += 1;
                model.SetupVars();

                VkDB.SaveInstanceDB(model.instanceModel);
                uD.Save();

                selectUi.RefreshSelectedItem();

                UpdateStatGroup(model);
                UpdateSkillGroup(model);
            }
            else
            {
                HomePurchaseAskDelegater.ShowAsk();
            }
        }

#endregion

#region Servant Skill
        public HomeServantSkillUI skillUi;
        private void UpdateSkillGroup(ServantLiveModel model)
        {
            skillUi.UpdateInfo(model);
        }
#endregion
        #region Conversion & Close
        /// <summary>
        /// Remembers which confirmation is open, so OnChildUiReturn knows what to apply.
        /// </summary>
        ConfirmStates confirmState = ConfirmStates.NONE;

        private void Handle_ConversionSoulClicked()
        {
            confirmState = ConfirmStates.CONVERSION_SOUL;
            var confirmUi = HomeGeneralConfirmUI.Create();
            confirmUi.SetInfo("HOME.SV.CONVERSION.CONFIRM.SOUL.SUBJECT".ToLocalized(), 
                "HOME.SV.CONVERSION.CONFIRM.SOUL.MESSAGE".ToLocalized());
            HomeUI.Shared.UiManager.PushUi(confirmUi, this);
        }

        public void OnChildUiReturn(LayeredUiManager.UiReturn r)
        {
            // A cancelled confirmation only clears the pending state.
            if (r.type == LayeredUiReturnTypes.CANCEL)
            {
                confirmState = ConfirmStates.NONE;
                return;
            }
            switch (confirmState)
            {
                case ConfirmStates.NONE:
                break;
                case ConfirmStates.CONVERSION_CORE:
                break;
                case ConfirmStates.CONVERSION_SOUL:
                // Soul conversion grants 1000 souls and saves them, then deletes the selected
                // servant.
                VKGameSystem.Shared.userData.souls += 1000;
                VKGameSystem.Shared.SaveUserData();
                DeleteCurrentSelectedServant();
                break;
            }
        }

        private void DeleteCurrentSelectedServant()
        {
            // The index is read before RefreshDatas clears the selection. Scrolling back shows the
            // servant that now has that index, or the new last one: with 5 servants, deleting
            // index 4 clamps to 3.
            var currentIndex = selectUi.CurrentSelectedData.index;
            UserGameData.DeleteServantInstance(CurrentSelectedServant.liveModel.instanceModel);
            selectUi.RefreshDatas();
            selectUi.ScrollMoveTo(currentIndex);
        }

        private void Handle_CancelClicked()
        {
            // Without a subscriber the buttons do nothing.
            if (RequestUiClose == null)
            {
                return;
            }

            RequestUiClose.Invoke(LayeredUiReturnTypes.CANCEL, null);
        }

        private void Handle_SelectClicked()
        {
            var data = CurrentSelectedServant;
            if (RequestUiClose == null)
            {
                return;
            }

            // The chosen servant's instance model is returned with CONFIRM.
            RequestUiClose.Invoke(LayeredUiReturnTypes.CONFIRM, data.liveModel.instanceModel);
        }
        #endregion
        enum ConfirmStates
        {
            NONE,
            CONVERSION_CORE,
            CONVERSION_SOUL,
        }
    }
}
