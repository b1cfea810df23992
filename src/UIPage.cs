using UnityEngine;

/// <summary>
/// A full page of the lobby that UILobby switches to.
/// </summary>
public class UIPage : MonoBehaviour
{
}
