/*
 * In each LateUpdate, resizes its RectTransform to match the aspect of its texture. By default the
 * height is set from the width; when m_Horizontal is set, the width is set from the height.
 * Example: a 200 x 100 texture (aspect 2) in a 300-wide rect gets a height of 150.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;
using String = System.String;

public class ImageSizeCropper : MonoBehaviour {

    public bool m_Horizontal = false;

    // Update is called once per frame
    void LateUpdate()
    {
        Texture texture = GetTexture();
        if(texture == null)
            return;

        float aspect = (float)texture.width / texture.height;

        RectTransform rect = GetComponent<RectTransform>();
        if (m_Horizontal)
        {
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.rect.height * aspect);
        }
        else
        {
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.rect.width / aspect);
        }
	}

    Texture GetTexture()
    {
        Image image = GetComponent<Image>();
        // An Image with a sprite takes precedence over a RawImage. The aspect comes from the
        // sprite's whole texture, not from its sprite rect.
        if(image != null && image.sprite != null)
            return image.sprite.texture;
        RawImage rawImage = GetComponent<RawImage>();
        if (rawImage != null)
            return rawImage.texture;

        return null;
    }
}
