// Stand-in for UnityEngine.LayerMask: the layer numbers by name. Unity's built-in layers keep their numbers; the
// layers of the game's project (art settings, not shipped) get the user layers from 8 up, in the order they are asked.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        private static readonly string[] s_Layers = new string[32];

        static LayerMask() { s_Names.CopyTo(s_Layers, 0); }

        public static int NameToLayer(string layerName)
        {
            lock (s_Layers)
            {
                int i = System.Array.IndexOf(s_Layers, layerName);
                if (i >= 0) return i;
                for (i = 8; i < 32; i++)
                    if (s_Layers[i] == null) { s_Layers[i] = layerName; return i; }
                return -1;
            }
        }
    }
}
