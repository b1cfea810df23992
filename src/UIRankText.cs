using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A rank shown as text; outsideColor is the colour it is drawn in.
/// </summary>
public class UIRankText : MonoBehaviour
{
    public Text m_Text;

    public string current
    {
        get { return m_Text.text; }
        set { m_Text.text = value; }
    }

    public Color outsideColor
    {
        get { return m_Text.color; }
        set { m_Text.color = value; }
    }
}
