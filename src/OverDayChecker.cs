/*
 * Polls on a timer every m_Interval seconds from Start. Once today's stamp is more than
 * m_Threshold past the player's server stamp, it refreshes the lobby's over-day info and stops
 * polling.
 */
using UnityEngine;

public class OverDayChecker : MonoBehaviour
{
  public float m_Interval = 5f;
  public int m_Threshold = 3;

  public static OverDayChecker Inst;

  private void Awake()
  {
    Inst = this;
  }

  private void Start()
  {
    StartTimer();
  }

  private void CheckOverDay()
  {
    var info = LocalPlayerDatabase.PlayerInfo;
    if (info != null && UtcTimeStamp.m_TodayStamp > (info.serverOverDayTimeStamp + m_Threshold))
    {
      GameLobbyUI.Inst.RefreshOverDayInfo();

      CancelInvoke("CheckOverDay");
    }
  }

  public void StartTimer()
  {
    InvokeRepeating("CheckOverDay", 0, m_Interval);
  }
}
