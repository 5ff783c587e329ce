// Stand-in for UnityEngine.Mesh, MeshFilter, MeshTopology and Bounds: a mesh keeps its vertices, normals, uvs and
// indices; its bounds follow its vertices, as in Unity.
using System;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Indices = new int[0];
        private MeshTopology m_Topology;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                Vector3 min = m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, max = min;
                foreach (Vector3 v in m_Vertices)
                {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
                bounds = new Bounds { center = (min + max) * 0.5f, size = max - min };
            }
        }

        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; private set; }

        // The triangles of the mesh: the indices when their topology is Triangles
        public int[] triangles { get { return m_Topology == MeshTopology.Triangles ? (int[])m_Indices.Clone() : new int[0]; } }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            foreach (int i in indices)
                if (i < 0 || i >= m_Vertices.Length) throw new ArgumentException("Mesh.SetIndices: index " + i + " is out of the " + m_Vertices.Length + " vertices");
            m_Indices = (int[])indices.Clone();
            m_Topology = topology;
        }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)base.CloneAsset();
            copy.m_Indices = (int[])m_Indices.Clone();
            return copy;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_OwnMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_OwnMesh = false; } }

        // Reading it first makes the filter's own copy of a shared mesh, as Unity does
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh();
                else if (!m_OwnMesh) { string n = m_Mesh.name; m_Mesh = Instantiate(m_Mesh); m_Mesh.name = n + " Instance"; }
                m_OwnMesh = true;
                return m_Mesh;
            }
            set { m_Mesh = value; m_OwnMesh = true; }
        }
    }
}
