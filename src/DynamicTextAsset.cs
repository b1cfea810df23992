/*
 * Serializable reference to a text asset that prefers a copy named m_Name in a bundle and
 * otherwise uses m_Initial. Its bundle is static and separate from the one in DynamicResources, so
 * it needs its own Initialize call.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

[Serializable]
public class DynamicTextAsset {

    static AssetBundle ms_Bundle;

    public string m_Name;
    public TextAsset m_Initial;

    public string Text
    {
        get
        {
            // Throws if neither the bundle nor m_Initial supplies an asset; IsNull checks for that
            // first.
            return assset.text;
        }
    }

    public static bool IsNull(DynamicTextAsset asset) 
    {
        if (asset == null)
            return true;
        TextAsset textAsset = asset.assset;
        if (textAsset == null)
            return true;
        return false;
    }

    public TextAsset assset
    {
        get
        {
            // The bundle is searched on every read, by file name without directory or extension.
            if (ms_Bundle != null)
            {
                string name = Path.GetFileNameWithoutExtension(m_Name);
                TextAsset textAsset = ms_Bundle.LoadAsset<TextAsset>(name);
                if(textAsset != null)
                    return textAsset;
                return m_Initial;
            }
            return m_Initial;
        }
    }

    public static void Initialize(AssetBundle bundle)
    {
        ms_Bundle = bundle;
    }

    public static void ResetBundle()
    {
        if (ms_Bundle != null)
        {
            ms_Bundle.Unload(false);
            ms_Bundle = null;
        }
    }
}
