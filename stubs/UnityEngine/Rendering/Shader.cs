// Stand-in for UnityEngine.Shader (engine shader asset): a named handle; compiles and runs nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }

        /// <summary>
        /// The shader of that name; the stand-in holds no shader list, so every non-empty name is found,
        /// and the same name gives the same object.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader) || !shader) s_Shaders[name] = shader = new Shader(name);
            return shader;
        }
    }
}
