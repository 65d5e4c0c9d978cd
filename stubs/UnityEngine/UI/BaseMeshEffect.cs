// Stand-in for UnityEngine.UI.BaseMeshEffect (engine UI mesh effect base): knows its Graphic and marks it for a mesh rebuild when enabled or disabled; ModifyMesh rewrites a VertexHelper.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected BaseMeshEffect() { }

        /// <summary>The Graphic on the same GameObject, whose mesh this effect changes.</summary>
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
