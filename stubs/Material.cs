// Stand-in for UnityEngine.Material and Shader: a material keeps its shader and its named properties (colours, floats,
// textures), which read back as set; color is "_Color" and mainTexture is "_MainTex", as in Unity's shaders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        private Shader() { }

        // The same id for the same name, for the whole run
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        // Shaders are art: one placeholder shader a name
        public static Shader Find(string name)
        {
            // A name that matches no shader gets a new placeholder in this stub, unlike Unity,
            // whose Shader.Find returns null for a shader it cannot find.
            if (!s_Found.TryGetValue(name, out Shader s)) s_Found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();

        // A blank placeholder (missing art)
        internal Material() { shader = Shader.Find("Standard"); }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyProperties(source);
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { m_Colors[Shader.PropertyToID(name)] = value; }
        public Color GetColor(string name) { return m_Colors.TryGetValue(Shader.PropertyToID(name), out Color c) ? c : Color.white; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Floats[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Textures.TryGetValue(nameID, out Texture t) ? t : null; }

        private void CopyProperties(Material source)
        {
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Textures = new Dictionary<int, Texture>(source.m_Textures);
        }

        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy.CopyProperties(this);
            return copy;
        }
    }
}
