/*
 * Runs a single-player match: it keeps the list of live slithers, reranks them by score on a
 * timer, and sends a ranking message and a minimap message through GameNetManager.LocalRpc.
 * Collision checks take a slither's head, optionally pushed forward, and test it against the head
 * points of the other bodies and against a circular border whose center and radius come from
 * m_Border and m_Radius. Beans get IDs from a running counter and are handed to BeanManager. Beans
 * dropped by a dead slither also carry a score value, kept in a dictionary until they are removed
 * or all beans are destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InGameSceneSP : InGameScene
{
  /// <summary>
  /// Its position is the map center and its local scale equals the radius; it is hidden when the
  /// radius is 0.01 or less.
  /// </summary>
  public Transform m_Border;

  public float m_Radius = 50f;
  public float m_MiniMapSyncInterval = 1f;
  public int m_MiniMapSyncCount = 10;
  public float m_RankSyncInterval = 1f;
  public int m_RankSyncCount = 10;

  /// <summary>
  /// GameTime counts down from this value, starting at m_TimeLimitBeginTime, and goes negative once
  /// the limit has passed.
  /// </summary>
  public float m_TimeLimit = 0;

  /// <summary>
  /// In OverlapSlitherBody, the last m_HeadTestEnd points of a body are skipped. A hit on one of
  /// the first m_HeadTestStart points counts only when the tester is narrower than that body.
  /// </summary>
  public int m_HeadTestStart = 2;
  public int m_HeadTestEnd = 2;

  public float m_DieScoreBase = 250;
  public float m_DieScorePercent = 0.6f;
  public float m_DieScoreCountRatio = 2.5f;
  public float m_DieScoreVisualScale = 0.5f;
  public float m_DieScoreRandValueMin = 0.8f;
  public float m_DieScoreRandValueMax = 1.2f;
  public float m_DieScoreRandOffset = 0.7f;

  public float m_AccelarateScoreLost = 0.3f;
  public float m_AccelarateScoreInterval = 0.3f;
  public float m_AccelarateScoreRatio = 2f;

  private List<SlitherSP> m_SlitherList = new List<SlitherSP>();
  /// <summary>
  /// Maps a bean ID to the score value of a bean dropped by a dead slither. Entries leave through
  /// RemoveBeanFromeSlither or DestroyAllBean.
  /// </summary>
  private Dictionary<uint, float> m_BeanIDMapFromSlitherValueDict = new Dictionary<uint, float>();

  private GameMessages.RpcMiniMapSync mMiniMapInfo = new GameMessages.RpcMiniMapSync();
  private GameMessages.RpcRankSync mRankInfo = new GameMessages.RpcRankSync();

  /// <summary>
  /// Pre-incremented in GenerateBean, so the first ID handed out is 1.
  /// </summary>
  private uint m_BeanIDCounter;
  private int m_TotalKillCount;
  private float m_TimeLimitBeginTime;

  public static InGameSceneSP Inst;

  private void Awake()
  {
    // Inst is set before the login check, so it is set even when the scene redirects.
    Inst = this;

    // Without login info the "Loading" scene is loaded and all setup here is skipped, base.Awake
    // included.
    if (LocalPlayerDatabase.LoginInfo == null)
    {
      UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
    }
    else
    {
      m_TimeLimitBeginTime = Time.time;

      GameSettings.Inst.ReLoadLocalResources();

      // The center sits at (radius, radius), so with the default of 50 the circle is centered at
      // (50, 50) and just touches both axes.
      SetBorderRadius(m_Radius, new Vector2(m_Radius, m_Radius));

      // A zero or negative interval disables the periodic update, as InvokeRepeating needs a
      // positive rate.
      if (m_RankSyncInterval > 0)
      {
        InvokeRepeating("UpdateRank", 0.5f, m_RankSyncInterval);
      }
      if (m_MiniMapSyncInterval > 0)
      {
        InvokeRepeating("UpdateMiniMap", 1f, m_MiniMapSyncInterval);
      }

      base.Awake();
    }
  }

  private void UpdateRank()
  {
    // Sorts by score, highest first. List.Sort is not stable, so tied slithers may swap places
    // between updates.
    m_SlitherList.Sort((a, b) =>
    {
      return b.IntScore.CompareTo(a.IntScore);
    });

    for (int i = 0; i < m_SlitherList.Count; i++)
    {
      // Ranks are 1-based.
      m_SlitherList[i].SetRank(i + 1);
    }

    // With 25 slithers and a sync count of 10, 10 entries are sent while totalPlayerNum stays 25.
    var rankSize = Mathf.Min(m_SlitherList.Count, m_RankSyncCount);

    mRankInfo.totalPlayerNum = m_SlitherList.Count;

    // The message object and its array are reused across calls, and the array is reallocated only
    // when the entry count changes.
    if (mRankInfo.topRanks == null || mRankInfo.topRanks.Length != rankSize)
    {
      mRankInfo.topRanks = ArrayUtility.Create<GameMessages.RankInfo>(rankSize);
    }

    for (int i = 0; i < rankSize; i++)
    {
      mRankInfo.topRanks[i].id = m_SlitherList[i].Id;
      mRankInfo.topRanks[i].score = m_SlitherList[i].IntScore;
    }

    GameNetManager.Inst.LocalRpc(mRankInfo);
  }

  private void UpdateMiniMap()
  {
    // Takes the first entries in list order, which is the order left by the last UpdateRank sort.
    var size = Mathf.Min(m_SlitherList.Count, m_MiniMapSyncCount);

    if (mMiniMapInfo.slithers == null || mMiniMapInfo.slithers.Length != size)
    {
      mMiniMapInfo.slithers = ArrayUtility.Create<GameMessages.MiniSlitherInfo>(size);
    }

    for (int i = 0; i < size; i++)
    {
      mMiniMapInfo.slithers[i].id = m_SlitherList[i].Id;
      // HeadPoints[0] is used as the head position.
      mMiniMapInfo.slithers[i].head = m_SlitherList[i].HeadPoints[0];
    }

    GameNetManager.Inst.LocalRpc(mMiniMapInfo);
  }

  public void SetBorderRadius(float radius, Vector2 position)
  {
    m_Radius = radius;
    if (radius <= 0.01f)
    {
      m_Border.gameObject.SetActive(false);
    }
    else
    {
      m_Border.gameObject.SetActive(true);
      m_Border.transform.position = position;
      m_Border.localScale = Vector3.one * radius;
    }
  }

  public void ResetTimeLimit(float aTimeLimit)
  {
    m_TimeLimit = aTimeLimit;
    // Restarts the countdown from now with the new limit.
    m_TimeLimitBeginTime = Time.time;
  }

  public override uint OverlapAnyOtherSlitherBody(SlitherBody aTester, float aTestFront = 0)
  {
    // The probe point is the head position moved aTestFront units along the head's up axis.
    var headPos = (Vector2)aTester.m_Head.position + (Vector2)aTester.m_Head.up * aTestFront;

    for (int i = 0; i < m_SlitherList.Count; i++)
    {
      var body = m_SlitherList[i].Body;

      // Skips the tester's own body and any dead body.
      if (body == aTester || body.IsDead)
      {
        continue;
      }

      // A cheap bounds test rules a body out before the per-point distance loop runs.
      var inBounds = body.Bounds.Contains(headPos);

      if (!inBounds)
      {
        continue;
      }

      var overlap = OverlapSlitherBody(headPos, aTester.Width, body);

      if (overlap)
      {
        return m_SlitherList[i].Id;
      }
    }
    // 0 signals that no other body was hit.
    return 0;
  }

  public override bool OverlapBorder(SlitherBody aTester, float aTestFront = 0)
  {
    // Below 0.01 there is no border, so nothing can hit it.
    if (m_Radius < 0.01f)
    {
      return false;
    }

    var headPos = (Vector2)aTester.m_Head.position + (Vector2)aTester.m_Head.up * aTestFront;

    // The head's center distance is padded by Width × (threshold − 0.5). With width 2 and
    // threshold 0.8 the pad is 0.6, so for radius 50 a hit starts at a center distance of 49.4.
    var dist = Vector3.Distance(headPos, m_Border.transform.position) + aTester.Width * (m_CollisionThreshold - 0.5f);
    if (dist >= m_Radius)
    {
      return true;
    }
    return false;
  }

  private bool OverlapSlitherBody(Vector2 headPos, float headWidth, SlitherBody aTestBody)
  {
    // Contact happens when the squared distance falls below the squared threshold-scaled mean
    // width. For widths 1 and 2 with threshold 0.8 the limit is 1.2, so the squared distance is
    // compared to 1.44.
    var aveWidth = (aTestBody.Width + headWidth) * 0.5f * m_CollisionThreshold;
    var ssWidth = aveWidth * aveWidth;
    var points = aTestBody.HeadPoints;

    for (int i = 0; i < points.Count - m_HeadTestEnd; i++)
    {
      var distSS = (points[i] - headPos).sqrMagnitude;

      if (distSS < ssWidth)
      {
        if (i < m_HeadTestStart)
        {
          // A hit near the other slither's head counts against the tester only when the tester is
          // thinner; with equal widths it is not a hit.
          return headWidth < aTestBody.Width;
        }
        return true;
      }
    }

    return false;
  }

  public void GenerateRandomBeans(int num, float valueMin, float valueMax, float rand)
  {
    if (m_Radius < 0.01f)
    {
      return;
    }

    var borderCenter = (Vector2)m_Border.transform.position;
    // Using (R − 1)² keeps every bean at least one unit inside the border.
    var deltaRadius = (m_Radius - 1) * (m_Radius - 1);
    var count = 0;

    // The spread given to GaussianRandom2D grows with the square root of the radius; for R = 100
    // and rand = 2 it is 20.
    var delta = Mathf.Sqrt(m_Radius) * rand;

    // Samples that fall outside are thrown away and drawn again, so the loop runs until num beans
    // have been placed.
    while (count < num)
    {
      var offset = MathUtility.GaussianRandom2D(delta);

      if (offset.sqrMagnitude < deltaRadius)
      {
        GenerateBean(offset + borderCenter, UnityEngine.Random.Range(valueMin, valueMax));
        count++;
      }
    }
  }

  public void GenerateBeansFromShape(ShapeSampler sampler, float valueMin, float valueMax, bool useHeadPos)
  {
    var offset = sampler.Sample();

    for (int i = 0; i < offset.Count; i++)
    {
      var pos = (Vector3)offset[i];

      // With useHeadPos, offsets are read in the player head's axes: x is right, y is up and z is
      // forward. This needs PlayerController.Inst. Without it they are world positions.
      if (useHeadPos)
      {
        var tran = PlayerController.Inst.Body.m_Head;
        pos = tran.position + pos.x * tran.right + pos.y * tran.up + pos.z * tran.forward;
      }

      // The z component is dropped when the Vector3 is passed as a Vector2.
      GenerateBean(pos, UnityEngine.Random.Range(valueMin, valueMax));
    }
  }

  public uint GenerateBean(Vector2 pos, float value)
  {
    var info = new GameMessages.BeanInfo();
    info.id = ++m_BeanIDCounter;
    info.pos = pos;
    info.value = value;

    BeanManager.Inst.AddBean(info);

    return info.id;
  }

  public void GenerateBeansFromSlither(SlitherSP slither)
  {
    // For width 1, 20 points and ratio 2.5: count is 50 and step is 2.5. The value per bean is
    // (250 + score 1000 × 0.6) / (50 × m_ScoreScale), which gives 1.7 for a scale of 10.
    int count = (int)(slither.Width * slither.HeadPoints.Count * m_DieScoreCountRatio);
    float step = (float)count / slither.HeadPoints.Count;
    float value = (m_DieScoreBase + slither.IntScore * m_DieScorePercent) / (count * m_ScoreScale);
    float carry = 0;

    for (int i = 0; i < slither.HeadPoints.Count; i++)
    {
      var num = step + carry;
      var intNum = (int)num;
      // The carry spreads the fractional step over the points. With step 2.5 the points get 2, 3,
      // 2, 3 … beans, for a total of 50.
      carry = num - intNum;

      for (int j = 0; j < intNum; j++)
      {
        // Scatters each bean within a circle of radius width × 0.5 × m_DieScoreRandOffset around
        // the body point.
        var offset = UnityEngine.Random.insideUnitCircle * slither.Width * 0.5f * m_DieScoreRandOffset;
        var factor = UnityEngine.Random.Range(m_DieScoreRandValueMin, m_DieScoreRandValueMax);

        // The bean's own value, m_DieScoreVisualScale × width, is kept apart from its score value.
        // The score value is stored in the dictionary and scaled by a random factor between
        // m_DieScoreRandValueMin and m_DieScoreRandValueMax.
        var id = GenerateBean(slither.HeadPoints[i] + offset, m_DieScoreVisualScale * slither.Width);
        m_BeanIDMapFromSlitherValueDict[id] = value * factor;

        // Tags the bean with the dead slither's skin.
        SetBeanFromSlither(id, slither.Body.m_SkinID);
      }
    }
  }

  public bool GetBeanFromeSlitherValue(uint id, out float value)
  {
    return m_BeanIDMapFromSlitherValueDict.TryGetValue(id, out value);
  }

  public bool RemoveBeanFromeSlither(uint id)
  {
    return m_BeanIDMapFromSlitherValueDict.Remove(id);
  }

  public void SetBeanFromSlither(uint id, int skinID)
  {
    var info = new GameMessages.BeanFromSlitherInfo();
    info.beanIDs = new uint[] { id };
    info.skinID = skinID;
    BeanManager.Inst.UpdateBean(info);
  }

  public void AddSlither(SlitherSP sp)
  {
    m_SlitherList.Add(sp);
  }

  public void RemoveSlither(SlitherSP sp)
  {
    m_SlitherList.Remove(sp);
  }

  public int GetTotalKill(uint id)
  {
    // Total kills are tracked only for the local slither; any other ID gets −1.
    if (id != LocalSlitherId)
    {
      return -1;
    }

    return m_TotalKillCount;
  }

  public void IncrementTotalKill(uint id)
  {
    if (id == LocalSlitherId)
    {
      m_TotalKillCount++;
    }
  }

  public override List<Slither> Slithers
  {
    get
    {
      return UpdateCacheSlithers(m_SlitherList);
    }
  }

  /// <summary>
  /// Linear search that returns the first slither with that name, or null.
  /// </summary>
  public override Slither FindSlither(string name)
  {
    for (int i = 0; i < m_SlitherList.Count; i++)
    {
      if (m_SlitherList[i].Name == name)
      {
        return m_SlitherList[i];
      }
    }
    return null;
  }

  public override Slither FindSlither(uint id)
  {
    for (int i = 0; i < m_SlitherList.Count; i++)
    {
      if (m_SlitherList[i].Id == id)
      {
        return m_SlitherList[i];
      }
    }
    return null;
  }

  public override void DestroyAllBean()
  {
    BeanManager.Inst.Clear();
    m_BeanIDMapFromSlitherValueDict.Clear();
  }

  public override void DestroyAllSlithers()
  {
    // Walks backward so that RemoveAt does not shift entries not yet visited.
    for (int i = m_SlitherList.Count - 1; i >= 0; i--)
    {
      UnityEngine.Object.Destroy(m_SlitherList[i].gameObject);
      m_SlitherList.RemoveAt(i);
    }
  }

  public override float MapRadius
  {
    get
    {
      return m_Radius;
    }
  }

  public override float GameTime
  {
    get
    {
      // Remaining seconds. With m_TimeLimit at 0 this is negative right after start.
      return m_TimeLimit - (Time.time - m_TimeLimitBeginTime);
    }
  }

  public override Vector2 MapCenter
  {
    get
    {
      return m_Border.transform.position;
    }
  }

  public override uint LocalSlitherId
  {
    get
    {
      // Returns 0 when no player controller exists.
      if (PlayerController.Inst != null)
      {
        return PlayerController.Inst.Slither.Id;
      }
      return 0;
    }
  }

  public override Slither LocalSlither
  {
    get
    {
      if (PlayerController.Inst != null)
      {
        return PlayerController.Inst.Slither;
      }
      return null;
    }
  }
}
