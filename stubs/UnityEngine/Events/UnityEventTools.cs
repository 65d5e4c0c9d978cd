// Stand-in for UnityEditor.Events.UnityEventTools (the engine editor's API for the listeners a scene file holds): adds a serialized call to an event.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { unityEvent.AddPersistent(call); }
    }
}
