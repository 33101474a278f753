// Stand-in for the engine's UnityEngine.Material and Shader: blank placeholders that keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        internal Shader(string name) { this.name = name; }

        /// <summary>
        /// Any name gives a shader here, the same one for the same name, unlike Unity, which
        /// returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!s_Found.TryGetValue(name, out Shader s)) s_Found[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public void SetInt(string name, int value) { m_Ints[name] = value; }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public void SetVector(string name, Vector4 value) { m_Vectors[name] = value; }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
    }
}
