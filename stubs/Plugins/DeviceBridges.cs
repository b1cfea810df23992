// Stand-ins for the device bridges: ShareAdapter (the system share sheet: logged and recorded) and AndroidImagePicker/IOSImagePicker (the photo gallery: a folder).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public delegate void ImageLoadHandler(string path, Texture2D texture);

public static class ShareAdapter
{
    /// <summary>Each share sent to the sheet, as "subject | title | text".</summary>
    public static readonly List<string> Shared = new List<string>();

    public static void ShareBySystemAndroid(bool withImage, string subject, string title, string text)
    {
        Shared.Add(subject + " | " + title + " | " + text);
        Debug.Log("ShareAdapter: system share '" + title + "'");
    }
}

public static class AndroidImagePicker
{
    /// <summary>The gallery: BrowseImage picks its first .png/.jpg/.jpeg file by name; null means "Pictures" in Application.dataFolder.</summary>
    public static string ImageFolder;

    public static event ImageLoadHandler OnImageLoad;

    /// <summary>Loads the picked image and raises OnImageLoad at once; with no image nothing is raised (as when the user cancels).</summary>
    public static void BrowseImage()
    {
        string folder = ImageFolder ?? Path.Combine(Application.dataFolder, "Pictures");
        var files = Directory.Exists(folder) ? Array.FindAll(Directory.GetFiles(folder), f => Array.IndexOf(new[] { ".png", ".jpg", ".jpeg" }, Path.GetExtension(f).ToLowerInvariant()) >= 0) : new string[0];
        Array.Sort(files, StringComparer.Ordinal);
        int w, h;
        if (files.Length == 0 || !ImageSize(File.ReadAllBytes(files[0]), out w, out h))
        {
            Debug.LogWarning("AndroidImagePicker: no readable image in " + folder);
            return;
        }
        var texture = new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(files[0]) };
        if (OnImageLoad != null) OnImageLoad(files[0], texture);
    }

    /// <summary>Reads the size from a PNG header or a JPEG frame header.</summary>
    static bool ImageSize(byte[] b, out int w, out int h)
    {
        w = h = 0;
        if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
        {
            w = BE(b, 16) << 16 | BE(b, 18);
            h = BE(b, 20) << 16 | BE(b, 22);
            return true;
        }
        for (int i = 2; b.Length > 2 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length && b[i] == 0xFF; i += 2 + BE(b, i + 2))
        {
            int m = b[i + 1];
            if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
            {
                h = BE(b, i + 5);
                w = BE(b, i + 7);
                return true;
            }
        }
        return false;
    }

    static int BE(byte[] b, int i) { return b[i] << 8 | b[i + 1]; }
}

public static class IOSImagePicker
{
#pragma warning disable 67
    public static event ImageLoadHandler OnImageLoad;
#pragma warning restore 67
}
