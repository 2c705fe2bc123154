/*
 * Displays one cell of a vertical weapon list. UpdateContent fills the name, description,
 * next-level label, selection outline and stats from a WeaponLiveModel, and attaches the weapon's
 * visual through HomeHeroEquipSlotUI.AttachWeaponToSlot. Clicks are reported through the shared
 * HomeWeaponVScrollContext. That context must be set with SetContext before any UpdateContent call
 * or click, since both read it.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;





namespace Evnonex {
    public class HomeHeroWeaponSelectCell : SerializedMonoBehaviour
                                          , IWeaponVScrollCellUi {
        
        public TMP_Text tName;
        public RectTransform nodeWeaponParent;
        public Image imgGeneralWeapon;
        public TMP_Text tLevel;
        public TMP_Text tDesc;
        public Image imgOutline;
        public Button btnCell;


        [BoxGroup("stat")] public TMP_Text tAttack;
        [BoxGroup("stat")] public TMP_Text tEndurance;
        [BoxGroup("stat")] public TMP_Text tDamageCut;
        [BoxGroup("stat")] public TMP_Text tPushPower;          


        private HomeWeaponVScrollContext context;
        private WeaponLiveModel? model;
        /// <summary>
        /// Passed by ref to AttachWeaponToSlot on every update, which may reassign it.
        /// </summary>
        private RectTransform nodeWeaponAttached;

        #region UI Implements

        /// <summary>
        /// Copied from the cell data in UpdateContent and compared with context.selectedIndex to
        /// decide the outline.
        /// </summary>
        [HideInInspector] public int index { get; set; }
        #endregion UI Implements










        #region AppBehaviourInterface
        [HideInInspector] public RectTransform rTransform { get; protected set; }

        private void Awake() {
            rTransform = GetComponent<RectTransform>();
        }
        private void OnDestroy() {
            rTransform = null;

            // Removes the click listener added in Start.
            this.btnCell?.onClick.RemoveAllListeners();
            this.btnCell = null;
            this.tName = null;
            this.nodeWeaponParent = null;
            this.imgGeneralWeapon = null;
            this.tLevel = null;
            this.tDesc = null;
            this.imgOutline = null;

            this.tAttack = null;
            this.tEndurance = null;
            this.tDamageCut = null;
            this.tPushPower = null;

            this.model = null;
            this.nodeWeaponAttached = null;            
        }

        private void Start() {
            this.btnCell.onClick.AddListener(Handle_ClickedCell);
        }


        #endregion AppBehaviourInterface











        public void SetContext(HomeWeaponVScrollContext context) {
            this.context = context;
        }

        public void UpdateContent(HomeWeaponVScrollCellData data) {
            this.index = data.index;
            this.model = data.model;
            
            this.tName.text = (string)model.baseModel.nameKey;
            this.tDesc.text = (string)model.baseModel.descKey;

            // Shows the next level: a stored level of 2 displays "LV 3"; at max level it shows "LV
            // MAX".
            this.tLevel.text = !model.instanceModel.IsMaxLevel ? $"LV {model.instanceModel.level+1}" : "LV MAX";
            
            // Only the cell whose index equals the context's selectedIndex is outlined.
            this.imgOutline.enabled = (context.selectedIndex == this.index);

            HomeHeroEquipSlotUI.AttachWeaponToSlot(model.baseModel,
                                                         nodeWeaponParent,
                                                         imgGeneralWeapon,
                                                         ref nodeWeaponAttached);
            


            this.tAttack.text = $"{model.AttackPower}";
            this.tEndurance.text = $"{model.baseModel.enduranceGrade}";
            this.tDamageCut.text = $"{model.DamageCut}";
            this.tPushPower.text = $"{model.PushGrade}";
        }        





        private void Handle_ClickedCell() {
            // Passes this cell so the context's handler can read its index.
            this.context.OnClickedCell.Invoke(this);
        }

        #region IWeaponVScrollCellUi        
        public void SetActive(bool active) {
            gameObject.SetActive(active);
        }
        #endregion IWeaponVScrollCellUi
    }
}
