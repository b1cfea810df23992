using UnityEngine;

/// <summary>
/// A window that UILobby shows over the lobby.
/// </summary>
public class UIPopup : MonoBehaviour
{
}
