// Stand-in for UnityEngine.Canvas (engine UI root and sorting holder): holds its sorting settings; nothing is drawn.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        bool m_OverrideSorting;
        string m_SortingLayerName = "Default";
        int m_SortingOrder;

        public Canvas() { }

        /// <summary>Whether a nested canvas sorts by its own layer and order instead of its parent's.</summary>
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }
}
