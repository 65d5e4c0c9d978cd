// Stand-in for the engine's Instantiate copy (not an engine type): copies a GameObject tree and each component's serialized fields, re-pointing references inside the tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static GameObject Clone(GameObject source, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component from = pair.Key as Component;
                if (from == null || from is Transform && !(from is RectTransform)) continue;
                CopyFields(from, (Component)pair.Value, map);
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, worldPositionStays);
                if (!worldPositionStays) copy.transform.CopyLocal(source.transform);
            }
            else if (source.transform.parent != null)
            {
                copy.transform.position = source.transform.position;
                copy.transform.rotation = source.transform.rotation;
                copy.transform.localScale = source.transform.lossyScale;
            }
            // The engine wakes the copy once it is whole.
            if (copy.activeInHierarchy) Engine.ActiveChanged(copy, true);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.m_ActiveSelf = false;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            if (source.transform is RectTransform) copy.AddComponent<RectTransform>();
            copy.transform.CopyLocal(source.transform);
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachComponent(cc);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children.ToArray())
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy.transform);
                childCopy.transform.CopyLocal(child);
            }
            copy.m_ActiveSelf = source.m_ActiveSelf;
            return copy;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            // This does not check the field's type, so a public field of a type Unity cannot
            // serialize, such as a Dictionary, is copied here; Unity leaves that field at the
            // copy's own initial value.
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engineField = t.Assembly == typeof(Object).Assembly;
                    if (!engineField && !Serialized(f)) continue;
                    // The copy's place in the hierarchy is its own (set by CopyTree and SetParent), not the source's.
                    if (engineField && (f.IsInitOnly || f.Name.StartsWith("m_GameObject") || f.Name == "m_Parent" || f.Name == "m_Children")) continue;
                    object value = f.GetValue(from);
                    Events.UnityEventBase copiedEvent = f.GetValue(to) as Events.UnityEventBase;
                    if (value is Events.UnityEventBase && copiedEvent != null) copiedEvent.CopyPersistent((Events.UnityEventBase)value, o => (Object)Remap(o, map));
                    if (value is Events.UnityEventBase || value is Delegate) continue;
                    // Values other than engine objects, arrays and generic lists go across as the
                    // same reference, so a plain serializable class instance is shared with the
                    // source; Unity gives the copy its own instance.
                    f.SetValue(to, Remap(value, map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}
