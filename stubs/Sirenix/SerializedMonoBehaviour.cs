// Stand-in for Sirenix.OdinInspector.SerializedMonoBehaviour (Odin Inspector): the game only derives
// from it; Odin's extra serialization is an editor/asset feature with no effect here.
namespace Sirenix.OdinInspector
{
    public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
