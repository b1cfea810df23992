using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A box that shows a message for a while; a newer message replaces it.
/// </summary>
public class UITipsBox : MonoBehaviour
{
    public Text m_Text;

    public void Show(string message, float duration)
    {
        m_Text.text = message;
        gameObject.SetActive(true);
        CancelInvoke("Hide");
        Invoke("Hide", duration);
    }

    void Hide()
    {
        gameObject.SetActive(false);
    }
}
