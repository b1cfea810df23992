using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An Image that shows one of m_States' sprites, chosen by StateIndex.
/// </summary>
[RequireComponent(typeof(Image))]
public class UIStateImage : MonoBehaviour
{
    public Sprite[] m_States;
    int m_StateIndex;

    public int StateIndex
    {
        get { return m_StateIndex; }
        set
        {
            m_StateIndex = value;
            GetComponent<Image>().sprite = m_States[value];
        }
    }
}
