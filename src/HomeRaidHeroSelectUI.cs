/*
 * Hero selection step of the raid setup. Init waits until the IInitializable above it has
 * finished, and only then turns on the Next button. It then waits for the scroll list to
 * initialize, shows the selected hero's equipment and scrolls to the stored raid hero. Next is
 * enabled only when both the equipment check and the hero check pass. Pressing Next saves the
 * hero, if unlocked, as the active raid hero and closes the panel with CONFIRM.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;
using DarkTonic.MasterAudio;
using UnityAsync;

namespace Evnonex
{
    public class HomeRaidHeroSelectUI : SerializedMonoBehaviour, IInitializable, ILayerableUi, IEquipValidListener
    {
        public TMP_Text tTitle;
        public HomeHeroScrollSelectUI selectUi;
        public HomeHeroEquipUI equipUi;
        public Button btnNext;

        public bool IsInitialized { get; protected set; } = false;

        public HomeHScrollSelectUiData<HeroLiveModel> CurrentSelectedHero => this.selectUi.CurrentSelectedData;

        bool equipValidation = true;
        /// <summary>
        /// This starts false, so Next stays off until a selection reports an unlocked hero.
        /// </summary>
        bool heroValidation = false;

        void OnDestroy()
        {
            tTitle = null;
            selectUi = null;
            equipUi = null;
            btnNext = null;
        }

        void Start()
        {
            Init();
        }

        async void Init()
        {
            if (IsInitialized) return;

            tTitle.text = "RAID.UI.HERO.SELECT.TITLE".ToLocalized();

            selectUi.onlyUnlocked = true;
            // The handler is removed before it is added, so it is never attached twice to the same
            // list.
            selectUi.DidItemSelected -= Handle_DidHeroSelected;
            selectUi.DidItemSelected += Handle_DidHeroSelected;

            var pre_init = transform.GetComponentInParentExcludeSelf<IInitializable>();
            if (pre_init != null)
            {
                await Await.Until(() => pre_init.IsInitialized);
            }

            btnNext.onClick.AddListener(Handle_NextButtonClick);
            // IsInitialized is set before the list finishes loading, so Update starts driving the
            // Next button from that point.
            IsInitialized = true;
            
            await Await.Until(() => this.selectUi.IsInitialized);
            UpdateValues();
            ScrollToActiveRaidHero();
        }

        void Handle_DidHeroSelected(HeroLiveModel lmodel, bool is_unlocked)
        {
            heroValidation = is_unlocked;
            UpdateValues();
        }

        void ScrollToActiveRaidHero()
        {
            var ud = VKGameSystem.Shared.userData;
            selectUi.ScrollToMatchInstance(ud.RaidActiveHeroInstanceKey);
        }

        void UpdateValues()
        {
            // Nothing is selected yet, so the equipment panel is left as it is.
            if (CurrentSelectedHero?.liveModel == null) return;

            var liveModel = CurrentSelectedHero.liveModel;
            equipUi.UpdateInfo(liveModel.instanceModel);
        }

        void Handle_NextButtonClick()
        {
            var selected = CurrentSelectedHero.liveModel;
            // A locked hero is never stored as the active raid hero. The panel still confirms,
            // either way.
            if (!selected.instanceModel.isLocked) {
                var ud = VKGameSystem.Shared.userData;
                ud.RaidActiveHeroInstanceKey = selected.instanceModel.GetDbKey();
                ud.Save();
            }

            RequestUiClose?.Invoke(LayeredUiReturnTypes.CONFIRM, null);
        }

        //MARK: - ILayerableUi

        public Canvas canvas => GetComponent<Canvas>();
        public CanvasGroup canvasGroup => GetComponent<CanvasGroup>();
        public event System.Action<LayeredUiReturnTypes, object> RequestUiClose;
        public bool IsBlocked { get; set; }
        GameObject ILayerableUi.gameObject => base.gameObject;

        //MARK: - IEquipValidListener
        
        public void OnEquipValidate()
        {
            equipValidation = true;
            // The button is also set here right away, but once the panel is initialized, Update
            // recomputes it every frame from both flags.
            btnNext.interactable = true;
        }

        public void OnEquipInvalidate()
        {
            equipValidation = false;
            btnNext.interactable = false;
        }

        void UpdateNextButtonValidate()
        {
            btnNext.interactable = (equipValidation && heroValidation);
        }

        void Update()
        {
            if (!IsInitialized) return;

            UpdateNextButtonValidate();
        }
    }
}
