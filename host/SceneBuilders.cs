// The scenes: a builder per scene name creates its objects and sets their fields as the scene file would.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class SceneBuilders
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>
        {
            { "Loading", LobbyScenes.BuildLoading },
            { "Lobby", LobbyScenes.BuildLobby },
            { "Guide1", () => GuideScene.Build(1) },
            { MultiPlayerScene.Name, MultiPlayerScene.Build },
        };

        /// <summary>The scene loaded at start ("Loading" once it is registered).</summary>
        public static string StartScene { get { return s_Builders.ContainsKey("Loading") ? "Loading" : null; } }

        public static void RegisterAll()
        {
            foreach (var kv in s_Builders) SceneManager.RegisterBuilder(kv.Key, kv.Value);
        }
    }
}
