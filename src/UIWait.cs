using UnityEngine;

/// <summary>
/// Waiting indicator: Show makes one visible (hiding any other), Hide hides it. Both kinds of
/// Show appear at once.
/// </summary>
public class UIWait : MonoBehaviour
{
    static UIWait ms_Current;

    public static void Show(UIWait wait, bool immediate = false)
    {
        Hide();
        ms_Current = wait;
        if (wait != null)
            wait.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        if (ms_Current != null)
            ms_Current.gameObject.SetActive(false);
        ms_Current = null;
    }
}
