using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The hero's weapon slots. A slot click opens the weapon picker; the weapon picked is
    /// equipped in that slot and saved. Ancestors hear of it: IEquippedWeaponChangeListener on a
    /// change, and IEquipValidListener whether the hero has any weapon to fight with.
    /// </summary>
    public class HomeHeroEquipUI : SerializedMonoBehaviour, IUiReturnListener
    {
        private const string kWEAPON_SELECT_PATH = "home@HomeHeroWeaponSelectUI";

        private HomeHeroEquipSlotUI[] slots;
        private HeroInstanceDbModel heroModel;
        private int selectingSlotIndex = -1;

        void Awake()
        {
            // Slots are indexed in child order, like the hero's equip slot list.
            slots = GetComponentsInChildren<HomeHeroEquipSlotUI>(true);
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i].Index = i;
                slots[i].DidClicked += Handle_SlotClicked;
            }
        }

        void OnDestroy()
        {
            slots = null;
            heroModel = null;
        }

        /// <summary>
        /// Slots up to the hero's weaponEquipSlotNum show their weapon (or nothing), the rest are
        /// locked.
        /// </summary>
        public void UpdateInfo(HeroInstanceDbModel imodel)
        {
            heroModel = imodel;

            var keys = imodel.equippedWeaponInstanceKeys;
            for (int i = 0; i < slots.Length; i++)
            {
                if (i >= imodel.weaponEquipSlotNum)
                {
                    slots[i].SetLocked();
                    continue;
                }

                var key = keys != null && i < keys.Count ? keys[i] : null;
                WeaponLiveModel weapon = null;
                if (key != null)
                {
                    weapon = new WeaponLiveModel();
                    weapon.Load(key);
                }
                slots[i].SetWeapon(weapon);
            }

            var valid_listener = transform.GetComponentInParentExcludeSelf<IEquipValidListener>();
            if (valid_listener != null)
            {
                if (keys != null && imodel.EquippedWeaponCount > 0)
                    valid_listener.OnEquipValidate();
                else
                    valid_listener.OnEquipInvalidate();
            }
        }

        void Handle_SlotClicked(HomeHeroEquipSlotUI slot)
        {
            if (heroModel == null) return;

            MasterAudio.PlaySoundAndForget("Ok");
            selectingSlotIndex = slot.Index;

            var ui = kWEAPON_SELECT_PATH.ToAssetPath().NewNow<HomeHeroWeaponSelectUI>();
            ui.HeroModel = heroModel;
            var keys = heroModel.equippedWeaponInstanceKeys;
            var key = keys != null && slot.Index < keys.Count ? keys[slot.Index] : null;
            ui.OldSelected = key?.LoadInstanceDB<WeaponInstanceDbModel>();
            MonoBehaviourSingleton<HomeUI>.Shared.UiManager.PushUi(ui, this);
        }

        public void OnChildUiReturn(LayeredUiManager.UiReturn r)
        {
            int slot_index = selectingSlotIndex;
            selectingSlotIndex = -1;

            if (r.type != LayeredUiReturnTypes.CONFIRM || heroModel == null) return;

            var weapon = r.value as WeaponInstanceDbModel;
            heroModel.SetEquipWeapon(slot_index, weapon);
            VkDB.SaveInstanceDB(heroModel);

            UpdateInfo(heroModel);

            var change_listener = transform.GetComponentInParentExcludeSelf<IEquippedWeaponChangeListener>();
            change_listener?.OnEquippedWeaponChanged(heroModel);
        }
    }
}
