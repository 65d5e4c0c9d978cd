// Stand-in for UnityEngine.UI.Graphic (engine UI drawable base): holds color and material, gives its RectTransform; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultGraphicMaterial;

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        protected Graphic() { }

        /// <summary>The material used when none is set: the canvas' shared default UI material.</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null)
                {
                    s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                    s_DefaultGraphicMaterial.name = "Default UI Material";
                }
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>The material set on the graphic, or the default UI material when none is set.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>Marks the mesh for rebuilding at the next canvas update; this stand-in draws nothing, so nothing is rebuilt.</summary>
        public virtual void SetVerticesDirty() { }
    }
}
