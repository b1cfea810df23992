/*
 * Drives the local player's network traffic. Each frame it picks a send interval, shorter while
 * accelerating. When the server drives the slither, it sends only turn and accelerate input. When
 * SlitherPlayerMP is in FromLocal state without forced sync, it runs local movement and sends the
 * body's own state. Outside team mode it also tests border and body collisions locally and reports
 * a death once.
 */
using UnityEngine;
using GameMessages;

public class PlayerControllerMP : PlayerController
{
    /// <summary>
    /// Seconds between sends while not accelerating; m_SendIntervalFast applies while accelerating.
    /// </summary>
    public float m_SendIntervalNormal = 0.1f;
    public float m_SendIntervalFast = 0.05f;

    /// <summary>
    /// Holds the time of the last send.
    /// </summary>
    float m_LastSendTime = 0;

    bool m_LocalDie = false;

    SlitherPlayerMP m_SlitherPlayerMP;

    CmdSyncSlither syncCmd = new CmdSyncSlither();
    CmdTurn turnCmd = new CmdTurn();
    CmdAccelarate accelCmd = new CmdAccelarate();
    protected void Awake()
    {
        m_SlitherPlayerMP = GetComponent<SlitherPlayerMP>();
        base.Awake();
    }

    void Update()
    {
        float sendInterval = Body.IsAccelarating ? m_SendIntervalFast : m_SendIntervalNormal;

        // Base Update, and with it local movement, runs only in FromLocal state without forced
        // sync.
        if (m_SlitherPlayerMP.m_ForceSyncFromServer || m_SlitherPlayerMP.m_SyncStatePublic != SlitherPlayerMP.SyncStateType.FromLocal)
        {
            // E.g. with a 0.1 interval and the last send at 5.0, the next send goes out on the
            // first frame after 5.1.
            if (InGameSceneMP.Inst.Time - m_LastSendTime > sendInterval)
            {
                SendCmd();
                m_LastSendTime = InGameSceneMP.Inst.Time;
            }
        }
        else
        {
            base.Update();
            if (InGameSceneMP.Inst.Time - m_LastSendTime > sendInterval)
            {
                SendSelf();
                m_LastSendTime = InGameSceneMP.Inst.Time;
            }
        }

        // Team mode skips local collision checks.
        if (!GameRuntimeMP.TeamMode)
            CheckDie();

    }

    void SendSelf()
    {
        SlitherBody body = this.Body;

        syncCmd.accelarating = body.IsAccelarating;
        syncCmd.speed = body.TargetSpeed;
        syncCmd.width = body.Width;
        syncCmd.length = body.Length;
        syncCmd.points = body.HeadPoints;
        GameNetManager.Inst.Send(syncCmd);
    }

    void SendCmd()
    {
        turnCmd.targetDir = GetTargetDirection();
        GameNetManager.Inst.Send(turnCmd);

        accelCmd.start = GetAccelarating();
        GameNetManager.Inst.Send(accelCmd);
    }

    void CheckDie()
    {
        // The flag makes death get sent only once. It is never cleared here, so a respawn needs a
        // new controller. A body the server has already killed reports no death of its own.
        if (!m_LocalDie && !Body.IsDead)
        {
            SlitherBody body = this.Body;
            if (InGameSceneMP.Inst.OverlapBorder(body))
            {
                // A killer of 0 marks a death at the border.
                Die(0);
            }
            else
            {
                uint killer = InGameSceneMP.Inst.OverlapAnyOtherSlitherBody(body);
                if (killer != 0)
                {
                    Die(killer);
                }
            }
        }
    }

    void Die(uint killer)
    {
        CmdDie die = new CmdDie();
        die.killer = killer;
        GameNetManager.Inst.Send(die);
        Body.Die();
        m_LocalDie = true;
        Debug.Log("Die");
    }

    public override bool GetAccelarating()
    {
        // Acceleration also needs the score above the base score; e.g. IntScore 500, scale 10 and
        // base 40 give 50 > 40, so it is allowed.
        return Slither.IntScore / InGameSceneMP.Inst.m_ScoreScale > m_SlitherPlayerMP.m_BaseScore && base.GetAccelarating();
    }
}
