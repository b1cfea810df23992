/*
 * Single-player snake simulation that owns the point list and feeds it to SlitherBody. Update
 * advances the head in fixed steps whose duration shrinks as speed grows, drags trailing points by
 * a score-dependent factor, and drains score while accelerating, dropping beans at the tail. It
 * then eats beans in a cone ahead of the head and checks collisions with the border and other
 * snakes. Score sets width and length through curves on InGameSceneSP, and point count follows
 * length, so AddScore and SubScore grow or trim the tail. Initialize must run before the first
 * Update because it fills the point list.
 */
using System.Collections.Generic;
using UnityEngine;
using Messages = GameMessages;

public class SlitherSP : Slither
{
    public float m_InitialScore = 0.2f;
    public float m_BaseScore = 0.2f;
    public AnimationCurve m_FrameStepCurve;
    public float m_PhysicsTimeStep = 0.1f;
    /// <summary>
    /// x scales half the width and y is added to give the eating radius; z is the full cone angle
    /// in degrees.
    /// </summary>
    public Vector3 m_DevourParams = new Vector3(2.5f, 0.3f, 90f);

    private SlitherController mController;

    private int mKillCount = 0;
    private int mRank = 0;
    private float mScore;
    private float mLength = 0f;
    private float mWidth = 0f;
    /// <summary>
    /// Time consumed by fixed steps so far; the remainder carries into the next frame.
    /// </summary>
    private float mLastUpdateTime;
    private float mLastGenerateBeanTime;

    private List<Vector2> mHeadPoints = new List<Vector2>();
    private bool mUpdateLevel = true;
    private int mLevel = 1;

    private uint mId;
    /// <summary>
    /// Ids start at 1, and UpdateCollision reads an overlap id of 0 as no snake.
    /// </summary>
    private static uint sIdGenerator = 0;

    void Awake()
    {
        // Fills m_Body, which everything below depends on.
        base.Awake();

        mController = GetComponent<SlitherController>();

        mId = ++sIdGenerator;
    }

    void Start()
    {
        mLastUpdateTime = Time.time;

        InGameSceneSP.Inst.AddSlither(this);
    }

    void OnDestroy()
    {
        InGameSceneSP.Inst.RemoveSlither(this);
    }

    void Update()
    {
		if (!m_Body.IsDead && !InGameScene.Inst.IsGameOver)
		{
            UpdateBodyPoints();
            UpdateCollision();
        }
    }

    /// <summary>
    /// 设置初始位置和方向
    /// </summary>
    public void Initialize(Vector2 position, Vector2 heading)
    {
        m_Body.m_Head.rotation = Quaternion.FromToRotation(Vector3.up, heading);
        m_Body.m_Head.position = position;

        // 初始化相关数值
        mScore = m_InitialScore;
        mWidth = InGameSceneSP.Inst.m_ScoreToWidth.Evaluate(mScore);
        mLength = InGameSceneSP.Inst.m_ScoreToLength.Evaluate(mScore);

        mHeadPoints.Clear();
        var count = CalculatePointCount();
        var step = SegmentLength();
        // Lays the points in a straight line behind the head, one segment apart; e.g. length 3 and
        // step 0.5 give six points at 0, 0.5 … 2.5 back.
        for (int i = 0; i < count; ++i)
        {
            var offset = i * step;
            var pos = position - offset * heading;
            mHeadPoints.Add(pos);
        }

        m_Body.SetHead(Width, Length, mHeadPoints[0], heading, m_Body.m_SkinID, false, false);
        m_Body.SetBody(mHeadPoints);

		if (string.IsNullOrEmpty(Name))
		{
			// A snake without a name gets a random entry from the name table.
			int i = UnityEngine.Random.Range(0, LocalResources.RandomNameTable.Count);
			Name = LocalResources.RandomNameTable[i].Name;
		}

		// The starting level is the first table row whose UpScore exceeds the scaled initial
		// score; if none does, mLevel stays 1.
		var score = m_InitialScore * InGameScene.Inst.m_ScoreScale;
		for (int i = 0; i < LocalResources.InGameLevelTable.Count; ++i)
		{
			var info = LocalResources.InGameLevelTable[i];
			if (score < info.UpScore)
			{
				mLevel = info.Level;
				break;
			}
		}
    }

    /// <summary>
    /// 更新身体位置
    /// </summary>
    private void UpdateBodyPoints()
    {
        bool isDirty = false;

        // 加速减分
        if (m_Body.IsAccelarating)
        {
            // Score drains continuously at ratio*lost/interval per second. A bean worth
            // m_AccelarateScoreLost drops at the tail once more than one interval has passed since
            // the last.
            float amount = InGameSceneSP.Inst.m_AccelarateScoreRatio * InGameSceneSP.Inst.m_AccelarateScoreLost / InGameSceneSP.Inst.m_AccelarateScoreInterval;
            SubScore(amount * Time.deltaTime);

            if(Time.time - mLastGenerateBeanTime > InGameSceneSP.Inst.m_AccelarateScoreInterval)
            {
                var beanId = InGameSceneSP.Inst.GenerateBean(mHeadPoints[mHeadPoints.Count - 1], InGameSceneSP.Inst.m_AccelarateScoreLost);
                InGameSceneSP.Inst.SetBeanFromSlither(beanId, m_Body.m_SkinID);

                mLastGenerateBeanTime = Time.time;
            }

            isDirty = true;
        }

        // 更新头部位置
        var currentHeading = m_Body.TargetSpeed;
        var delta = Time.time - mLastUpdateTime;
        // Step duration is inverse to speed, so each step moves
        // m_PhysicsTimeStep*m_LinearSpeedNormal units; e.g. 0.1 and 5 give 0.5 units, and at speed
        // 10 a step lasts 0.05 s. A zero heading makes the step infinite and the head stays put.
        var fixedTimeStep = m_PhysicsTimeStep * mController.m_LinearSpeedNormal / currentHeading.magnitude;
        if (delta > fixedTimeStep)
        {
            // Only whole steps run, and the leftover stays pending through mLastUpdateTime; e.g.
            // 0.23 s with 0.1 s steps runs two steps and carries 0.03.
            var multiFrame = delta / fixedTimeStep;
            var frames = Mathf.FloorToInt(multiFrame);
            for (int i = 0; i < frames; ++i)
            {
                UpdateBodyPointsFrame();
                mHeadPoints[0] += fixedTimeStep * currentHeading;

                isDirty = true;
            }
            mLastUpdateTime += frames * fixedTimeStep;
        }

        // 更新身体形状
        if (isDirty)
        {
            // The body is pushed only after a change, which also raises its resample flag.
            m_Body.SetHead(Width, Length, mHeadPoints[0], currentHeading.normalized, m_Body.m_SkinID, m_Body.IsAccelarating, false);
            m_Body.SetBody(mHeadPoints);
        }
    }

    /// <summary>
    /// 更新身体的每一帧，非头部
    /// </summary>
    private void UpdateBodyPointsFrame()
    {
        // 加帧插值系数(非等速推进)
        var factor = m_FrameStepCurve.Evaluate(mScore);
        // Each point moves factor of the way to its neighbour, tail first, so factor 1 shifts the
        // whole chain by one slot.
        for (var i = mHeadPoints.Count - 1; i >= 1; --i)
        {
            var current = mHeadPoints[i];
            var before = mHeadPoints[i-1];
            var delta = before - current;
            current = current + delta * factor;
            mHeadPoints[i] = current;
        }
    }

    private int CalculatePointCount()
    {
        // Rounds up so the chain spans at least mLength; e.g. length 3.2 and segment 1 give 4
        // points.
        return Mathf.CeilToInt(mLength / SegmentLength());
    }

    /// <summary>
    /// 等步长
    /// </summary>
    /// <returns></returns>
    private float SegmentLength()
    {
        // Head step distance divided by the follow factor, floored at 0.01; e.g. speed 5, step 0.1
        // and factor 0.5 give 1.0.
        var factor = m_FrameStepCurve.Evaluate(mScore);
        return Mathf.Max(mController.m_LinearSpeedNormal * m_PhysicsTimeStep / factor, 0.01f);
    }

    private void AddScore(float value)
    {
        mScore += value;
        mWidth = InGameSceneSP.Inst.m_ScoreToWidth.Evaluate(mScore);
        mLength = InGameSceneSP.Inst.m_ScoreToLength.Evaluate(mScore);

        var count = CalculatePointCount();
        var tail = mHeadPoints[mHeadPoints.Count - 1];
        var tailHead = tail - mHeadPoints[mHeadPoints.Count - 2];
        // New points stack just past the tail along the last segment, 1% of its length apart, and
        // spread out as the chain advances; this needs at least two points.
        while (mHeadPoints.Count < count)
        {
            tail = tail + tailHead * 0.01f;
            mHeadPoints.Add(tail);
        }

        mUpdateLevel = true;
    }

    private void SubScore(float value)
    {
        mScore -= value;
        // Score never drops below the initial score, so acceleration cannot shrink the snake past
        // its starting size.
        mScore = Mathf.Max(mScore, m_InitialScore);

        mWidth = InGameSceneSP.Inst.m_ScoreToWidth.Evaluate(mScore);
        mLength = InGameSceneSP.Inst.m_ScoreToLength.Evaluate(mScore);

        var count = CalculatePointCount();
        while (mHeadPoints.Count > count)
            mHeadPoints.RemoveAt(mHeadPoints.Count - 1);

		mUpdateLevel = true;
    }

    private void UpdateCollision()
    {
        // For example, width 1 with params (2.5, 0.3, 90) gives radius 1.55 and a 45-degree
        // half-angle, passed on as its cosine.
        var foodRadius = Width * 0.5f * m_DevourParams.x + m_DevourParams.y;
        var headCos = Mathf.Cos(Mathf.Deg2Rad * m_DevourParams.z * 0.5f);
        var headPosition = m_Body.m_Head.position;

        // devour beans
        var beans = BeanManager.Inst.FindOverlapBeans(headPosition, m_Body.m_Head.up, foodRadius, headCos);
        for (var i = 0; i < beans.Count; ++i)
        {
            float value = 0f;
            var beanInfo = beans[i].info;
            BeanManager.Inst.DevoureBean(beanInfo.id, m_Body, false);
            // A bean dropped by a snake carries its recorded value, which replaces the bean's own
            // value, and the record is then removed.
            if (!InGameSceneSP.Inst.GetBeanFromeSlitherValue(beanInfo.id, out value))
            {
                value = beanInfo.value;
            }
            else
            {
                InGameSceneSP.Inst.RemoveBeanFromeSlither(beanInfo.id);
            }

            AddScore(value);
        }

        var overlayBorder = InGameSceneSP.Inst.OverlapBorder(m_Body, 0f);
        var overlaySlitherId = InGameSceneSP.Inst.OverlapAnyOtherSlitherBody(m_Body, 0f);
        // Hitting a snake credits it with a kill and scatters this body as beans, while hitting
        // the border does neither. Either way this snake dies and is destroyed one second later.
        if (overlaySlitherId != 0 || overlayBorder)
        {
            if (overlaySlitherId != 0)
            {
                var killer = InGameSceneSP.Inst.FindSlither(overlaySlitherId).GetComponent<SlitherSP>();
                InGameSceneSP.Inst.IncrementTotalKill(killer.Id);
                killer.mKillCount++;

                InGameSceneSP.Inst.GenerateBeansFromSlither(this);

                LocalRpcKill(overlaySlitherId);
            }
            else
            {
                LocalRpcKill(0);
            }

            m_Body.Die();
            Object.Destroy(gameObject, 1f);
        }
    }

    private void LocalRpcKill(uint killer)
    {
        // Only the local player's snake reports its killer, and 0 stands for the border.
        if (mId == InGameSceneSP.Inst.LocalSlitherId)
        {
            var rpcKiller = new GameMessages.RpcKiller();
            rpcKiller.killer = killer;
            GameNetManager.Inst.LocalRpc<GameMessages.RpcKiller>(rpcKiller);
        }
    }

    private int UpdateLevel()
    {
        if (mUpdateLevel)
        {
            var score = mScore * InGameScene.Inst.m_ScoreScale;
            // Moves at most one level per evaluation by comparing the scaled score with the
            // current level's row, clamped to 1 through the table size. It is recomputed only
            // after a score change.
            var index = Mathf.Clamp(mLevel-1, 0, LocalResources.InGameLevelTable.Count - 1);
            var info = LocalResources.InGameLevelTable[index];
            if (score > info.UpScore) mLevel++;
            if (score < info.DownScore) mLevel--;
            mLevel = Mathf.Clamp(mLevel, 1, LocalResources.InGameLevelTable.Count);

            mUpdateLevel = false;
        }

        return mLevel;
    }

    void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            var col = Color.yellow; col.a = 1f;
            Gizmos.color = col;

            var foodRadius = Width * 0.5f * m_DevourParams.x + m_DevourParams.y;
            // The two cone edges lie half the devour angle to each side of the head's up axis.
            var ldir = m_Body.m_Head.rotation * Quaternion.AngleAxis(0.5f * m_DevourParams.z, Vector3.forward);
            var rdir = m_Body.m_Head.rotation * Quaternion.AngleAxis(-0.5f * m_DevourParams.z, Vector3.forward);
            var center = m_Body.m_Head.position;
            Gizmos.DrawLine(center, center + ldir * Vector3.up * foodRadius);
            Gizmos.DrawLine(center, center + rdir * Vector3.up * foodRadius);

            col.a = 0.1f; Gizmos.color = col;
            Gizmos.DrawWireSphere(center, foodRadius);
        }
    }

    #region Slither
    public override float Width
    {
        get { return mWidth; }
    }

    public override float Length
    {
        get { return mLength; }
    }

    public override float IntScore
    {
        // Scaled for display; PlayerControllerSP divides the scale back out.
        get { return mScore * InGameSceneSP.Inst.m_ScoreScale; }
    }

    public override int Rank
    {
        get { return mRank; }
    }

    public override int KillCount
    {
        get { return mKillCount; }
    }

    public override int GetTotalKill { get { return InGameSceneSP.Inst.GetTotalKill(mId); } }

    public override uint Id
    {
        get { return mId; }
    }

    /// <summary>
    /// Reading GetLevel may change the stored level.
    /// </summary>
    public override int GetLevel { get { return UpdateLevel(); } }

    // 前台可用
    public void SetRank(int rank) { mRank = rank; }
    public List<Vector2> HeadPoints { get {return mHeadPoints;} }
    #endregion
}
