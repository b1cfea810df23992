/*
 * Measures and reports network latency during a match. A ping loop alternates between SendPing,
 * which stamps the send time, and OnPong, which records the round trip and schedules the next
 * send. When in-game reporting is enabled, PingLength samples are buffered periodically. On death
 * or game over they are flushed as analytics events, together with an OS-level ping to the game
 * host that is read back three seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;



public class InGameReport : GameNetBehaviour
{
    public float m_PingInterval = 1.0f;
    public float m_NetworkStatusInterval = 120f;

    List<int> NetworkStatus_ = new List<int>();

    public static InGameReport Inst;
    
    void Awake()
    {
        Inst = this;
        base.Awake();
    }

    void Start ()
    {
        // The ping loop starts regardless of the reporting setting, so PingLength stays current
        // even when no reports are sent.
        SendPing();


        if (LocalPlayerDatabase.Settings.enableInGameReport)
        {
            InvokeRepeating("SystemPingTimer", 1f, m_PingInterval);
            // Samples are taken every m_NetworkStatusInterval seconds, 120 by default, after a
            // one-second delay. The buffer keeps growing until a death or game-over report clears
            // it.
            InvokeRepeating("RecordNetworkStatus", 1f, m_NetworkStatusInterval);
        }
    }

    public override void OnPong(GameMessages.RpcPong rpc)
    {
        isWaitingPong_ = false;
        // The round trip is measured from the timestamp stored by SendPing. The next ping is only
        // scheduled here, so it waits for this pong plus m_PingInterval.
        PingLenght_ = (int)(MathUtility.timestamp - lastTimestamp_);
        Invoke("SendPing", m_PingInterval);
    }

    public override void OnGameOver(GameMessages.RpcGameOver rpc)
    {
        if (LocalPlayerDatabase.Settings.enableInGameReport)
        {
            // A final sample is recorded before flushing, so the report includes the state at the
            // end of the match; ReportNetworkStatus then empties the buffer.
            RecordNetworkStatus();
            ReportNetworkStatus();
            RecordSystemPing();
            ReportSwipeInputType();
        }
    }

    public void OnDead()
    {
        if (LocalPlayerDatabase.Settings.enableInGameReport)
        {
            RecordNetworkStatus();
            ReportNetworkStatus();
            RecordSystemPing();
        }
    }

    public override void OnReConnected()
    {
        // Cancelling first keeps a SendPing already scheduled from running alongside the new one.
        // Clearing the waiting flag stops PingLength from counting the gap before reconnection as
        // latency.
        isWaitingPong_ = false;
        CancelInvoke("SendPing");
        Invoke("SendPing", m_PingInterval);
    }

    void SendPing()
    {
        var ping = new GameMessages.CmdPing();
        ping.i = 0;
        lastTimestamp_ = MathUtility.timestamp;
        isWaitingPong_ = true;
        GameNetManager.Inst.Send(ping);
    }

    void RecordNetworkStatus()
    {
        NetworkStatus_.Add(PingLength);
    }
    
    void ReportNetworkStatus()
    {
        NetworkReachability reachability = Application.internetReachability;
        for (int i = 0; i < NetworkStatus_.Count; i++)
        {
            // Values are bucketed: 100 and above round down to a hundred, 1 to 99 round down to a
            // ten, and anything over 1000 is then capped. For example, 347 becomes 300, 57 becomes
            // 50, and 1234 becomes 1200 and then 1000. Zero and negative values pass through
            // unchanged.
            int roundedValue = NetworkStatus_[i];
            if (roundedValue > 0)
            {
                if (roundedValue >= 100)
                {
                    roundedValue -= roundedValue % 100;
                }
                else
                {
                    roundedValue -= roundedValue % 10;
                }
            }
            if (roundedValue > 1000) roundedValue = 1000;
            DCEvent.onEvent("NetDelay(PingGame)", roundedValue.ToString());
            DCEvent.onEvent("NetDelay(PingGame)_" + GameNetManager.Inst.Host, roundedValue.ToString());
            if (reachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                DCEvent.onEvent("NetDelay_Wifi(PingGame)", roundedValue.ToString());
            }
            else if (reachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                DCEvent.onEvent("NetDelay_4G(PingGame)", roundedValue.ToString());
            }
        }

        NetworkStatus_.Clear();
    }

    void ReportSwipeInputType()
    {
        DCEvent.onEvent("SwiptInputType", GameSettings.Inst.SwiperType.ToString());
        LocalPlayerDatabase.ReportEvent(GameMessages.Event.SWIPE_INPUT_TYPE, GameSettings.Inst.SwiperType.ToString(), string.Empty);
    }
    

    Ping systemPing_;
    void RecordSystemPing()
    {
        // systemPing_ is also replaced by SystemPingTimer, so ReportSystemPing reads whichever
        // ping was started last.
        systemPing_ = new Ping(GameNetManager.Inst.Host);
        Invoke("ReportSystemPing", 3f);
    }

    void ReportSystemPing()
    {
        // Stays -1 and is reported as -1 when the ping has not completed within the wait.
        // Completed times use the same bucketing as ReportNetworkStatus but have no 1000 cap.
        int pingTime = -1;
        if (systemPing_ != null && systemPing_.isDone)
        {
            pingTime = systemPing_.time;
        }

        if (pingTime > 0)
        {
            if (pingTime >= 100)
            {
                pingTime -= pingTime % 100;
            }
            else
            {
                pingTime -= pingTime % 10;
            }
        }

        DCEvent.onEvent("NetDelay", pingTime.ToString());
        DCEvent.onEvent("NetDelay_" + GameNetManager.Inst.Host, pingTime.ToString());
        NetworkReachability reachability = Application.internetReachability;
        if (reachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            DCEvent.onEvent("NetDelay_Wifi", pingTime.ToString());
        }
        else if (reachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            DCEvent.onEvent("NetDelay_4G", pingTime.ToString());
        }
    }

    int systemPingLength_;
    void SystemPingTimer()
    {
        // Only runs while the debug info display is shown and a host is known. Each tick reads the
        // ping started on the previous tick, so SystemPingLength lags by one m_PingInterval and
        // becomes -1 when that ping had not finished.
        if (GameNetManager.Inst.Host == null || GameNetManager.Inst.Host.Length == 0 || !DebugInfoUI.show)
            return;
        if (systemPing_ != null && systemPing_.isDone)
        {
            systemPingLength_ = systemPing_.time;
        }
        else
        {
            systemPingLength_ = -1;
        }

        systemPing_ = new Ping(GameNetManager.Inst.Host);
    }

    int PingLenght_ = 0;
    bool isWaitingPong_ = false;
    long lastTimestamp_ = 0;
    public int PingLength
    {
        get
        {
            // While a pong is outstanding, the time elapsed since sending acts as a lower bound,
            // so a stalled connection shows rising latency. For example, a last pong of 80 with
            // 250 elapsed gives 250.
            if (isWaitingPong_)
            {
                long ms = MathUtility.timestamp - lastTimestamp_;
                return (int)(ms > PingLenght_ ? ms : PingLenght_);
            }
            else
            {
                return PingLenght_;
            }
        }
    }

    public int SystemPingLength
    {
        get
        {
            return systemPingLength_;
        }
    }
}
