/*
 * Merges the meshes of every enabled renderer with a mesh in its active hierarchy, its own object
 * included, grouped by material. Each material slot of a source becomes one part in that
 * material's list. Each list then becomes one new child holding the combined mesh and that
 * material. The sources are then destroyed or only stop rendering, as destroyAfterOptimized
 * chooses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

//===========================================================================
// Merges the meshes of its children into one mesh per material, each held by a "Combined mesh" child
// (a seat zone's static crowd is drawn this way with a few draw calls instead of one per person)
public class CCombineChildren : MonoBehaviour
{
    public bool                         destroyAfterOptimized;     // Destroy the merged children, else only disable their renderers
    public LightProbeUsage              m_LightProbeUsage = LightProbeUsage.BlendProbes;

    //---------------------------------------------------------------------------
    internal void Combine()
    {
        MeshFilter[] Filters    = GetComponentsInChildren<MeshFilter>();
        Matrix4x4 ToLocal       = transform.worldToLocalMatrix;
        Dictionary<Material, List<CombineInstance>> ByMaterial = new Dictionary<Material, List<CombineInstance>>();

        for (int i = 0; i < Filters.Length; ++i)
        {
            MeshFilter Filter   = Filters[i];
            Renderer Rend       = Filter.GetComponent<Renderer>();
            // Disabled renderers are skipped, so objects already hidden are not merged.
            if (Rend == null || !Rend.enabled || Filter.sharedMesh == null)
                continue;

            Material[] Mats     = Rend.sharedMaterials;
            for (int m = 0; m < Mats.Length; ++m)
            {
                CombineInstance Part    = new CombineInstance();
                Part.mesh               = Filter.sharedMesh;
                // A renderer with more materials than submeshes reuses the last submesh for the
                // extra materials.
                Part.subMeshIndex       = Mathf.Min(m, Part.mesh.subMeshCount - 1);
                // Takes the source from its own space into this object's space. The new children
                // are parented with an identity local transform, so the merged mesh lands where
                // the sources were.
                Part.transform          = ToLocal * Filter.transform.localToWorldMatrix;

                List<CombineInstance> Parts;
                if (!ByMaterial.TryGetValue(Mats[m], out Parts))
                {
                    Parts               = new List<CombineInstance>();
                    ByMaterial.Add(Mats[m], Parts);
                }
                Parts.Add(Part);
            }

            if (destroyAfterOptimized)
                Destroy(Filter.gameObject);
            else
                Rend.enabled    = false;
        }

        foreach (KeyValuePair<Material, List<CombineInstance>> Pair in ByMaterial)
        {
            GameObject Go       = new GameObject("Combined mesh");
            Go.layer            = gameObject.layer;
            Go.transform.SetParent(transform, false);

            Mesh Combined       = new Mesh();
            // CombineMeshes merges all parts into a single submesh here, since mergeSubMeshes
            // defaults to true.
            Combined.CombineMeshes(Pair.Value.ToArray());
            Go.AddComponent<MeshFilter>().sharedMesh = Combined;

            MeshRenderer Rend   = Go.AddComponent<MeshRenderer>();
            Rend.sharedMaterial = Pair.Key;
            Rend.lightProbeUsage= m_LightProbeUsage;
        }
    }
}
