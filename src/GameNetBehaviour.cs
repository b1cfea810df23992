/*
 * Base listener for server messages, with one empty virtual handler for each Rpc class, taking
 * that message as its argument, so a subclass overrides only the ones it needs and the rest do
 * nothing. Awake registers the component with GameNetManager.Inst through AddListener.
 */
using GameMessages;
using UnityEngine;

//监听服务器发来的消息。
//需要处理更高级的逻辑，请继承LightNetManagerBase
public class GameNetBehaviour : LightNet.LightNetBehaviour
{
    public GameNetBehaviour()
    {
    }

    protected void Awake()
    {
        // If GameNetManager.Inst is still null because its Awake has not run yet, the component is
        // never registered; Unity does not fix Awake order between objects, and nothing here
        // retries. A subclass that declares its own Awake must call base.Awake() to keep this
        // registration.
        if (GameNetManager.Inst != null)
        {
            GameNetManager.Inst.AddListener(this);
        }
    }

    public virtual void OnRemoteError(RpcError rpc)
    {
    }

    public virtual void OnSceneInitialize(RpcSceneInitialize rpc)
    {
    }

    public virtual void OnReSpawn(RpcReSpawn rpc)
    {
    }

    public virtual void OnBeanSpawned(RpcBeanSpawned rpc)
    {
    }

    public virtual void OnBeanDevoured(RpcBeanDevoured rpc)
    {
    }

    public virtual void OnBeanFromSlitherSpawned(RpcBeanFromSlitherSpawned rpc)
    {
    }

    public virtual void OnBeanRefresh(RpcBeanRefresh rpc)
    {
    }

    public virtual void OnBeanFromSlitherRefresh(RpcBeanFromSlitherRefresh rpc)
    {
    }

    public virtual void OnSlitherHeadSync(RpcSlitherHeadSync rpc)
    {
    }

    public virtual void OnSlitherBodySync(RpcSlitherBodySync rpc)
    {
    }

    public virtual void OnRankSync(RpcRankSync rpc)
    {
    }

    public virtual void OnGameOverRanks(RpcGameOverRanks rpc)
    {
    }

    public virtual void OnGameOver(RpcGameOver rpc)
    {
    }

    public virtual void OnMiniMapSync(RpcMiniMapSync rpc)
    {
    }

    public virtual void OnPong(RpcPong rpc)
    {
    }

    public virtual void OnNameSync(RpcNameSync rpc)
    {
    }

    public virtual void OnInfoSync(RpcInfoSync rpc)
    {
    }

    public virtual void OnWitnessTotal(RpcWitnessTotal rpc)
    {
    }

    public virtual void OnWitnessMy(RpcWitnessMy rpc)
    {
    }

    public virtual void OnGameOverSelfRank(RpcGameOverSelfRank rpc)
    {
    }

    public virtual void OnWitnessNewAdd(RpcWitnessNewAdd rpc)
    {
    }

    public virtual void OnRpcWitnessWords(RpcWitnessWords rpc)
    {
    }

    public virtual void OnRpcVoiceData(RpcVoiceData rpc)
    {
    }

    public virtual void OnRpcSysInfoWords(RpcSysInfoWords rpc)
    {
    }

    public virtual void OnRpcWantVoiceChat(RpcWantVoiceChat rpc)
    {
    }

    public virtual void OnRpcVoiceChatStatus(RpcVoiceChatStatus rpc)
    {
    }

    public virtual void OnLoginUdpConfirmed(RpcLoginUdpConfirmed rpc)
    {
    }

    public virtual void OnRpcKiller(RpcKiller rpc)
    {
    }
}
