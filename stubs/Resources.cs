// Stand-in for UnityEngine.Resources, AssetBundle and TextAsset. Art is not shipped: an asset asked for loads as a blank
// placeholder of the type asked, named after the last part of its path (a prefab is an empty object outside every
// scene), and the same path gives the same object again. A bundle file that does not exist gives null, as in Unity.
// Art may be given in a plain form: the host names the folder of the player's resources (Resources.folder), and an
// asset whose path has a file <path>.json there is built from it (ResourceFile) instead of a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        // The text of a placeholder (missing art) is empty
        public string text { get; internal set; } = string.Empty;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            if (!s_Loaded.TryGetValue(key, out Object o) || !o) s_Loaded[key] = o = Placeholder(systemTypeInstance, path);
            return o;
        }

        // An unloaded asset is loaded again (a new object) the next time it is asked for
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in new List<KeyValuePair<string, Object>>(s_Loaded))
                if (ReferenceEquals(pair.Value, assetToUnload)) s_Loaded.Remove(pair.Key);
            assetToUnload.m_Destroyed = true;
        }

        // The folder of the player's resources (set by the host), null: none
        public static string folder;

        internal static Object Placeholder(Type type, string path)
        {
            Object described = ResourceFile.Load(type, path);
            if (described != null) return described;
            string name = Path.GetFileNameWithoutExtension(path);
            if (type == typeof(GameObject)) return new GameObject(name, true) { m_Placeholder = true };
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, true) { m_Placeholder = true };
                var c = (Component)Activator.CreateInstance(type, true);
                go.Attach(c);
                return c;
            }
            Object o = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
            o.name = name;
            return o;
        }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        private AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            string key = typeof(T).FullName + ":" + name;
            if (!m_Loaded.TryGetValue(key, out Object o) || !o) m_Loaded[key] = o = Resources.Placeholder(typeof(T), name);
            return (T)o;
        }

        // With unloadAllLoadedObjects, the assets loaded from the bundle are destroyed too
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Loaded.Values) DestroyImmediate(o is Component c ? c.gameObject : o);
            m_Loaded.Clear();
            DestroyImmediate(this);
        }
    }
}
