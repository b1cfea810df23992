/*
 * Loads assets from the bundle set by Initialize when there is one, and otherwise from Resources.
 * The bundle is searched by bare file name, so "UI/Icons/sword.png" becomes "sword". An asset
 * missing from the bundle returns null, with no fallback to Resources.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public static class DynamicResources {

    static AssetBundle ms_Bundle;

    public static UnityEngine.Object Load(string path)
    {
        if(ms_Bundle != null)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            return ms_Bundle.LoadAsset(name);
        }
        return Resources.Load(path);
    }

    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        if (ms_Bundle != null)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            return ms_Bundle.LoadAsset<T>(name);
        }
        return Resources.Load<T>(path);
    }

	public static UnityEngine.Object Load(string path, Type systemTypeInstance)
	{
		if(ms_Bundle != null)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			return ms_Bundle.LoadAsset(name, systemTypeInstance);
		}
		return Resources.Load(path, systemTypeInstance);
	}

    public static void Initialize(AssetBundle bundle)
    {
        // Replaces any earlier bundle without unloading it.
        ms_Bundle = bundle;
    }

    public static void ResetBundle()
    {
        if (ms_Bundle != null)
        {
            // Unload(false) frees the bundle but keeps assets already loaded from it alive.
            ms_Bundle.Unload(false);
            ms_Bundle = null;
        }
    }
}
