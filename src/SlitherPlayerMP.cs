/*
 * Drives a networked slither that switches between applying server messages and simulating its own
 * body. The first body message runs InitialSync, which builds m_ClientPoints from the received
 * points and the current score, then enters FromLocal, or FromServer when m_ForceSyncFromServer is
 * set. In FromLocal, Update steps the head forward at a fixed distance, pulls each point toward
 * the one ahead, thins the points into m_ServerPoints for rendering and eats nearby beans. A gap
 * in head messages above m_ForceSyncThreshold drops to FromServer. There the base Sync applies
 * messages until they have arrived steadily for m_ForceSyncDuration, and a fresh InitialSync then
 * resumes local simulation.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlitherPlayerMP : SlitherMP
{
  public enum SyncStateType
  {
    Initialize,
    FromServer,
    FromLocal,
  }

  public float m_BaseScore = 0.2f;
  public float m_PhysicsTimeStep = 0.1f;

  public float m_ForceSyncThreshold = 0.2f;
  public float m_ForceSyncDuration = 2.0f;
  public bool m_ForceSyncFromServer = false;

  public int m_ServerPointInterval = 2;

  /// <summary>
  /// In UpdateCollision, x scales the half width, y adds a fixed margin and z is the eating cone's
  /// full angle in degrees.
  /// </summary>
  public Vector3 m_DevourParams = new Vector3(2.5f, 0.3f, 90.0f);

  /// <summary>
  /// Maps score ÷ scale to the fraction each point moves toward its predecessor per step. The same
  /// value divides the segment length.
  /// </summary>
  public AnimationCurve m_FrameStepCurve;

  private SlitherController m_Controller;

  /// <summary>
  /// Client points are the full-resolution simulated body. Server points keep every
  /// m_ServerPointInterval-th point plus the tail.
  /// </summary>
  private List<Vector2> m_ClientPoints = new List<Vector2>();
  private List<Vector2> m_ServerPoints = new List<Vector2>();

  private GameMessages.SlitherBodyInfo m_ReceivedBodyInfo;
  private GameMessages.SlitherPlayerInfo m_ReceivedPlayerInfo;

  private float m_LastUpdateTime;
  private float m_LastSyncTime;
  private float m_LastReceivedTime;
  private float m_FirstReceivedTime;
  private float m_Width;
  private float m_Length;
  private float m_OldInterpolation;
  private bool m_NeedForceSync = false;

  private SyncStateType m_SyncState = SyncStateType.Initialize;

  private void Awake()
  {
    m_Controller = GetComponent<SlitherController>();

    base.Awake();
  }

  private void Start()
  {
    m_LastReceivedTime = Time.realtimeSinceStartup;
    m_FirstReceivedTime = Time.realtimeSinceStartup;
    // Saves the inspector value. Update restores it each frame and sets it to 0 only while the
    // body is simulated locally.
    m_OldInterpolation = m_Body.m_AngularInterpolation;
  }

  private void Update()
  {
    if (!m_Body.IsDead && !InGameScene.Inst.m_IsShowTitle)
    {
      var duration = Time.realtimeSinceStartup - m_LastReceivedTime;

      m_Body.m_AngularInterpolation = m_OldInterpolation;

      switch (m_SyncState)
      {
        case SyncStateType.FromLocal:
          {
            // Local simulation goes on only while head messages arrive within the threshold and
            // Sync has flagged no gap.
            if (duration < m_ForceSyncThreshold && !m_NeedForceSync)
            {
              m_Body.m_AngularInterpolation = 0;
              UpdateBodyPoints();
              UpdateCollision();
            }
            else
            {
              m_NeedForceSync = false;
              m_SyncState = SyncStateType.FromServer;
              m_FirstReceivedTime = Time.realtimeSinceStartup;

              Debug.Log(m_SyncState);
            }
            break;
          }
        case SyncStateType.FromServer:
          {
            if (!m_ForceSyncFromServer)
            {
              if (duration >= m_ForceSyncThreshold)
              {
                // Any gap at or above the threshold restarts the steady window. With 0.2 s and 2
                // s, messages must arrive no more than 0.2 s apart for 2 s in a row.
                m_FirstReceivedTime = Time.realtimeSinceStartup;
              }

              if (Time.realtimeSinceStartup - m_FirstReceivedTime > m_ForceSyncDuration)
              {
                // Rebuilds the body from the latest received data before local simulation resumes.
                InitialSync();
                m_SyncState = SyncStateType.FromLocal;
                m_NeedForceSync = false;
                // Resetting the clock keeps UpdateBodyPoints from catching up on time spent in
                // FromServer.
                m_LastUpdateTime = Time.time;

                m_FirstReceivedTime = Time.realtimeSinceStartup;
                Debug.Log(m_SyncState);
              }
            }
            break;
          }
      }
    }
  }

  private void UpdateBodyPoints()
  {
    bool moved = false;

    var velocity = m_Body.TargetSpeed;
    var delta = Time.time - m_LastUpdateTime;
    // One step covers m_PhysicsTimeStep × normal speed units. For 0.1 and 5 that is 0.5 units,
    // which takes 0.05 s at speed 10.
    var duration = m_PhysicsTimeStep * m_Controller.m_LinearSpeedNormal / velocity.magnitude;

    if (delta > duration)
    {
      // Runs whole steps only. The clock advances by roundCount × duration rather than to
      // Time.time, so a remainder carries over: a delta of 0.12 with 0.05 s steps runs 2 steps and
      // keeps 0.02 s.
      var count = delta / duration;
      var roundCount = Mathf.FloorToInt(count);

      for (int i = 0; i < roundCount; i++)
      {
        // Trailing points follow first, so each step they move toward where the points ahead were
        // before this step's head advance.
        UpdateBodyPointsFrame();

        m_ClientPoints[0] += duration * velocity;

        moved = true;
      }

      m_LastUpdateTime += roundCount * duration;
    }

    // Points are regenerated and the body is re-rendered only when at least one step ran.
    if (moved)
    {
      UpdateServerPoints();

      m_Body.SetHead(m_Width, m_Length, m_ServerPoints[0], velocity, m_Body.m_SkinID, m_Body.IsAccelarating, m_HeadInfo.turbo);
      m_Body.SetBody(m_ServerPoints);
    }
  }

  private void UpdateBodyPointsFrame()
  {
    // A factor of 1 puts each point onto the one ahead of it; 0.5 moves it halfway.
    var frameFactor = m_FrameStepCurve.Evaluate(m_ReceivedPlayerInfo.score / InGameSceneMP.Inst.m_ScoreScale);

    // Goes from the tail forward, so each point moves toward its predecessor's position from
    // before this step.
    for (int i = m_ClientPoints.Count - 1; i >= 1; i--)
    {
      var p1 = m_ClientPoints[i];
      var p0 = m_ClientPoints[i - 1];

      var offset = p0 - p1;

      p1 += offset * frameFactor;
      m_ClientPoints[i] = p1;
    }
  }

  private int CalculatePointCount()
  {
    // For length 10 and segment 0.5 the count is 20.
    return Mathf.CeilToInt(m_Length / SegmentLength());
  }

  private float SegmentLength()
  {
    var frameFactor = m_FrameStepCurve.Evaluate(m_ReceivedPlayerInfo.score / InGameSceneMP.Inst.m_ScoreScale);

    // Step distance divided by the frame factor, with 0.01 as the lower bound. With normal speed
    // 5, step 0.1 and factor 0.5 the segment is 1.0.
    return Mathf.Max(m_Controller.m_LinearSpeedNormal * m_PhysicsTimeStep / frameFactor, 0.01f);
  }

  private void InitialSync()
  {
    // Reads m_HeadInfo and m_ReceivedPlayerInfo, so a head Sync carrying player info has to come
    // before the first body message.
    MathUtility.SampleCurve(m_ClientPoints, m_ReceivedBodyInfo.points, SegmentLength(), m_HeadInfo.length);

    UpdatePointCount(m_ReceivedPlayerInfo.score / InGameSceneMP.Inst.m_ScoreScale);
    UpdateServerPoints();

    m_Body.SetHead(m_Width, m_Length, m_ServerPoints[0], m_HeadInfo.speed, m_ReceivedPlayerInfo.skinID, m_HeadInfo.accelarating, m_HeadInfo.turbo);
    m_Body.SetBody(m_ServerPoints);
  }

  private void UpdatePointCount(float factor)
  {
    m_Width = InGameSceneMP.Inst.m_ScoreToWidth.Evaluate(factor);
    m_Length = InGameSceneMP.Inst.m_ScoreToLength.Evaluate(factor);

    var count = CalculatePointCount();
    // Needs at least two client points to get the tail direction.
    var tail = m_ClientPoints[m_ClientPoints.Count - 1];
    var tailDirection = tail - m_ClientPoints[m_ClientPoints.Count - 2];

    while (m_ClientPoints.Count < count)
    {
      // New points step outward by 1% of the last segment each. With tail (0,0) and previous point
      // (1,0) they land at (−0.01,0), (−0.02,0) and so on.
      tail += tailDirection * 0.01f;
      m_ClientPoints.Add(tail);
    }

    // Extra points are dropped from the tail.
    while (m_ClientPoints.Count > count)
    {
      m_ClientPoints.RemoveAt(m_ClientPoints.Count - 1);
    }
  }

  private void UpdateServerPoints()
  {
    m_ServerPoints.Clear();

    int i = 0;
    while (i < m_ClientPoints.Count)
    {
      m_ServerPoints.Add(m_ClientPoints[i]);
      i += m_ServerPointInterval;
    }

    // The tail is added when the stride missed it. With 7 points and interval 2 the indices are 0,
    // 2, 4, 6; with 8 points, index 7 is appended after 6.
    if (i - m_ServerPointInterval != m_ClientPoints.Count - 1)
    {
      m_ServerPoints.Add(m_ClientPoints[m_ClientPoints.Count - 1]);
    }
  }

  private void UpdateCollision()
  {
    // For width 2 with the defaults, the radius is 2 × 0.5 × 2.5 + 0.3 = 2.8, and a 90° cone gives
    // a front limit of cos 45° ≈ 0.707.
    var testRadius = m_Width * 0.5f * m_DevourParams.x + m_DevourParams.y;
    var testFront = Mathf.Cos(Mathf.Deg2Rad * m_DevourParams.z * 0.5f);

    Vector3 pos = m_Body.m_Head.position;
    var beans = BeanManager.Inst.FindOverlapBeans(pos, m_Body.m_Head.up, testRadius, testFront);

    for (int i = 0; i < beans.Count; i++)
    {
      var info = beans[i].info;
      BeanManager.Inst.DevoureBean(info.id, m_Body, false);
    }
  }

  public override void Sync(GameMessages.SlitherHeadInfo headInfo, GameMessages.SlitherPlayerInfo playerInfo = null)
  {
    switch (m_SyncState)
    {
      case SyncStateType.FromServer:
        base.Sync(headInfo);
        break;
      case SyncStateType.FromLocal:
        {
          // In FromLocal a score change resizes the simulated body. The check compares against the
          // previous player info before it is replaced below.
          if (m_ReceivedPlayerInfo.score != playerInfo.score)
          {
            UpdatePointCount(playerInfo.score / InGameSceneMP.Inst.m_ScoreScale);
          }
          break;
        }
    }

    m_HeadInfo = headInfo;
    m_ReceivedPlayerInfo = playerInfo;

    // Before the first message the gap is measured from the time taken in Start. After that it is
    // the gap between this message and the previous one: at 5.0 s then 5.3 s with threshold 0.2, a
    // forced sync is flagged.
    m_LastSyncTime = m_LastSyncTime == 0 ? Time.realtimeSinceStartup : m_LastReceivedTime;
    m_LastReceivedTime = Time.realtimeSinceStartup;

    if (m_LastReceivedTime - m_LastSyncTime > m_ForceSyncThreshold)
    {
      m_NeedForceSync = true;
    }
  }

  public override void Sync(GameMessages.SlitherBodyInfo bodyInfo)
  {
    m_ReceivedBodyInfo = bodyInfo;

    switch (m_SyncState)
    {
      case SyncStateType.Initialize:
        {
          InitialSync();
          // The first body message sets the starting state.
          m_SyncState = m_ForceSyncFromServer ? SyncStateType.FromServer : SyncStateType.FromLocal;
          m_LastUpdateTime = Time.time;
          m_FirstReceivedTime = Time.realtimeSinceStartup;

          Debug.Log(m_SyncState);
          break;
        }
      case SyncStateType.FromServer:
        {
          base.Sync(bodyInfo);
          break;
        }
      case SyncStateType.FromLocal:
        {
          // Body messages are ignored for the shape here, but they are still stored above for the
          // next InitialSync.
          break;
        }
    }
  }

  public SyncStateType m_SyncStatePublic { get { return m_SyncState; } }

  public override float Width { get { return m_Width; } }

  public override float Length { get { return m_Length; } }

  public override float IntScore
  {
    get
    {
      // Returns the score from the last player info, or 0 before any has arrived.
      if (m_ReceivedPlayerInfo != null)
      {
        return m_ReceivedPlayerInfo.score;
      }
      return 0;
    }
  }

  public override int Rank
  {
    get
    {
      if (m_ReceivedPlayerInfo != null)
      {
        return m_ReceivedPlayerInfo.playerRank;
      }
      return 0;
    }
  }

  public override int KillCount
  {
    get
    {
      if (m_ReceivedPlayerInfo != null)
      {
        return m_ReceivedPlayerInfo.continueKillCount;
      }
      return 0;
    }
  }

  public override int GetTotalKill
  {
    get
    {
      if (m_ReceivedPlayerInfo != null)
      {
        return m_ReceivedPlayerInfo.totalKillCount;
      }
      return 0;
    }
  }

  private void OnDrawGizmosSelected()
  {
    if (Application.isPlaying && m_ReceivedBodyInfo != null)
    {
      Gizmos.color = Color.cyan;

      if (m_HeadInfo != null)
      {
        Gizmos.DrawWireSphere(m_HeadInfo.head, m_Width * 0.5f);
      }

      // Draws the received body points from index 1 onward; the head is drawn from the head info.
      for (int i = 1; i < m_ReceivedBodyInfo.points.Length; i++)
      {
        Gizmos.DrawWireSphere(m_ReceivedBodyInfo.points[i], m_Width * 0.5f);
      }
    }
  }
}
