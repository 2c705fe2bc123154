/*
 * Sets up the hero screen's root: Init stores the open mode, sets a localized title and, only in
 * HERO_MANAGE mode, creates the manage panel as a child of this transform. RAID_READY only sets
 * the title.
 */
using UnityEngine;
using TMPro;





namespace Evnonex {
    public class HomeHeroRootUI : ClosableMonoBehaviour {
        public enum OpenTypes {
            RAID_READY,
            HERO_MANAGE,
        }

        public TMP_Text txtTitle;
        
        public OpenTypes openType { get; protected set; }

        private Component? subUi = null;










        protected override void DoClose() {            
            txtTitle = null;            
        }

        private void OnEnable() {
            // Assigned on every enable, so the canvas uses whichever camera is tagged main at that
            // moment.
            GetComponent<Canvas>().worldCamera = Camera.main;
        }




        public void Init(HomeHeroRootUI.OpenTypes type) {
            openType = type;

            switch(openType) {
            case OpenTypes.RAID_READY:        
                this.txtTitle.text = "HERO.UI.RAID.TITLE".ToLocalized();
                break;
            case OpenTypes.HERO_MANAGE:
                this.txtTitle.text = "HERO.UI.MANAGE.TITLE".ToLocalized();
                subUi = "home@hero-ui-manage".ToAssetPath().NewNow<HomeHeroManageUI>(this.transform, false);
                break;
            }
        }

        
    }
}
