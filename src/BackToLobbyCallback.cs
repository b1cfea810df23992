/*
 * Component method that forwards a back-to-lobby request to the shared in-game scene instance.
 */
using UnityEngine;

public class BackToLobbyCallback : MonoBehaviour {

    public void BackToLobby()
    {
        InGameScene.Inst.BackToLobby();
    }
}
