/*
 * Caches textures by name with a user count. Get loads a texture through CTooFile on the first
 * request for a name and hands back the shared entry on later ones, adding one user each time.
 * Release takes one user away and, at zero, drops the entry and destroys its texture. Draw passes
 * the texture to CGui in virtual coordinates.
 */
using System.Collections.Generic;
using UnityEngine;

// An image of the data folder (Menu/Intro, Menu/Loading...), shared by name until released.
internal class CImage
{
    internal static readonly int m_MainTextureId = Shader.PropertyToID("_MainTex");
    internal static readonly int m_MetallicTextureId = Shader.PropertyToID("_MetallicGlossMap");
    static readonly Dictionary<string, CImage> m_Loaded = new Dictionary<string, CImage>();

    internal string m_Name;
    internal Texture2D m_Texture;
    int m_NbUser;

    internal static CImage Get(string Name)
    {
        CImage pImage;
        if (!m_Loaded.TryGetValue(Name, out pImage))
        {
            pImage = new CImage { m_Name = Name, m_Texture = CTooFile.LoadTexture(Name) };
            m_Loaded[Name] = pImage;
        }
        pImage.m_NbUser++;
        return pImage;
    }

    internal void Release()
    {
        // Each Get needs one matching Release; a Get after the entry was dropped loads a fresh
        // texture.
        if (--m_NbUser > 0) return;
        m_Loaded.Remove(m_Name);
        if (m_Texture != null) Object.Destroy(m_Texture);
        m_Texture = null;
    }

    internal void Draw(Rect Virtual)
    {
        CGui.DrawTexture(Virtual, m_Texture);
    }

    internal static bool HasAlpha(TextureFormat Format)
    {
        return Format == TextureFormat.RGBA32 || Format == TextureFormat.ARGB32 || Format == TextureFormat.Alpha8;
    }
}
