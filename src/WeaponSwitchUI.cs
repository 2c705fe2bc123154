using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The battle weapon bar: one WeaponSwitchSlotUI per equip slot, in child order, indexed like
    /// the hero's equipped weapons.
    /// </summary>
    public class WeaponSwitchUI : MonoBehaviourSingleton<WeaponSwitchUI>
    {
        private const string kPATH = "UI/WeaponSwitchUI";

        public WeaponSwitchSlotUI[] slots { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
            slots = GetComponentsInChildren<WeaponSwitchSlotUI>(true);
        }

        protected override void DoClose()
        {
            slots = null;
            base.DoClose();
        }

        public static WeaponSwitchUI GetOrCreate()
        {
            if (Shared == null)
            {
                var inst = kPATH.NewResourceGameObjectAsset<WeaponSwitchUI>();
                // Set to the UI camera so a camera-space canvas renders through it.
                inst.GetComponent<Canvas>().worldCamera = UiCamera.Shared.Camera;
            }
            return Shared;
        }

        /// <summary>
        /// Slots past the equipped weapons stay empty.
        /// </summary>
        public void Init(HeroLiveModel lmodel)
        {
            var weapons = lmodel.equippedWeapons;
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i].Init(i, i < weapons.Count ? weapons[i] : null);
            }
        }
    }
}
