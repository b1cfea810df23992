// Stand-ins for the device bridges: ShareAdapter (the system share sheet: logged) and AndroidImagePicker/IOSImagePicker (the photo gallery: a folder).
using System;
using System.IO;
using UnityEngine;

public delegate void ImageLoadHandler(string path, Texture2D texture);

public static class ShareAdapter
{
    public static void ShareBySystemAndroid(bool withImage, string subject, string title, string text)
    {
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
        var texture = new Texture2D(2, 2);
        if (files.Length == 0 || !texture.LoadImage(File.ReadAllBytes(files[0])))
        {
            Debug.LogWarning("AndroidImagePicker: no readable image in " + folder);
            return;
        }
        texture.name = Path.GetFileNameWithoutExtension(files[0]);
        if (OnImageLoad != null) OnImageLoad(files[0], texture);
    }
}

public static class IOSImagePicker
{
#pragma warning disable 67
    public static event ImageLoadHandler OnImageLoad;
#pragma warning restore 67
}
