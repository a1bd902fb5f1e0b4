// Stand-in for Unity's UI controls, TextMeshPro and scene manager.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        public float value;
    }

    public class Toggle : Component
    {
        public bool isOn;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text = "";
    }

    public class TMP_Dropdown : UnityEngine.Component
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text) => this.text = text;
        }

        public int value;
        public List<OptionData> options = new List<OptionData>();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    // The start registers a builder under each scene's name.
    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Loads at once and destroys every object, unlike Unity, which waits for the next frame
        /// and spares DontDestroyOnLoad objects.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Action build = builders[sceneName];
            Engine.objects.ToList().ForEach(g => Object.Destroy(g));
            active.name = sceneName;
            build();
        }
    }
}
