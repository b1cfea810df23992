using System.Collections;
using UnityEngine;
using UnityEngine.Experimental.Networking;
using UnityEngine.UI;

/// <summary>
/// Downloads the image at m_URL and shows it in m_Image; a placeholder shows until it arrives. An object
/// set up while inactive loads when it is enabled.
/// </summary>
public class RemoteTexture : MonoBehaviour
{
    public string m_URL;
    public RawImage m_Image;
    private string m_LoadedURL;

    private void OnEnable()
    {
        if (m_URL != m_LoadedURL)
        {
            Load();
        }
    }

    public void SetTexture(string url, Texture placeholder = null)
    {
        m_URL = url;
        m_LoadedURL = null;
        m_Image.texture = placeholder;
        if (isActiveAndEnabled)
        {
            Load();
        }
    }

    public Texture GetTexture()
    {
        return m_Image.texture;
    }

    private void Load()
    {
        m_LoadedURL = m_URL;
        if (!string.IsNullOrEmpty(m_URL))
        {
            StartCoroutine(Download(m_URL));
        }
    }

    private IEnumerator Download(string url)
    {
        var request = new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null);
        yield return request.Send();
        var texture = new Texture2D(2, 2);
        // A newer URL set meanwhile wins.
        if (url == m_URL && string.IsNullOrEmpty(request.error) && texture.LoadImage(request.downloadHandler.data))
        {
            m_Image.texture = texture;
        }
        else if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogWarning("RemoteTexture " + url + ": " + request.error);
        }
    }
}
