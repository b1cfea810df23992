// Stand-in for UnityEngine.AssetBundle: the game never gets one (nothing calls DynamicResources/DynamicTextAsset.Initialize), so it holds no assets.
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public Object LoadAsset(string name)
        {
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }

        public Object LoadAsset(string name, Type type)
        {
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
