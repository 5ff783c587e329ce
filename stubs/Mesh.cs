// Stand-in for UnityEngine.Mesh, MeshFilter, MeshTopology and Bounds: a mesh keeps its vertices, normals, uvs and
// indices; its bounds follow its vertices, as in Unity.
using System;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0 }

    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    // One mesh (a sub-mesh of it) and where it goes, for Mesh.CombineMeshes
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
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

        // This stand-in keeps one index list: a mesh has one sub-mesh
        public int subMeshCount { get { return 1; } }

        // The meshes moved by their transforms, merged into this one (vertices, normals, uvs and indices)
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new System.Collections.Generic.List<Vector3>();
            var norms = new System.Collections.Generic.List<Vector3>();
            var uvs = new System.Collections.Generic.List<Vector2>();
            var indices = new System.Collections.Generic.List<int>();
            foreach (CombineInstance c in combine)
            {
                int first = verts.Count;
                Vector3[] n = c.mesh.normals;
                Vector2[] u = c.mesh.uv;
                Vector3[] v = c.mesh.m_Vertices;
                for (int i = 0; i < v.Length; i++)
                {
                    verts.Add(c.transform.MultiplyPoint3x4(v[i]));
                    norms.Add(i < n.Length ? c.transform.MultiplyVector(n[i]).normalized : Vector3.zero);
                    uvs.Add(i < u.Length ? u[i] : Vector2.zero);
                }
                foreach (int i in c.mesh.m_Indices) indices.Add(first + i);
                m_Topology = c.mesh.m_Topology;
            }
            vertices = verts.ToArray();
            normals = norms.ToArray();
            uv = uvs.ToArray();
            m_Indices = indices.ToArray();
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
