using Sirenix.OdinInspector;

namespace Evnonex
{
    /// <summary>
    /// Info tab: the icons of the hero's two weapon masteries; a mastery of no type hides its
    /// icon.
    /// </summary>
    public class HomeHeroInfoWeaponMasteryUI : SerializedMonoBehaviour
    {
        public WeaponCategoryIcon iconMastery1;
        public WeaponCategoryIcon iconMastery2;

        public void UpdateInfo(HeroLiveModel model)
        {
            SetMastery(iconMastery1, model.baseModel.weaponMastery1);
            SetMastery(iconMastery2, model.baseModel.weaponMastery2);
        }

        private static void SetMastery(WeaponCategoryIcon icon, WeaponTypes type)
        {
            bool has_type = type != WeaponTypes.NULL;
            icon.SafeSetActive(has_type);
            if (has_type)
            {
                icon.SetWeaponIcon(type);
            }
        }
    }
}
