// Stand-in for UnityEngine.UI.Selectable (engine UI selectable base): interactable state and Select, which moves the selection from the previously selected widget to this one as the scene's EventSystem does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        // The selected widget, as the EventSystem of a UI scene holds it.
        static Selectable s_Selected;

        [SerializeField] bool m_Interactable = true;

        protected Selectable() { }

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public virtual bool IsInteractable() { return m_Interactable; }

        /// <summary>Selects this widget: the previously selected one is told it was deselected, then this one that it was selected.</summary>
        public virtual void Select()
        {
            SetSelected(this);
        }

        internal static void SetSelected(Selectable selectable)
        {
            if (s_Selected == selectable) return;
            Selectable previous = s_Selected;
            s_Selected = selectable;
            if (previous != null) previous.OnDeselected();
            if (selectable != null) selectable.OnSelected();
        }

        internal static bool IsSelected(Selectable selectable) { return s_Selected == selectable && selectable != null; }

        internal virtual void OnSelected() { }
        internal virtual void OnDeselected() { }
    }
}
