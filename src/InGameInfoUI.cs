using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a server notice and clears it after its duration.
/// </summary>
public class InGameInfoUI : GameNetBehaviour
{
    public override void OnInfoSync(GameMessages.RpcInfoSync msg)
    {
        GetComponent<Text>().text = msg.info;
        // An earlier pending Cancel is cancelled, so each notice stays for its own duration.
        CancelInvoke("Cancel");
        Invoke("Cancel", msg.durationSec);
        Debug.Log("OnInfoSync");
    }

    void Cancel()
    {
        GetComponent<Text>().text = string.Empty;
    }
}
