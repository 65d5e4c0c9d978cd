// Stand-in for UnityEngine.EventSystems.UIBehaviour (engine UI base script): the overridable lifecycle messages and IsActive that every UI component shares.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }

        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }

        /// <summary>True when the component is enabled and its GameObject is active in the hierarchy.</summary>
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}
