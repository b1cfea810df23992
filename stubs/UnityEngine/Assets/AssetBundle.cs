// Stand-in for UnityEngine.AssetBundle: a zip file whose entries are assets, found by file name without extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        ZipArchive m_Archive;
        readonly List<Object> m_Loaded = new List<Object>();

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            AssetBundle bundle = new AssetBundle();
            bundle.m_Archive = ZipFile.OpenRead(path);
            bundle.name = Path.GetFileNameWithoutExtension(path);
            return bundle;
        }

        public static AssetBundle CreateFromFile(string path)
        {
            return LoadFromFile(path);
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        /// <summary>
        /// Entries load as TextAsset; the name match ignores case.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            if (m_Archive == null || !type.IsAssignableFrom(typeof(TextAsset)))
                return null;
            foreach (ZipArchiveEntry entry in m_Archive.Entries)
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(entry.Name), name, StringComparison.OrdinalIgnoreCase))
                    continue;
                MemoryStream data = new MemoryStream();
                using (Stream stream = entry.Open())
                    stream.CopyTo(data);
                TextAsset asset = new TextAsset(name, data.ToArray());
                m_Loaded.Add(asset);
                return asset;
            }
            return null;
        }

        /// <summary>
        /// Closes the file; with true the assets loaded from it are destroyed too.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Archive != null)
                m_Archive.Dispose();
            m_Archive = null;
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_Loaded)
                    DestroyImmediate(asset);
            }
            m_Loaded.Clear();
        }
    }
}
