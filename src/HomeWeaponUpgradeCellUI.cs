/*
 * Renders one weapon row in the home upgrade list and lets the player build or level up that
 * weapon. The scroll view gives it a shared context through SetContext and a row through
 * UpdateContent. UpdateContent stores the live model and calls InternalUpdate, which redraws the
 * name and stats, then shows the build panel or the level-up panel depending on whether an owned
 * instance exists. Build and level-up clicks pay from the user's currencies, save the change, then
 * call InternalUpdate again so the row switches state in place. A failed payment opens the
 * purchase prompt instead.
 */
#pragma warning disable 649

using UnityEngine;
using UnityEngine.UI;
using Evnonex;
using TMPro;
using Keiwando.BigInteger;
using DarkTonic.MasterAudio;

using Sirenix.OdinInspector;

#nullable enable

namespace Evnonex
{
    public class HomeWeaponUpgradeCellUI : SerializedMonoBehaviour, IWeaponVScrollCellUi
    {
        #region Member variables
        public TMP_Text tName = null!;
        public RectTransform nodeWeaponParent = null!;
        public Image imgGeneralWeapon = null!;
        public TMP_Text tDesc = null!;
        public Button btnCell = null!;

        [BoxGroup("stat")] public TMP_Text tAttack = null!;
        [BoxGroup("stat")] public TMP_Text tEndurance = null!;
        [BoxGroup("stat")] public TMP_Text tDamageCut = null!;
        [BoxGroup("stat")] public TMP_Text tPushPower = null!;

        [BoxGroup("levelup")] public RectTransform nodeLevelup = null!;
        [BoxGroup("levelup")] public TMP_Text tLevelStatus = null!;
        [BoxGroup("levelup")] public Button btnLevelup = null!;
        [BoxGroup("levelup")] public TMP_Text tLevelupCost = null!;
        [BoxGroup("levelup")] public Image imgLevelGauge = null!;

        [BoxGroup("mastered")] public GameObject goMastered = null!;

        [BoxGroup("build")] public RectTransform nodeBuild = null!;
        [BoxGroup("build")] public TMP_Text tBuildCoreCost = null!;
        [BoxGroup("build")] public TMP_Text tBuildSoulCost = null!;
        [BoxGroup("build")] public Button btnBuild = null!;

        /// <summary>
        /// Shared with the scroll view; SetContext must run before any row click, since
        /// Handle_ClickCell forwards through it.
        /// </summary>
        private HomeWeaponVScrollContext context = null!;
        /// <summary>
        /// The row currently shown; each UpdateContent replaces it, and its instanceModel stays
        /// null until the weapon is built.
        /// </summary>
        private WeaponLiveModel model = null!;
        /// <summary>
        /// Holds the weapon object that AttachWeaponToSlot placed under nodeWeaponParent. It is
        /// passed by ref so the helper can assign it when a reused cell shows another weapon.
        /// </summary>
        private RectTransform nodeWeaponAttached = null!;

        #endregion

        #region Interface

        /// <summary>
        /// Row position in the current category. UpdateContent copies it from the data, and the
        /// scroll view uses it on click to find the row in its list.
        /// </summary>
        [HideInInspector] public int index { get; set; }
        /// <summary>
        /// Cached in Awake; the scroll view reads it for the template's size and to place each
        /// claimed cell.
        /// </summary>
        [HideInInspector] public RectTransform rTransform { get; protected set; } = null!;

        #endregion

        #region Public Accessor
        #endregion

        #region Life Cycle
        /// <summary>
        /// Runs once per instance, including each clone the scroll view instantiates, so every cell
        /// wires its own buttons.
        /// </summary>
        private void Awake()
        {
            rTransform = GetComponent<RectTransform>();

            btnCell.onClick.AddListener(Handle_ClickCell);
            btnBuild.onClick.AddListener(Handle_ClickBuild);
            btnLevelup.onClick.AddListener(Handle_ClickLevelup);
        }

        private void OnDestroy()
        {
            rTransform = null!;
            // Removes the row button's listeners, then drops the references held by the destroyed
            // component.
            btnCell?.onClick?.RemoveAllListeners();
            btnCell = null!;

            tName = null!;
            nodeWeaponParent = null!;
            imgGeneralWeapon = null!;
            tDesc = null!;
            tAttack = null!;
            tEndurance = null!;
            tDamageCut = null!;
            tPushPower = null!;
            nodeLevelup = null!;
            tLevelStatus = null!;
            btnLevelup = null!;
            tLevelupCost = null!;
            imgLevelGauge = null!;
            nodeBuild = null!;
            tBuildCoreCost = null!;
            tBuildSoulCost = null!;

            btnBuild = null!;
            model = null!;
            nodeWeaponAttached = null!;
        }
        #endregion

        #region Private Member function
        /// <summary>
        /// Redraws the whole row from model and reads model.instanceModel each time, so it also
        /// reflects builds and level-ups done by the click handlers.
        /// </summary>
        private void InternalUpdate()
        {
            tName.text     = model.baseModel.nameKey;
            tDesc.text     = model.baseModel.descKey;
            WeaponModel wmodel = model.baseModel;
            WeaponInstanceDbModel? imodel = model.instanceModel;

            HomeHeroEquipSlotUI.AttachWeaponToSlot(wmodel, nodeWeaponParent, imgGeneralWeapon, ref nodeWeaponAttached);
            // Runs on every redraw, before the stat properties are read for the labels below.
            model.SetupVars();
            tAttack      .text = string.Format("{0}", model.AttackPower);
            tEndurance   .text = string.Format("{0}", wmodel.enduranceGrade);
            tDamageCut   .text = string.Format("{0}", model.DamageCut);
            tPushPower   .text = string.Format("{0}", model.PushGrade);

            // A null instance means the weapon is not owned yet, so the build panel shows the base
            // model's core and soul costs, and the level-up panel and mastered mark are hidden.
            if(imodel == null)
            {
                nodeLevelup.SafeSetActive(false);
                nodeBuild  .SafeSetActive(true);
                goMastered.SetActive(false);
                
                tBuildCoreCost.text = string.Format("{0}", wmodel.buildCoreCost);
                // #,##0 groups thousands, e.g. 12500 shows as 12,500 in a culture that uses
                // commas.
                tBuildSoulCost.text = string.Format("{0:#,##0}", wmodel.buildSoulCost);
            }
            else
            {
                nodeBuild  .SafeSetActive(false);
                nodeLevelup.SafeSetActive(true);

                // Status
                int newlevel = imodel.level + 1;
                // The stored level is shown one higher on a fixed scale of 10, e.g. level 4 shows
                // LV 5 / 10 and fills the gauge to 0.5.
                tLevelStatus.text = string.Format("LV {0} / {1}", newlevel, 10);
                imgLevelGauge.fillAmount = ((float)newlevel / 10);

                // Level up 버튼 표시
                if(imodel.IsMaxLevel)
                {
                    btnLevelup.gameObject.SetActive(false);
                    goMastered.SetActive(true);
                    // At max level the attack label is plain, without the growth preview that the
                    // other branch adds.
                    tAttack   .text = string.Format("{0}", model.AttackPower);
                }
                else
                {
                    btnLevelup.gameObject.SetActive(true);
                    goMastered.SetActive(false);

                    // Levelup 비용
                    var levelupcost = VkDB.levelupCostTable[LevelupCostTypes.WEAPON, imodel.level];
                    // The cost row is looked up by the current stored level, the same key
                    // Handle_ClickLevelup pays with, so the shown price matches the charge.
                    tLevelupCost.text = string.Format("{0:#,##0}", levelupcost.CostScaled);

                    // Shows current attack plus levelupGrowth truncated to int as a preview, e.g.
                    // 120 and 15.7 show "120 +15".
                    tAttack.text = string.Format("{0} <color=#53B8FF>+{1}</color>", model.AttackPower, (int)wmodel.levelupGrowth);
                }
            }
        }
        #endregion

        #region Public Member function
        public void SetContext(HomeWeaponVScrollContext context) => this.context = context;

        /// <summary>
        /// The scroll view calls this each time a pooled cell is bound to a row, and again for
        /// every bound cell when the selection changes.
        /// </summary>
        public void UpdateContent(HomeWeaponVScrollCellData data)
        {
            index = data.index;
            this.model = data.model;

            InternalUpdate();
        }

        public void SetActive(bool active) => gameObject.SetActive(active);
        #endregion

        #region Signal Handler
        private void Handle_ClickCell()
        {
            // Forwards to the scroll view, which looks up the row by this cell's index.
            context.OnClickedCell(this);
        }
        /// <summary>
        /// Ignores clicks on unbuilt or maxed weapons. The level goes up only after TryPaySouls
        /// succeeds; then the instance is saved and the row redrawn, which also picks up the next
        /// cost row.
        /// </summary>
        private void Handle_ClickLevelup()
        {
            Evnonex.KyExtension.DLog("click levelup weapon");

            if(model.instanceModel == null)
                return;
            if(model.instanceModel.IsMaxLevel)
                return;

            LevelupCostTableData cost = VkDB.levelupCostTable[LevelupCostTypes.WEAPON, model.instanceModel.level];
            if(VKGameSystem.Shared.userData.TryPaySouls(cost.CostScaled))
            {
                MasterAudio.PlaySoundAndForget("Purchase");
                ++model.instanceModel.level;
                VkDB.SaveInstanceDB(model.instanceModel);
                InternalUpdate();
            }
            else
            {
                // 돈이 부족할 경우 
                HomePurchaseAskDelegater.ShowAsk();
            }
        }
        /// <summary>
        /// Ignores weapons already owned. Payment uses the weapon table's core cost and build cost.
        /// On success a new unlocked instance is saved, its key is added to the user's weapon keys
        /// and the user data is saved, and only then is it linked to this row.
        /// </summary>
        private void Handle_ClickBuild()
        {
            Evnonex.KyExtension.DLog("click build weapon");

            if(model.instanceModel != null)
                return;

            UserGameData ud = VKGameSystem.Shared.userData;
            WeaponModel wmodel = model.baseModel;
            var wt = VkDB.weaponTable[wmodel.GetDbKey()];

            if(ud.TryPaySoulAndCores(wt.buildCoreCost, wt.buildCost))
            {
                MasterAudio.PlaySoundAndForget("Purchase");

                // instance 데이터 생성
                WeaponInstanceDbModel imodel = InstanceDbModel.CreateNew<WeaponInstanceDbModel>(wmodel);
                imodel.isLocked = false;

                VkDB.SaveInstanceDB(imodel);

                ud.weaponInstanceKeys.Add(imodel.GetDbKey());
                ud.Save();

                // The live model is the same object the scroll view's row holds, so the row now
                // counts as owned, and InternalUpdate switches to the level-up panel.
                model.instanceModel = imodel;

                InternalUpdate();
            }
            else
            {
                // 돈이 부족할 경우 
                HomePurchaseAskDelegater.ShowAsk();
            }
        }

        #endregion
    }
}
