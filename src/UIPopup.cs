using UnityEngine;

/// <summary>
/// A window that UILobby shows over the lobby.
/// </summary>
public class UIPopup : MonoBehaviour
{
    /// <summary>
    /// Closes this popup, showing what was beneath it.
    /// </summary>
    public void GoBack()
    {
        UILobby.Current.ClosePopup(this);
    }
}
