// Stand-in for UnityEngine.Rendering.SortingGroup (Unity engine): sorting values kept, nothing drawn.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        int m_SortingOrder;
        int m_SortingLayerID;

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
    }
}
