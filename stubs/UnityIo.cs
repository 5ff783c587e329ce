// Stand-in for the Unity members that the framework's files (CToo, CTooFile, CModPath) call: GameObject
// and its layer, coroutines, textures read from image files, asset bundles, Resources, Application
// and Time. It loads nothing for the engine: a texture knows its size, a missing asset is a blank one.
// (Temporary: the unity area's stand-in takes its place when both are merged.)
using System;
using System.Buffers.Binary;
using System.IO;

namespace UnityEngine
{
    public sealed class Coroutine { }

    public class GameObject : Object
    {
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
        }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; format = textureFormat;
        }
    }

    public static class ImageConversion
    {
        // The image's size from its PNG header (other formats aren't read)
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            tex.width = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(data, 16, 4));
            tex.height = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(data, 20, 4));
            return true;
        }
    }

    public static class Resources
    {
        // A blank asset under the name asked
        public static T Load<T>(string path) where T : Object
        {
            T o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileName(path);
            return o;
        }

        public static void UnloadAsset(Object assetToUnload) { Object.Destroy(assetToUnload); }
    }

    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
        }

        public T LoadAsset<T>(string name) where T : Object { return Resources.Load<T>(name); }
    }

    public enum RuntimePlatform { LinuxPlayer = 13, WebGLPlayer = 17 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string consoleLogPath { get { return string.Empty; } }

        public static void OpenURL(string url) { Console.Error.WriteLine("OpenURL: " + url); }
    }

    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch m_Clock = System.Diagnostics.Stopwatch.StartNew();

        public static float time { get { return (float)m_Clock.Elapsed.TotalSeconds; } }
    }
}
