/*
 * Runs a three-tab hero management panel (info, level up, weapon equip) whose active tab is held
 * in a state machine, with a scrolling hero selector supplying the hero that the visible tab
 * shows. Awake creates the state machine starting at INFO and registers the change handler. Start
 * calls Init, which subscribes to hero selection and waits for the nearest initializable ancestor.
 * Init then caches the tab buttons and child panels and re-applies INFO. Tab changes, hero
 * selection and hero unlock all end in UpdateCurrentStateValues, which refreshes only the active
 * tab's panel. Selecting a locked hero pins the view to INFO and disables every tab button until
 * that hero is unlocked.
 */
using System;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityAsync;





namespace Evnonex {
    /// <summary>
    /// Implements the equip-change, tab-lock and unlock listener interfaces so the selector and
    /// child panels can call back into this panel; the unlock path is reached through
    /// GetComponentInParent&lt;IHeroUnlockListener&gt; in the hero selector.
    /// </summary>
    public class HomeHeroManageUI : SerializedMonoBehaviour
                                  , IInitializable                               
                                  , ILayerableUi
                                  , IEquippedWeaponChangeListener
                                  , ITabGroupOwner
                                  , IHeroUnlockListener {

        

        public TMP_Text txtTitle;
        public RectTransform nodeInfoGroup;
        public RectTransform nodeLevelUpGroup;
        public RectTransform nodeWeaponGroup;
        public HomeHeroScrollSelectUI selectUi;

        public Button btnTabInfo;
        public Button btnTabLevelup;
        public Button btnTabWeapon;
        private SelectableButtonImageSwap imgSwapTabInfo;
        private SelectableButtonImageSwap imgSwapTabLevelup;
        private SelectableButtonImageSwap imgSwapTabWeapon;

        private HomeHeroInfoStatUI infoStatUi;
        private HomeHeroInfoWeaponMasteryUI weaponMasteryUi;
        private HomeHeroInfoSpecialSkillUI spSkillUi;
        private HomeHeroLevelupUI levelupUi;
        private HomeHeroEquipUI equipUi;





        /// <summary>
        /// Owned by this component: created in Awake, closed and released in OnDestroy.
        /// </summary>
        public BasicFSM<HomeHeroManageUI, TabStates> TabState { get; protected set; }
        public enum TabStates {
            INFO,
            LEVEL_UP,            
            WEAPON_EQUIP,
        }        






        
        #region AppBehaviour

        private void Awake() {
            TabState = new BasicFSM<HomeHeroManageUI, TabStates>(this, TabStates.INFO);
            // The handler reads the image-swap references cached in InitTabButtons, so tab changes
            // must not occur before Init has run that step.
            TabState.SetOnChanged(Handle_TabStateChanged);
        }




        /// <summary>
        /// Releases the cached references, closes the state machine and drops every RequestUiClose
        /// subscriber.
        /// </summary>
        private void OnDestroy() {
            ClearTabButtons();
            ClearInfoUi();
            ClearLevelupUi();
            ClearEquipUi();

            txtTitle = null;
            nodeInfoGroup = null;
            nodeLevelUpGroup = null;
            nodeWeaponGroup = null;
            selectUi = null;

            TabState?.Close();
            TabState = null;

            RequestUiClose = null;
        }




        private void Start() {
            Init();
        }






        /// <summary>
        /// Guarded by IsInitialized. Because the method awaits, a second call can arrive before the
        /// flag is set, and the -= / += pair keeps the selection handler subscribed only once in
        /// that case.
        /// </summary>
        private async void Init() {                        
            if(IsInitialized) { return; }

            selectUi.DidItemSelected -= Handle_DidHeroSelected;
            selectUi.DidItemSelected += Handle_DidHeroSelected;   

            // Waits for the nearest IInitializable above this object, skipping this one, to report
            // ready; if there is none, setup continues at once.
            var pre_init = this.transform.GetComponentInParentExcludeSelf<IInitializable>();
            if(pre_init != null) {                                
                await Await.Until(()=>pre_init.IsInitialized);
            }

            InitTabButtons();
            InitInfoUi();
            InitLevelupUi();
            InitEquipUi();

            // Called only after panels and buttons are cached, so the change handler can toggle
            // the groups and highlight the INFO tab.
            TabState.SetState(TabStates.INFO, true);
            // Set last, so anything waiting on this panel sees it ready only after the tabs and
            // panels are set up.
            IsInitialized = true;
        }

        #endregion AppBehaviour















        #region HeroSelectUi

        /// <summary>
        /// Null until the selector has a selection; each Update*StateValue method returns early in
        /// that case.
        /// </summary>
        public HomeHScrollSelectUiData<HeroLiveModel> CurrentSelectedHero => selectUi.CurrentSelectedData;


        /// <summary>
        /// A locked hero can only show the INFO tab: the buttons are disabled and the tab is forced
        /// to INFO. The final refresh covers the new selection whichever tab is active.
        /// </summary>
        private void Handle_DidHeroSelected(HeroLiveModel model, bool unlocked) {            
            if(model.instanceModel.isLocked) {
                SetTabGroupSwitchigLock(true);                
                TabState.Value = TabStates.INFO;
            } else {
                SetTabGroupSwitchigLock(false);
            }


            UpdateCurrentStateValues();
        }

        #endregion HeroSelectUi








        #region TabGroup

        /// <summary>
        /// Each tab button must carry a SelectableButtonImageSwap, because the state handler calls
        /// all three without null checks.
        /// </summary>
        private void InitTabButtons() {
            btnTabInfo.onClick.AddListener( Handle_TabInfoClicked );
            btnTabLevelup.onClick.AddListener( Handle_TabLevelupClicked );
            btnTabWeapon.onClick.AddListener( Handle_TabWeaponClicked );

            imgSwapTabInfo = btnTabInfo.GetComponent<SelectableButtonImageSwap>();
            imgSwapTabLevelup = btnTabLevelup.GetComponent<SelectableButtonImageSwap>();
            imgSwapTabWeapon = btnTabWeapon.GetComponent<SelectableButtonImageSwap>();
        }

        private void ClearTabButtons() {
            imgSwapTabInfo = null;
            imgSwapTabLevelup = null;
            imgSwapTabWeapon = null;

            btnTabInfo = null;
            btnTabLevelup = null;
            btnTabWeapon = null;
        }


        private void Handle_TabInfoClicked() {
            TabState.Value = TabStates.INFO;
        }

        private void Handle_TabLevelupClicked() {
            TabState.Value = TabStates.LEVEL_UP;
        }

        private void Handle_TabWeaponClicked() {
            TabState.Value = TabStates.WEAPON_EQUIP;
        }




        /// <summary>
        /// All three tabs are reset to the normal sprite first, then only the new tab is
        /// highlighted. Each case shows exactly one panel group, and the newly shown tab is then
        /// refreshed for the current hero.
        /// </summary>
        private void Handle_TabStateChanged(HomeHeroManageUI sender, TabStates oldvalue, TabStates newvalue) {            
            imgSwapTabInfo.SetNormalSprite();
            imgSwapTabLevelup.SetNormalSprite();
            imgSwapTabWeapon.SetNormalSprite();

            switch(newvalue) {
            case TabStates.INFO:
                nodeInfoGroup.SafeSetActive(true);
                nodeLevelUpGroup.SafeSetActive(false);
                nodeWeaponGroup.SafeSetActive(false);
                imgSwapTabInfo.SetSelectedSprite();
                break;

            case TabStates.LEVEL_UP:
                nodeInfoGroup.SafeSetActive(false);
                nodeLevelUpGroup.SafeSetActive(true);
                nodeWeaponGroup.SafeSetActive(false);
                imgSwapTabLevelup.SetSelectedSprite();
                break;
                
            case TabStates.WEAPON_EQUIP:
                nodeInfoGroup.SafeSetActive(false);
                nodeLevelUpGroup.SafeSetActive(false);
                nodeWeaponGroup.SafeSetActive(true);
                imgSwapTabWeapon.SetSelectedSprite();
                break;
            }

            UpdateCurrentStateValues();
        }

        #endregion TabGroup











        #region Common

        /// <summary>
        /// Refreshes only the visible tab. A hidden tab is brought up to date when it becomes
        /// active, because the tab-change handler calls this method.
        /// </summary>
        public void UpdateCurrentStateValues() {
            switch(TabState.Value) {
            case TabStates.INFO:
                UpdateInfoStateValue();
                break;

            case TabStates.LEVEL_UP:
                UpdateLevelupStateValue();
                break;

            case TabStates.WEAPON_EQUIP:
                UpdateWeaponEquipStateValue();
                break;
            }
        }

        #endregion Common



















        #region TabInfo

        /// <summary>
        /// Passing true lets GetComponentInChildren find components under inactive objects, which
        /// is needed because only one tab group is active at a time.
        /// </summary>
        private void InitInfoUi() {
            infoStatUi = nodeInfoGroup.GetComponentInChildren<HomeHeroInfoStatUI>(true);
            weaponMasteryUi = nodeInfoGroup.GetComponentInChildren<HomeHeroInfoWeaponMasteryUI>(true);
            spSkillUi = nodeInfoGroup.GetComponentInChildren<HomeHeroInfoSpecialSkillUI>(true);
        }

        private void ClearInfoUi() {
            infoStatUi = null;
            weaponMasteryUi = null;
            spSkillUi = null;
        }


        private void UpdateInfoStateValue() {

            if(CurrentSelectedHero?.liveModel == null) {
                return;
            }

            HeroLiveModel liveModel = CurrentSelectedHero.liveModel;

            infoStatUi.UpdateInfo(liveModel);
            weaponMasteryUi.UpdateInfo(liveModel);
            spSkillUi.UpdateInfo(liveModel);            
        }

        #endregion TabInfo







        #region TabLevelup

        private void InitLevelupUi() {
            // Searches this whole hierarchy, not just nodeLevelUpGroup, and includes inactive
            // objects; the first HomeHeroLevelupUI found is used.
            levelupUi = GetComponentInChildren<HomeHeroLevelupUI>(true);
            // After a level-up, the selector redraws the selected entry so its level label
            // matches.
            levelupUi.DidLevelChanged += Handle_LevelChanged;
        }

        private void Handle_LevelChanged() {
            selectUi.RefreshSelectedItem();            
        }



        private void ClearLevelupUi() {
            levelupUi = null;
        }


        private void UpdateLevelupStateValue() {

            if(CurrentSelectedHero?.liveModel == null) {
                return;
            }

            HeroLiveModel liveModel = CurrentSelectedHero.liveModel;


            // The lock flag is assigned before UpdateInfo, so the update runs with the current
            // hero's lock state.
            levelupUi.IsLocked = liveModel.instanceModel.isLocked;
            levelupUi.UpdateInfo(liveModel);
        }

        #endregion TabLevelup













        #region TabWeaponEquip

        private void InitEquipUi() {
            equipUi = GetComponentInChildren<HomeHeroEquipUI>(true);
        }


        private void ClearEquipUi() {
            equipUi = null;
        }


        private void UpdateWeaponEquipStateValue() {            

            if(CurrentSelectedHero?.liveModel == null) {
                return;
            }

            HeroLiveModel liveModel = CurrentSelectedHero.liveModel;


            // The equip panel receives only the instance model, not the whole live model.
            equipUi.UpdateInfo(liveModel.instanceModel);
        }

        #endregion TabWeaponEquip


















        #region ILayerableUi

        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Both properties call GetComponent on every access; nothing is cached.
        /// </summary>
        public Canvas canvas => GetComponent<Canvas>();

        public CanvasGroup canvasGroup => GetComponent<CanvasGroup>();

        public event Action<LayeredUiReturnTypes, object?>? RequestUiClose;

        public bool IsBlocked { get; set; }

        GameObject ILayerableUi.gameObject => base.gameObject;

        #endregion ILayerableUi










        #region IEquippedWeaponChangeListener

        /// <summary>
        /// The instance argument is not used: the selector re-reads equipped weapons for every
        /// listed hero.
        /// </summary>
        public void OnEquippedWeaponChanged(HeroInstanceDbModel imodel) {
            selectUi.OnEquippedWeaponChanged();
        }

        #endregion IEquippedWeaponChangeListener










        #region ITabGroupOwner

        /// <summary>
        /// A chained assignment gives all three buttons the same value, so true disables every tab
        /// and false enables every tab.
        /// </summary>
        public void SetTabGroupSwitchigLock(bool is_lock) {
            this.btnTabWeapon.interactable =
            this.btnTabLevelup.interactable =
            this.btnTabInfo.interactable = !is_lock;
        }

        #endregion ITabGroupOwner











        #region IHeroUnlockListener

        /// <summary>
        /// Reached from the selector after a paid unlock succeeds. It re-enables the tabs that were
        /// locked for this hero and redraws the active tab with the unlocked state.
        /// </summary>
        public void OnHeroUnlocked(HeroInstanceDbModel imodel) {
            SetTabGroupSwitchigLock(false);
            UpdateCurrentStateValues();
        }

        #endregion IHeroUnlockListener
    }
}
