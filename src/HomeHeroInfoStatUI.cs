using Sirenix.OdinInspector;
using TMPro;

namespace Evnonex
{
    /// <summary>
    /// Info tab: the selected hero's name and its five stats as the level-up panel names them.
    /// </summary>
    public class HomeHeroInfoStatUI : SerializedMonoBehaviour
    {
        public TMP_Text tName;
        public TMP_Text tHp;
        public TMP_Text tAttack;
        public TMP_Text tStamina;
        public TMP_Text tAim;
        public TMP_Text tSp;

        /// <summary>
        /// Stats are recomputed from the current levels first, so a level bought on another tab
        /// shows here.
        /// </summary>
        public void UpdateInfo(HeroLiveModel model)
        {
            model.SetupLiveVars();

            tName.text = model.baseModel.nameKey;
            // The casts truncate, as the level-up panel does: 120.7 shows as 120.
            tHp.text = $"{(int)model.HpMax}";
            tAttack.text = $"{(int)model.AttackPower}";
            tStamina.text = $"{(int)model.StaminaMax}";
            tAim.text = $"{(int)model.AimForStatDisplay}";
            tSp.text = $"{(int)model.SpMax}";
        }
    }
}
