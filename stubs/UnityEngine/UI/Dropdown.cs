// Stand-in for UnityEngine.UI.Dropdown (engine UI drop-down): Show opens the option list made from its template, and logs the engine's error when no template is assigned.
namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [SerializeField] RectTransform m_Template;
        GameObject m_List;

        protected Dropdown() { }

        /// <summary>The object copied to make the option list.</summary>
        public RectTransform template { get { return m_Template; } set { m_Template = value; } }

        /// <summary>Opens the option list: an active copy of the template named "Dropdown List" under the dropdown.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_List != null) return;
            if (m_Template == null)
            {
                Debug.LogError("The dropdown template is not assigned. The template needs to be assigned and must have a child GameObject with a Toggle component serving as the item.");
                return;
            }
            m_List = Instantiate(m_Template.gameObject, transform, false);
            m_List.name = "Dropdown List";
            m_List.SetActive(true);
        }

        /// <summary>Closes the option list.</summary>
        public void Hide()
        {
            if (m_List != null) Destroy(m_List);
            m_List = null;
        }
    }
}
