// Stand-in for UnityEngine.Resources: loads assets from the folder "Resources" beside the running program.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>
        /// A file "path.csv" loads as a TextAsset; null when there is none or the type asked for is another.
        /// No art ships, so a sprite loads as a blank one named by its path.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(Sprite))
                return new Sprite { name = path };
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                return null;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".csv");
            if (File.Exists(file))
                return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
            return null;
        }
    }
}
