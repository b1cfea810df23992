/*
 * Mirrors m_TaretText's text into the Text on this object in every LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class MatchTextContent : MonoBehaviour
{

    public Text m_TaretText;

    private Text m_Text;

    private void Awake()
    {
        m_Text = GetComponent<Text>(); 
    }

    private void LateUpdate()
    {
        m_Text.text = m_TaretText.text;
    }

}
