// Stand-in for Rewired.UI.ControlMapper.UIElementInfo (Rewired's Control Mapper UI): the base of the
// game's ButtonInfo, which adds nothing to it.
namespace Rewired.UI.ControlMapper
{
    public abstract class UIElementInfo : UnityEngine.MonoBehaviour
    {
    }
}
