/*
 * Displays one entry of the hero selector: name, class, level, a locked/ready/active badge, two
 * mastery weapon icons, and a live hero actor drawn in the UI layer. Selection comes from 2D
 * trigger contact with a SelectUIHitCollider. Entering that contact lights the item, notifies the
 * listener and starts a loop that switches the actor's weapon once per second; leaving it turns
 * the light off and stops the loop. Pointer clicks are forwarded to the listener's OnClicked.
 */
using System.Collections;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;





namespace Evnonex {
    public class HomeHeroSelectItem : MonoBehaviour
                                    , ISelectUiItem<HeroLiveModel>
                                    , IPointerClickHandler {
        #region AppBehaviourInterface

        [HideInInspector] public BoxCollider2D boxCollider { get; protected set; }
        [HideInInspector] public RectTransform rTransform { get; protected set; }
        [HideInInspector] public ISelectUiItemListener<HeroLiveModel>? listener { get; set; }

        public Image selectLight;

        public WeaponActor hero;
        public TMP_Text tName;
        public TMP_Text tLevel;
        public TMP_Text tClass;
        public ImageOverrider stateImage;
        public RectTransform nodeLocked;
        public WeaponCategoryIcon[] masteredWeaponIcons;


        /// <summary>
        /// Image indices passed to stateImage.SetImage, chosen in SetInfo from the lock flag and
        /// the raid-active key.
        /// </summary>
        public const int kSTATE_LOCKED = 0;
        public const int kSTATE_READY = 1;
        public const int kSTATE_ACTIVE = 2;




        private void Awake() {
            boxCollider = GetComponent<BoxCollider2D>();
            rTransform = GetComponent<RectTransform>();
        }


        /// <summary>
        /// Handle for the weapon-cycling loop; Invalidate stops it.
        /// </summary>
        private Scheduler.UpdateHandle handleLoopWeapon;


        private void Start() {
            // Starts deselected: light off and no weapon loop until a trigger contact occurs.
            this.Do_SelectedItem(false);
        }


        private void OnDestroy() {
            rTransform = null;
            boxCollider = null;

            selectLight = null;
            hero = null;
            tName = null;
            tLevel = null;
            tClass = null;
            stateImage = null;
            listener = null;
            nodeLocked = null;
            masteredWeaponIcons = null;            

            handleLoopWeapon.Invalidate();
        }


        private void OnTriggerEnter2D(Collider2D c) {
            SelectUIHitCollider select = c.GetComponent<SelectUIHitCollider>();
            if(select != null) {                             
                Do_SelectedItem(true);
                return;
            }
        }


        private void OnTriggerExit2D(Collider2D c) {
            if(c.GetComponent<SelectUIHitCollider>() != null) {                                                
                Do_SelectedItem(false);
                return;
            }
        }







        /// <summary>
        /// The listener is notified on both selection and deselection; only selection starts the
        /// weapon loop.
        /// </summary>
        private void Do_SelectedItem(bool selected) {


            this.selectLight.enabled = selected;

            listener?.OnSelected(this);
            
            if(selected) {
                CO_LoopWeapon().StartSchedulerUpdate(ref handleLoopWeapon);
            } else {
                handleLoopWeapon.Invalidate();
            }
        }

        #endregion AppBehaviourInterface







        public HomeHScrollSelectUiData<HeroLiveModel> Data { get; protected set; }
        
        /// <summary>
        /// is_dif compares by reference. The actor is re-initialized only for a different data
        /// object or an uninitialized actor, so redraws of the same entry leave the actor as it is.
        /// </summary>
        public void SetInfo(HomeHScrollSelectUiData<HeroLiveModel> data) {
            bool is_dif = Data != data;

            Data = data;

            var hmdl = data.liveModel;


            this.tName.text = (string)hmdl.baseModel.nameKey;
            this.tClass.text = hmdl.baseModel.heroClassName;

            // The 00 format pads to two digits: level 7 shows "LV.07", level 12 shows "LV.12".
            this.tLevel.text = $"LV.{hmdl.instanceModel.TotalLevel:00}";                                    
            // The locked marker and the level label are mutually exclusive.
            this.nodeLocked.gameObject.SetActive(hmdl.instanceModel.isLocked);
            this.tLevel.gameObject.SetActive(!hmdl.instanceModel.isLocked);
            
            // Badge rule: locked wins; otherwise the entry whose instance key equals the
            // raid-active key shows ACTIVE and every other entry shows READY.
            if(hmdl.instanceModel.isLocked) {
                stateImage.SetImage(kSTATE_LOCKED);
            } else {
                UserGameData userData = VKGameSystem.Shared.userData;
                if(userData.RaidActiveHeroInstanceKey == hmdl.instanceModel.GetDbKey()) {
                    stateImage.SetImage(kSTATE_ACTIVE);
                } else {
                    stateImage.SetImage(kSTATE_READY);
                }
            }

            

            // Requires at least two entries in masteredWeaponIcons.
            this.masteredWeaponIcons[0].SetWeaponIcon(hmdl.baseModel.weaponMastery1);
            this.masteredWeaponIcons[1].SetWeaponIcon(hmdl.baseModel.weaponMastery2);
            


            this.gameObject.name = $"HERO-{hmdl.baseModel.nameKey}";

            if(is_dif || !hero.IsInitialized) {
                hero.Init(hmdl);
                hero.Look(Vector2.left);
                // The actor is placed in the UI sorting layer, one order above the canvas of the
                // nearest ILayerableUi parent, and all its children are moved to the UI layer.
                var sg = hero.gameObject.GetComponentInChildren<SortingGroup>();
                sg.sortingLayerID = CommonConsts.kSORTING_LAYER_ID_UI;
                sg.sortingOrder = this.GetComponentInParent<ILayerableUi>().canvas.sortingOrder + 1;
                hero.transform.SetLayerAllChildren(CommonConsts.kLAYER_UI);

                // The actor's own colliders are turned off, so only the item's collider takes part
                // in trigger contacts.
                var colliders = hero.transform.GetComponentsInChildren<Collider2D>();
                foreach(var c in colliders) {
                    c.enabled = false;
                }
            }
        }





        /// <summary>
        /// Waits until the actor exists and is initialized. It then waits one unscaled second,
        /// which is unaffected by time scale, and pauses while the object is inactive. Each pass
        /// switches to the live model's next weapon and re-applies the facing and UI layer.
        /// </summary>
        private IEnumerator CO_LoopWeapon() {
            if(hero == null || !hero.IsInitialized) {
                yield return this.WaitUntil(()=>(hero != null) && (hero.IsInitialized));
            }

            for(;;) {
                yield return ScheduleExtension.WaitUnscaledSec(1.0f);
                yield return this.WaitUntil(()=>this.gameObject.activeInHierarchy);
                hero.SetWeapon(hero.HeroLiveModel.NextWeapon());
                hero.Look(Vector2.left);
                hero.transform.SetLayerAllChildren(CommonConsts.kLAYER_UI);
            }            
        }







        #region ISelectUiItem

        /// <summary>
        /// Drops the data reference and stops the loop; the visuals stay as they are.
        /// </summary>
        public void Clear() {
            Data = null;
            handleLoopWeapon.Invalidate();
        }

        public void SetActive(bool active) {
            this.gameObject.SetActive(active);
        }


        public void OnPointerClick(PointerEventData eventData) {
            $"clicked {this.gameObject.name}".DWarning();
            listener?.OnClicked(this);
        }

        #endregion ISelectUiItem
    }
}
