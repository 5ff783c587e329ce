// Stand-in for UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer (with UnityEngine.Rendering's
// ShadowCastingMode, LightProbeUsage and ReflectionProbeUsage): the rendering settings and materials of an object.
// Reading material or materials first gives the renderer its own copies of the shared ones, as in Unity.

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity's ShadowCastingMode also has TwoSided (2) and ShadowsOnly (3), and its LightProbeUsage
    /// and ReflectionProbeUsage have further members. In this stub those values have no name.
    /// </summary>
    public enum ShadowCastingMode { Off = 0, On = 1 }

    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }

    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, Simple = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool m_OwnMaterials;

        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); m_OwnMaterials = false; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetFirst(value); m_OwnMaterials = false; }
        }

        public Material[] materials
        {
            get
            {
                if (!m_OwnMaterials)
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                m_OwnMaterials = true;
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); m_OwnMaterials = true; }
        }

        public Material material
        {
            get { return materials.Length > 0 ? m_Materials[0] : null; }
            set { SetFirst(value); m_OwnMaterials = true; }
        }

        private void SetFirst(Material m)
        {
            if (m_Materials.Length == 0) m_Materials = new Material[1];
            m_Materials[0] = m;
        }

        internal override Component CloneComponent()
        {
            var copy = (Renderer)base.CloneComponent();
            copy.m_Materials = (Material[])m_Materials.Clone();
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
