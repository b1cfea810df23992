// Stands in for UnityEngine.SceneManagement (Scene, SceneManager); scenes are built by builders that the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static string s_Active = "", s_Pending;

        /// <summary>Host: registers the code that creates the objects of a scene.</summary>
        public static void RegisterBuilder(string name, Action build) { s_Builders[name] = build; }

        public static Scene GetActiveScene() { return new Scene { name = s_Active }; }

        /// <summary>Loads at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_Pending = sceneName;
        }

        internal static void LoadPending()
        {
            if (s_Pending == null) return;
            string name = s_Pending;
            s_Pending = null;
            foreach (var go in GameObject.s_All.ToArray())
                if (go.transform.parent == null && !go.m_KeepOnLoad) go.DestroyNow();
            s_Active = name;
            try { s_Builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
