using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
    /// <summary>
    /// One weapon slot of the hero's equip panel: the weapon's slot view, name and level, or an
    /// empty or locked slot. A click on an unlocked slot is reported through DidClicked.
    /// </summary>
    public class HomeHeroEquipSlotUI : MonoBehaviour
    {
        public TMP_Text tName;
        public TMP_Text tLevel;
        public RectTransform nodeWeaponParent;
        public Image imgGeneralWeapon;
        public GameObject goLocked;
        public Button btnSlot;

        public int Index { get; set; }
        public bool IsLocked { get; protected set; }

        public event Action<HomeHeroEquipSlotUI> DidClicked;

        private RectTransform nodeWeaponAttached;

        void Awake()
        {
            btnSlot.onClick.AddListener(Handle_SlotClicked);
        }

        void OnDestroy()
        {
            btnSlot?.onClick.RemoveAllListeners();
            DidClicked = null;
            nodeWeaponAttached = null;
        }

        /// <summary>
        /// A null weapon shows an empty slot.
        /// </summary>
        public void SetWeapon(WeaponLiveModel weapon)
        {
            IsLocked = false;
            goLocked.SetActive(false);
            btnSlot.interactable = true;

            tName.text = weapon != null ? (string)weapon.baseModel.nameKey : "";
            // Like the weapon lists, a stored level 0 reads "LV 1".
            tLevel.text = weapon == null ? "" : !weapon.instanceModel.IsMaxLevel ? $"LV {weapon.instanceModel.level + 1}" : "LV MAX";
            AttachWeaponToSlot(weapon?.baseModel, nodeWeaponParent, imgGeneralWeapon, ref nodeWeaponAttached);
        }

        /// <summary>
        /// A slot the hero's level has not opened yet.
        /// </summary>
        public void SetLocked()
        {
            IsLocked = true;
            goLocked.SetActive(true);
            btnSlot.interactable = false;

            tName.text = "";
            tLevel.text = "";
            AttachWeaponToSlot(null, nodeWeaponParent, imgGeneralWeapon, ref nodeWeaponAttached);
        }

        void Handle_SlotClicked()
        {
            if (IsLocked) return;
            DidClicked?.Invoke(this);
        }

        /// <summary>
        /// Shows a weapon in a slot: the view named by the weapon table's slot-view in its bundle,
        /// made under parent and kept in attached, or the general weapon image when the weapon has
        /// no slot view. The view attached before is destroyed first; a null weapon shows nothing.
        /// </summary>
        public static void AttachWeaponToSlot(WeaponModel wmodel, RectTransform parent, Image img_general, ref RectTransform attached)
        {
            if (attached != null)
            {
                Destroy(attached.gameObject);
                attached = null;
            }

            if (wmodel == null)
            {
                img_general.enabled = false;
                return;
            }

            var db = VkDB.weaponTable.defineMap[wmodel.GetDbKey()];
            if (db.bundleName.IsNullOrEmpty() || db.viewSlot.IsNullOrEmpty())
            {
                img_general.enabled = true;
                return;
            }

            img_general.enabled = false;
            var go = $"{db.bundleName}@{db.viewSlot}".ToAssetPath().NewNow(parent);
            attached = go.GetOrAddComponent<RectTransform>();
        }
    }
}
