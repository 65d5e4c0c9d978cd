// Stand-in for UnityEngine.Material (engine material): a shader and the named colour and texture values set on it; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        /// <summary>The renderer that made this material as its own instance (Renderer.material), if any.</summary>
        internal Renderer m_Owner;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException("shader");
            m_Shader = shader;
            name = "";
        }

        /// <summary>A copy of the source's shader and values.</summary>
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            m_Shader = source.m_Shader;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        /// <summary>"_Color"; the engine's built-in shaders start it white.</summary>
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        /// <summary>"_MainTex".</summary>
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Color GetColor(string name)
        {
            Color c;
            if (m_Colors.TryGetValue(name, out c)) return c;
            return name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }
        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture t;
            return m_Textures.TryGetValue(name, out t) ? t : null;
        }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
    }
}
