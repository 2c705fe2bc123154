/*
 * Lets the player pick one of their unlocked weapons and returns it to whichever layered UI opened
 * this panel. BuildWeaponList groups the weapons by weapon type into celldataTable. OnUpdate turns
 * the Select button on only when a cell is selected. Cancel closes the panel with CANCEL and no
 * value. Select closes it with CONFIRM and the chosen weapon's instance model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Keiwando.BigInteger;
using TMPro;
using Rewired;
using UnityAsync;

namespace Evnonex
{
    public class HomeHeroWeaponSelectUI : HomeWeaponVScrollUI<HomeHeroWeaponSelectCell>
    {
        public Button btnCancel;
        public Button btnSelect;

        public HomeHeroWeaponSelectUI() : base() { }

        /// <summary>
        /// Listeners are removed before the references are cleared, so the buttons do not keep
        /// calling into a destroyed panel.
        /// </summary>
        protected override void OnDestroy()
        {
            if (btnCancel != null) {
                btnCancel.onClick?.RemoveAllListeners();
            }
            
            if (btnSelect != null) {
                btnSelect.onClick?.RemoveAllListeners();
            }

            btnCancel = btnSelect = null;
            base.OnDestroy();
        }

        protected override void OnAfterInitialized()
        {
            base.OnAfterInitialized();

            // The listeners are added only after the base class has finished initializing.
            btnSelect.onClick.AddListener(Handle_DidClickSelect);
            btnCancel.onClick.AddListener(Handle_DidClickCancel);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            // This check is rechecked every frame, and it stops Handle_DidClickSelect from
            // indexing currentDatas with a missing or negative index.
            btnSelect.interactable = (currentDatas != null && context.selectedIndex >= 0);
        }

        protected override void BuildWeaponList()
        {
            // The table is rebuilt from scratch, so weapons from an earlier build do not stay in
            // it.
            celldataTable = new Dictionary<WeaponTypes, List<HomeWeaponVScrollCellData>>();

            var ud = VKGameSystem.Shared.userData;
            var insm = ud.GetInstancedWeaponModels();

            foreach (var im in insm)
            {
                //Don't make data from locked model
                if (im.isLocked) continue;

                var lm = new WeaponLiveModel();
                lm.Load(im);

                List<HomeWeaponVScrollCellData> cells;
                var wt = lm.Arts.weaponType;
                // A weapon type gets its list when its first weapon turns up, so types with no
                // unlocked weapons get no entry.
                if (!celldataTable.TryGetValue(wt, out cells)) {
                    cells = new List<HomeWeaponVScrollCellData>();
                    celldataTable.Add(wt, cells);
                }

                var celldat = new HomeWeaponVScrollCellData {
                    model = lm,
                };

                cells.Add(celldat);
            }
        }

        //MARK: - Event Handler

        void Handle_DidClickCancel()
        {
            MasterAudio.PlaySoundAndForget("Cancel");
            InvokeRequestUiClose(LayeredUiReturnTypes.CANCEL, null);
        }

        void Handle_DidClickSelect()
        {
            MasterAudio.PlaySoundAndForget("Equip");
            var cell_data = currentDatas[context.selectedIndex];
            // The caller receives the instance model, not the live model built for display.
            InvokeRequestUiClose(LayeredUiReturnTypes.CONFIRM, cell_data.model.instanceModel);
        }
       
    }
}
