/*
 * Renders a snake skin preview on demand: it sets the skin, points the camera at the given texture
 * with that texture's aspect ratio, and renders one frame.
 */
using UnityEngine;

public class SkinPreview : MonoBehaviour
{
    public Camera m_Camera;
    public SlitherPreview m_SlitherPreview;

    public static SkinPreview Inst;

    void Awake()
    {
        Inst = this;
    }

    public void Render(RenderTexture rt, int skin)
    {
        m_SlitherPreview.SetSkinID(skin);

        m_Camera.targetTexture = rt;
        m_Camera.aspect = (float)rt.width / rt.height;
        m_Camera.Render();
    }

    public void SetAnimating(bool animating)
    {
        m_SlitherPreview.SetAnimating(animating);
    }
}
