using System;
using System.IO;
using UnityEngine;

// A mod folder (<data>/Mods/<Mod>/, chained in CTooFile.m_ModPath): its files replace or add the game's
// files of the same relative name, and its asset bundles (in its Bundles folder) add assets.
internal class CModPath : CChainElement
{
    internal class CAssetBundle
    {
        internal string         m_Name;     // the bundle file's path
        internal AssetBundle    m_Handle;
    }

    internal string             m_Path;     // with its '/'
    internal CAssetBundle[][]   m_Bundles;  // [0]: the bundles of the Bundles folder, in their names' order

    internal CModPath(string Path)
    {
        m_Path = Path;
        string BundleDir = Path + "Bundles";
        string[] Files = Directory.Exists(BundleDir) ? Directory.GetFiles(BundleDir) : new string[0];
        Array.Sort(Files, StringComparer.OrdinalIgnoreCase);
        m_Bundles = new CAssetBundle[1][];
        m_Bundles[0] = new CAssetBundle[Files.Length];
        for (int i = 0; i < Files.Length; i++)
        {
            m_Bundles[0][i] = new CAssetBundle { m_Name = Files[i], m_Handle = AssetBundle.LoadFromFile(Files[i]) };
        }
    }
}
