using Sirenix.OdinInspector;
using TMPro;

namespace Evnonex
{
    /// <summary>
    /// Info tab: the hero's special skill, named like the hero table's rows: the skill key
    /// followed by ".NAME" and ".DESC".
    /// </summary>
    public class HomeHeroInfoSpecialSkillUI : SerializedMonoBehaviour
    {
        public TMP_Text tName;
        public TMP_Text tDesc;

        public void UpdateInfo(HeroLiveModel model)
        {
            var key = model.baseModel.spSkillModelProxy.Key;
            tName.text = $"{key}.NAME".ToLocalized();
            tDesc.text = $"{key}.DESC".ToLocalized();
        }
    }
}
