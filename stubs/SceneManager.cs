// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are art and are not shipped, so
// a loaded scene is an empty root object named after it, or the root object described in <Resources.folder>/<scene>.json.
// As in Unity, LoadScene takes effect at the end of the frame: the objects of the scene left are destroyed, save those
// kept by DontDestroyOnLoad; sceneLoaded then tells the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    internal sealed class SceneData
    {
        internal string m_Name, m_Path;
    }

    public struct Scene
    {
        internal SceneData m_Data;

        public string name { get { return m_Data.m_Name; } }
        public string path { get { return m_Data.m_Path; } }

    }

    public static class SceneManager
    {
        // The first scene is the one the host builds its objects in; it has no name, as a new scene in Unity
        internal static SceneData m_Active = new SceneData { m_Name = string.Empty, m_Path = string.Empty };
        internal static readonly SceneData m_DontDestroyOnLoad = new SceneData { m_Name = "DontDestroyOnLoad", m_Path = string.Empty };
        private static string s_Pending;

        // Called once a scene is loaded, before the Start of its objects
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount { get { return 1; } }

        public static Scene GetActiveScene() { return new Scene { m_Data = m_Active }; }

        public static Scene GetSceneAt(int index)
        {
            if (index != 0) throw new ArgumentException("Index " + index + " is out of range of the " + sceneCount + " loaded scenes");
            return GetActiveScene();
        }

        public static void LoadScene(string sceneName) { s_Pending = sceneName; }

        // Only one scene is ever loaded here, and Unity does not unload the last loaded scene
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Debug.LogWarning("Unloading the last loaded scene " + sceneName + " is not supported");
            return null;
        }

        internal static void LoadPending()
        {
            if (s_Pending == null) return;
            string n = s_Pending;
            s_Pending = null;
            foreach (GameObject go in PlayerLoopStandIn.m_Objects.ToArray())
                if (go && go.transform.parent == null && go.m_Scene == m_Active) go.DestroyNow();
            string file = n.Substring(n.LastIndexOf('/') + 1);
            if (file.EndsWith(".unity")) file = file.Substring(0, file.Length - 6);
            m_Active = new SceneData { m_Name = file, m_Path = n.EndsWith(".unity") ? n : n + ".unity" };
            GameObject described = ResourceFile.Load(typeof(GameObject), file) as GameObject;     // a scene described in the resources
            if (described != null) Object.Instantiate(described).name = m_Active.m_Name;
            else new GameObject(m_Active.m_Name);
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine
{
    // Stand-in for UnityEngine.AsyncOperation: what a scene load or unload gives back
    public class AsyncOperation
    {
    }

    // Stand-in for UnityEngine.Cursor: the system cursor's visibility
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
