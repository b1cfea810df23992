/*
 * Renders a snake from a list of target points pushed in by its simulation. SetHead supplies
 * width, length, heading and flags, and SetBody supplies the point list. Each Update resamples
 * those points at a spacing tied to the width, eases the displayed points toward them, and
 * rebuilds meshes through the overridable UpdateMeshes. Out of camera view, rendering is switched
 * off and the head is snapped to the first target point; on re-entry the displayed points are
 * reset from a fresh sample. SkipFrameUpdate bypasses all smoothing and draws the target points
 * directly. The first SetHead deactivates the object and the first SetBody reactivates it, so they
 * are called in that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlitherBody : MonoBehaviour
{
    #region Public Fields
    public Transform m_Head;
    public GameObject m_EatEffectPrefab;
    public GameObject m_BodyObject;
    public GameObject m_GlowObject;
    public Vector3 m_LightParams = new Vector3(1f, 0.2f, -1.68f);
    public Vector4 m_GlowParams = new Vector4(3f, 0.5f, 0.5f, 0.5f);
    public int m_SkinID;
    public float m_LinearInterpolation = 1f;
    public float m_AngularInterpolation = 1f;
    public float m_TailInterpolation = 2f;
    public float m_AheadFactor = 1f;
    /// <summary>
    /// Spacing of resampled points as a fraction of width; e.g. width 0.8 and 0.25 give a step of
    /// 0.2 world units.
    /// </summary>
    public float m_DensityInterval = 0.25f;
    public float m_ShadowWidth = 0.5f;
    public bool m_LocalSimulation = false;
    public float m_GlowWidth = 1f;
    public float m_GlowOpacity = 0f;
    public float m_ShadowOpacity = 1f;
    public float m_Opacity = 1f;
    public float m_DieDestroyDelay = 1f;
    public float MoveGain = 1f;
    public bool m_IsPlayer;
    #endregion

    #region Private Fields
    /// <summary>
    /// Displayed points, head first, which trail mDensityPoints; index 0 and 1 set the head
    /// position and facing.
    /// </summary>
    private List<Vector2> mPoints = new List<Vector2>();
    /// <summary>
    /// Output of MathUtility.SampleCurve over mTargetPoints, with step mWidth * m_DensityInterval
    /// and length mLength.
    /// </summary>
    private List<Vector2> mDensityPoints = new List<Vector2>();
    /// <summary>
    /// The list given to SetBody, held by reference; null until the first SetBody, which several
    /// checks use as the not-yet-set marker.
    /// </summary>
    private IList<Vector2> mTargetPoints;
    /// <summary>
    /// Smoothed heading that chases mHeadHeading; it drives local movement and how fast the tail
    /// shrinks.
    /// </summary>
    private Vector2 mSimulateHeadHeading;
    private Vector2 mHeadHeading;
    private float mWidth;
    private float mLength;

    private MeshRenderer mRenderer;
    private MeshRenderer mGlowRenderer;

    private Mesh mMesh;
    private Mesh mGlowMesh;
    private Animator mAnimator;

    /// <summary>
    /// Raised by every SetHead and SetBody and cleared after resampling, so the curve is resampled
    /// only after new data.
    /// </summary>
    private bool mSetPointsWhenInView;

    private bool mInView;
    private bool mAccelarating;
    private bool mDie;
    private bool mTurboing;
    private GameObject eat_effect;
    private Bounds mBounds;

    private bool mInArea;
	#endregion

	public List<Vector2> Points { get { return mPoints; } }

	public IList<Vector2> HeadPoints { get { return mTargetPoints; } }

	public Vector2 TargetSpeed
	{
		get { return mHeadHeading; }
		set { SetTargetSpeed(value); }
	}

    public bool IsAccelarating
	{
		get { return mAccelarating; }
		set { mAccelarating = value; }
	}

	public bool IsTurbo
	{
		get { return mTurboing; }
		set { mTurboing = value; }
	}

	public float Width { get { return mWidth; } }

	public float Length { get { return mLength; } }

    public bool IsDead { get { return mDie; } }

    public bool SkipFrameUpdate { get; set; }
    
	public bool InArea
	{
		get { return mInArea; }
		set { mInArea = value; }
	}

	public Bounds Bounds { get { return mBounds; } }

	#region Unity Functions
	void Awake()
    {
        mAnimator = GetComponent<Animator>();
        mRenderer = m_BodyObject.GetComponent<MeshRenderer>();
        mGlowRenderer = m_GlowObject.GetComponent<MeshRenderer>();

        mMesh = new Mesh();
        mMesh.name = name;
        m_BodyObject.GetComponent<MeshFilter>().mesh = mMesh;

        mGlowMesh = new Mesh();
        mGlowMesh.name = name;
        m_GlowObject.GetComponent<MeshFilter>().mesh = mGlowMesh;

        m_Head.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        Destroy(mMesh);
        Destroy(mGlowMesh);
    }

    void Update()
    {
        if (mAnimator != null)
        {
            mAnimator.SetBool("Accelarate", mAccelarating);
        }

        // Draws the points that were set, as they are.
        if (SkipFrameUpdate)
        {
            // At least two points are needed because UpdateTransform reads mPoints[1].
            if (mTargetPoints != null && mTargetPoints.Count >= 2)
            {
                mPoints.Clear();
                mPoints.AddRange(mTargetPoints);
                UpdateTransform();
                UpdateMeshes(mMesh, mGlowMesh);
                m_Head.gameObject.SetActive(true);
            }
            return;
        }

        // The first frame in view resets the points, and later frames resample only when new data
        // arrived. Point count is fixed before LocalSimulate and LinearInterpolation, which index
        // mPoints by mDensityPoints.
        if (InView())
        {
            if (!mInView)
                OnEnterView();
            else
                SyncBody();

            // A dead body stops moving but its meshes and bounds are still rebuilt each frame.
            if (!mDie)
            {
                UpdatePointCount();
                LocalSimulate();
                LinearInterpolation();
                UpdateTransform();
            }

            UpdateMeshes(mMesh, mGlowMesh);
            UpdateBounds();

            mInView = true;

            mRenderer.enabled = true;
            mGlowRenderer.enabled = true;
            m_Head.gameObject.SetActive(true);
        }
        else
        {
            // Aligning the smoothed heading now avoids a swing when the snake comes back into
            // view.
            mSimulateHeadHeading = mHeadHeading;

            mInView = false;

            mRenderer.enabled = false;
            mGlowRenderer.enabled = false;
            m_Head.gameObject.SetActive(false);
            UpdateBounds(false);

            // 当不在视野中时，将头部强制转向目标
            if (mTargetPoints != null && mTargetPoints.Count > 0)
            {
                m_Head.position = mTargetPoints[0];
                m_Head.rotation = GetRotation(mHeadHeading);
            }
        }

    }

    void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            for (int i = 0; i < mTargetPoints.Count; ++i)
                Gizmos.DrawWireSphere(mTargetPoints[i], mWidth * 0.5f);

            Gizmos.color = Color.yellow;
            var center = GetDevouredCenter();
            var right = m_Head.right;
            var up = m_Head.up;
            Gizmos.DrawLine(center - right * 0.2f, center + right * 0.2f);
            Gizmos.DrawLine(center - up * 0.2f, center + up * 0.2f);

            Gizmos.DrawWireCube(mBounds.center, mBounds.size);
        }
    }
    #endregion

    #region Public Methods
    public void OnDevoured(BeanManager.Bean bean)
    {
        // Creates the eat effect at most once per body, parented to the head one unit along local
        // y; later calls do nothing while it exists.
        if(this.eat_effect == null)
        {
            if(m_EatEffectPrefab != null)
            {
                this.eat_effect = Object.Instantiate(m_EatEffectPrefab);
                this.eat_effect.transform.SetParent(m_Head, false);
                this.eat_effect.transform.localPosition = new Vector3(0, 1, 0);
            }
        }
    }

    public void SetHead(float width, float length, Vector2 position, Vector2 heading, int skin, bool accelarate, bool turbo)
    {
        // The first call places and scales the head, seeds the smoothed heading, sets the head
        // sprite and hides the object until SetBody gives points. Later calls only move the first
        // target point, which writes into the list passed to SetBody.
        if (mTargetPoints == null)
        {
            m_Head.position = position;
            m_Head.localScale = width * Vector3.one;
            mSimulateHeadHeading = heading;

            gameObject.SetActive(false);

            SetHeadSprite(skin);
        }
        else
        {
            mTargetPoints[0] = position;
        }

        SetTargetSpeed(heading);
        mWidth = width;
        mLength = length;
        m_SkinID = skin;
        mAccelarating = accelarate;
        mTurboing = turbo;

        mSetPointsWhenInView = true;
    }

    public void SetBody(IList<Vector2> points)
    {
        if (mTargetPoints == null)
        {
            m_Head.position = points[0];
            m_Head.rotation = GetRotation(mHeadHeading);

            // 第一次设置立刻显示出来
            gameObject.SetActive(true);
        }

        // Stored by reference, so the caller's later edits to this list show up here without
        // another call.
        mTargetPoints = points;

        mSetPointsWhenInView = true;
    }

    public void Die()
    {
        // Only the first call fires the Die trigger, and only if the object is active.
        if (!mDie)
        {
            mDie = true;

            if(gameObject.activeSelf && mAnimator != null)
            {
                mAnimator.SetTrigger("Die");
            }
        }
    }

    public Vector3 GetDevouredCenter()
    {
        if (BeanManager.Inst == null)
            return m_Head.position;

        var halfWidth = mWidth * 0.5f;
        var offset = BeanManager.Inst.m_DevouredCenterOffset;
        // Moves along the head's up axis by halfWidth*offset.x + offset.y; e.g. width 2 and offset
        // (1, 0.5) give a point 1.5 units ahead.
        return m_Head.position + m_Head.up * (halfWidth * offset.x + offset.y);
    }
    #endregion

    #region Private Methods
    private void SetHeadSprite(int skin)
    {
        // Includes inactive children, since the head starts inactive; the sprite stays unchanged
        // if the skin or path is missing.
        var headSprite = m_Head.GetComponentInChildren<SpriteRenderer>(true);
        var skinInfo = LocalResources.SkinTable.Find(skin);
        if (headSprite != null && skinInfo != null && !string.IsNullOrEmpty(skinInfo.HeadSpritePath))
        {
            headSprite.sprite = DynamicResources.Load<Sprite>(skinInfo.HeadSpritePath);
        }
    }

    private void OnEnterView()
    {
        mSimulateHeadHeading = mHeadHeading;

        m_Head.position = mTargetPoints[0];
        m_Head.rotation = GetRotation(mHeadHeading);

        // Displayed points jump to a fresh sample, so a snake entering view does not glide in from
        // stale positions.
        MathUtility.SampleCurve(mDensityPoints, mTargetPoints, mWidth * m_DensityInterval, mLength);

        mPoints.Clear();
        mPoints.AddRange(mDensityPoints);

        mSetPointsWhenInView = false;
    }

    // 当显示中，随时进行同步
    private void SyncBody()
    {
        if (!mSetPointsWhenInView)
            return;

        MathUtility.SampleCurve(mDensityPoints, mTargetPoints, mWidth * m_DensityInterval, mLength);

        mSetPointsWhenInView = false;
    }

    // 更新增加或删减的身体点数量
    private void UpdatePointCount()
    {
        // New points copy the last one, so growth appears at the tail; mPoints must not be empty.
        while (mPoints.Count < mDensityPoints.Count)
            mPoints.Add(mPoints[mPoints.Count - 1]);

        if (m_TailInterpolation == 0f)
        {
            while (mPoints.Count > mDensityPoints.Count)
                mPoints.RemoveAt(mPoints.Count - 1);
        }
        else
        {
            // Only the last point slides toward its neighbour and is removed once within 0.01, so
            // at most one point goes per frame; e.g. heading length 4, rate 2 and 60 fps give
            // 4*2*0.5/60 ≈ 0.067 units per frame.
            var delta = Time.deltaTime * m_TailInterpolation * mSimulateHeadHeading.magnitude * 0.5f;

            if (mPoints.Count > mDensityPoints.Count)
            {
                var index = mPoints.Count - 1;
                mPoints[index] = Vector2.MoveTowards(mPoints[index], mPoints[index - 1], delta);

                if ((mPoints[index - 1] - mPoints[index]).magnitude < 0.01f)
                    mPoints.RemoveAt(index);
            }
        }
    }

    // 本地角度，位置模拟
    private void LocalSimulate()
    {
        // 角速度插值
        if (m_AngularInterpolation > 0f)
        {
            mSimulateHeadHeading = Vector3.Slerp(mSimulateHeadHeading, mHeadHeading, Time.deltaTime * m_AngularInterpolation);
        }

        if (m_LocalSimulation)
        {
            // Witness mode ignores m_AheadFactor and moves at plain heading speed.
            var factor = GameRuntimeMP.WitnessMode ? 1f : m_AheadFactor;
            var deltaPos = Time.deltaTime * mSimulateHeadHeading * factor;
            // The frame's movement is split into sub-steps of at most one point spacing so the
            // body follows without skipping. For example, a move of 0.5 with spacing 0.2 gives
            // framePercent 2.5 and three steps with fractions 1, 1 and 0.5, so the head advances
            // 0.2, 0.2 and 0.1. With no movement the loop never runs, so framePercent is never a
            // zero divisor.
            var stepWidth = Mathf.Max(mWidth * m_DensityInterval, 0.001f);
            var framePercent = deltaPos.magnitude / stepWidth;
            var updateTimes = Mathf.CeilToInt(framePercent);
            for (int i = 0; i < updateTimes; ++i)
            {
                var fraction = Mathf.Min(framePercent - i, 1f);
                UpdateBodyPoints(fraction);
                mPoints[0] += deltaPos * fraction / framePercent;
            }
        }
    }

    // 更新身体的每一帧，非头部
    private void UpdateBodyPoints(float factor)
    {
        // Runs tail to head so each point moves toward its neighbour's old position before that
        // neighbour moves; factor 1 makes each point take its neighbour's place.
        for (var i = mPoints.Count - 1; i >= 1; --i)
        {
            var current = mPoints[i];
            var before = mPoints[i-1];
            var delta = before - current;
            current = current + delta * factor;
            mPoints[i] = current;
        }
    }

    // 线性插值坐标
    private void LinearInterpolation()
    {
        // Without local simulation or smoothing, the display copies the target sample exactly.
        if (!m_LocalSimulation && m_LinearInterpolation == 0f)
        {
            mPoints.Clear();
            mPoints.AddRange(mDensityPoints);
            return;
        }

        float dt = Time.deltaTime;

        for (var i = 0; i < mDensityPoints.Count; ++i)
        {
            var current = mPoints[i];
            var target = mDensityPoints[i];
            var delta = target - current;
            // Each point closes dt*rate of its gap, capped at the full gap; e.g. rate 1 at 60 fps
            // closes about 1/60 per frame. UpdatePointCount has already made mPoints at least as
            // long as mDensityPoints.
            var factor = Mathf.Min(dt * m_LinearInterpolation, 1f);
            current = current + delta * factor;
            mPoints[i] = current;
        }
    }

    private void SetTargetSpeed(Vector2 value)
    {
        mHeadHeading = value;
        
        // Without angular smoothing the simulated heading follows the target at once.
        if (m_AngularInterpolation == 0f)
            mSimulateHeadHeading = value;
    }

    private void UpdateTransform()
    {
        // The head faces from the second point toward the first.
        m_Head.rotation = GetRotation(mPoints[0] - mPoints[1]);
        m_Head.position = mPoints[0];
        m_Head.localScale = Vector3.one * mWidth;
    }

    private void UpdateBounds(bool inView = true)
    {
        // In view the box covers the displayed points, and out of view the target points; it is
        // then enlarged by mWidth so the body's thickness counts.
        AABB2D bounds = new AABB2D(); bounds.Clear();
        if (inView)
        {
            for (int i = 0; i < mPoints.Count; ++i)
                bounds.Encapsulate(mPoints[i]);
        }
        else if (mTargetPoints != null)
        {
            for (int i = 0; i < mTargetPoints.Count; ++i)
                bounds.Encapsulate(mTargetPoints[i]);
        }
        bounds.Enlarge(mWidth);

        mBounds = (Bounds)bounds;
    }

    private bool InView()
    {
        // Two target points and a main camera are required, and InArea forces visible. Otherwise
        // only a top-down orthographic camera looking along +z qualifies, and a target point
        // inside the view box padded by 1 + width counts as in view.
        if (mTargetPoints == null || mTargetPoints.Count < 2 || Camera.main == null)
            return false;

        if (mInArea)
            return true;

        if (!Camera.main.orthographic || Camera.main.transform.forward.z < 0.999f)
            return false;

        var aabb = PlayerCamera.Inst.WorldAABB;
        aabb.Enlarge(1f + mWidth);

        for (int i = 0; i < mTargetPoints.Count; ++i)
        {
            if (aabb.Contains(mTargetPoints[i]))
                return true;
        }

        return false;
    }

    public void ForceUpdateMesh()
    {
        // Reloads the head sprite for m_SkinID and rebuilds meshes outside the Update loop.
        SetHeadSprite(m_SkinID);
        UpdateMeshes(mMesh, mGlowMesh);
    }

    private Quaternion GetRotation(Vector2 dir)
    {
        // The z angle comes from acos of the y component and is negated when dir points right;
        // e.g. (1,0) gives -90 degrees and (0,-1) gives 180.
        Vector2 dirN = dir.normalized;
        float cosA = dirN.y;
        float sign = (dirN.x > 0f) ? -1f : 1f;
        float deg = Mathf.Acos(cosA) * sign;
        return Quaternion.Euler(0, 0, deg * Mathf.Rad2Deg);
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Empty hook in which a subclass builds body and glow geometry from Points.
    /// </summary>
    protected virtual void UpdateMeshes(Mesh mesh, Mesh glowMesh) { }
    #endregion
}
