// Stand-in for the Unity engine's UnityEngine.SceneManagement. Scenes are not files here: the host
// registers the code that builds each one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>
        /// The old objects go, and with them their timers and coroutines.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Engine.objects.Clear();
            scenes[sceneName]();
        }
    }
}
