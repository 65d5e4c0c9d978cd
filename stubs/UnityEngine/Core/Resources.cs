// Stand-in for UnityEngine.Resources and TextAsset (engine assets): loads files from the Resources folder beside the program by name.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets from a Resources folder beside the program, turning the first file named after
    /// the path into a texture, material, font or TextAsset by its extension.
    /// </summary>
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        /// <summary>The folder that holds the resources: Resources beside the program.</summary>
        public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>Finds Resources/&lt;path&gt;.* and makes the asset its extension names; null when there is none.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Folder, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)).OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            Object asset = MakeAsset(file, systemTypeInstance);
            if (asset != null) asset.name = Path.GetFileName(full);
            return asset;
        }

        static Object MakeAsset(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            byte[] bytes = File.ReadAllBytes(file);
            switch (ext)
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                    // An image asked for as a Sprite gives null here, though the engine loads
                    // images imported as sprites.
                    if (type == typeof(Sprite) || type == typeof(TextAsset)) return null;
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(bytes);
                    return tex;
                case ".mat":
                    return new Material(Shader.Find(Encoding.UTF8.GetString(bytes).Trim()));
                case ".ttf":
                case ".otf":
                    return new Font();
                default:
                    return new TextAsset(bytes);
            }
        }

        public static Object GetBuiltinResource(Type type, string path) { return type == typeof(Font) ? new Font { name = path } : null; }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
