/*
 * Keeps one GameNetManager alive across scene loads, and LocalRpc hands a locally built message
 * straight to the inherited OnReceiveMessage without sending anything over the network.
 */
using UnityEngine;
using GameMessages;
using LightNet;

/// <summary>
/// 主要是连接游戏服务器，
/// LightNetManager请进最简
/// 请实现GameNetBehaviour，响应服务器发来的命令，
/// 需要处理更复杂的逻辑，请继承LightNetManagerBase
/// </summary>

public class GameNetManager : LightNetManager<GameNetBehaviour>
{
    public static GameNetManager Inst;
    void Awake()
    {
        // 该类仅允许存在一个
        if (Inst != null)
        {
            Destroy(gameObject);
            return;
        }
        Inst = this;
        DontDestroyOnLoad(this.gameObject);
        base.Awake();
    }

    public void LocalRpc<T>( T rpc ) where T : LightNet.CmdOrRpc
    {
        OnReceiveMessage(rpc);
    }
}
