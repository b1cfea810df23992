/*
 * Abstract base for a match scene: subclasses supply the slither lists, lookups, overlap tests and
 * map geometry, while this class drives the camera and the game-over flag. Each LateUpdate centres
 * the camera on the local slither's head. It then tweens the orthographic size from the slither's
 * width plus any sudden expansions, which restart on respawn. OnGameEnd is wired to set the flag
 * exposed by IsGameOver, and the static Inst points at the most recently awakened scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Collections.Generic;
using DG.Tweening;

public abstract class InGameScene : GameNetBehaviour
{
    /// <summary>
    /// One extra zoom-out step that triggers once the local slither's width passes m_SuddenWidth.
    /// The non-serialized fields hold its runtime progress, with m_StartTime of 0 meaning not yet
    /// triggered.
    /// </summary>
    [System.Serializable]
    public class SuddenViewChangeParam
    {
        public float m_SuddenWidth;
        public AnimationCurve m_TimeToView;

        [System.NonSerialized]
        public float m_StartTime;

        [System.NonSerialized]
        public bool m_Finished;
    }

    public Camera m_Camera;
    public AnimationCurve m_WidthToView;

    public SuddenViewChangeParam[] m_SuddenViewExpands;
    protected float m_SuddenViewCache;

    public AnimationCurve m_ScoreToWidth;
    public AnimationCurve m_ScoreToLength;

    public float m_ScoreScale = 100;

    public float m_CameraViewAnimDuration = 1f;

    public float m_CollisionThreshold = 0.9f;

    public UnityEvent OnGameEnd;

    protected bool m_GameOver = false;

    public bool m_IsShowTitle;

    float m_ViewSizeCache;

    public static InGameScene Inst;

    List<Slither> cacheSlithers_ = new List<Slither>();

    public abstract uint LocalSlitherId { get; }
    public abstract Slither LocalSlither { get; }
    public abstract List<Slither> Slithers { get; }
    public abstract Slither FindSlither(uint id);
    public abstract Slither FindSlither(string name);

    public abstract void DestroyAllBean();
    public abstract void DestroyAllSlithers();

    public abstract bool OverlapBorder(SlitherBody body, float margin = 0);

    public abstract uint OverlapAnyOtherSlitherBody(SlitherBody body, float margin = 0);

    public abstract float MapRadius { get; }
    public abstract float GameTime { get; }
    public abstract Vector2 MapCenter { get; }

    protected void Awake()
    {
        Inst = this;

        // 游戏结束事件
        OnGameEnd.AddListener(InvokeGameOver);
        base.Awake();
    }

    protected void LateUpdate()
    {
        if (Inst.LocalSlither != null)
        {
            m_Camera.transform.position = Inst.LocalSlither.Body.m_Head.position;
            float view = m_WidthToView.Evaluate(Inst.LocalSlither.Body.Width);
            view += GetSuddenView();
            // In portrait the view is divided by the aspect ratio, enlarging the orthographic size
            // so the horizontal span matches. For example, 1080x1920 gives 0.5625, and a view of
            // 10 becomes about 17.8.
            if (Screen.width > Screen.height)
            {
                SetOrthoSize(view);
            }else
            {
                float aspect = (float)Screen.width / Screen.height;
                SetOrthoSize(view / aspect);
            }
            
        }
    }

    float GetSuddenView()
    {
        float suddenIncrease = 0f;
        for (int i = 0; i < m_SuddenViewExpands.Length; i++)
        {
            // A step starts only on the first frame the width exceeds its threshold. It is not
            // restarted while m_StartTime is non-zero, even if the width later drops.
            if (m_SuddenViewExpands[i].m_StartTime == 0 && Inst.LocalSlither.Body.Width > m_SuddenViewExpands[i].m_SuddenWidth)
            {
                m_SuddenViewExpands[i].m_StartTime = Time.realtimeSinceStartup;
            }
            if (m_SuddenViewExpands[i].m_StartTime != 0 && !m_SuddenViewExpands[i].m_Finished)
            {
                var curve = m_SuddenViewExpands[i].m_TimeToView;
                var time = Time.realtimeSinceStartup - m_SuddenViewExpands[i].m_StartTime;
                // Within the curve's last key time, the curve value is added fresh each frame.
                // Afterwards the step is marked finished and its value at that moment is folded
                // into m_SuddenViewCache, so it keeps contributing without further evaluation.
                if (curve[curve.length - 1].time >= time)
                {
                    
                    suddenIncrease += curve.Evaluate(time);
                }
                else
                {
                    m_SuddenViewExpands[i].m_Finished = true;
                    m_SuddenViewCache += curve.Evaluate(time);
                }
            }
        }
        suddenIncrease += m_SuddenViewCache;
        return suddenIncrease;
    }

    void ResetSuddenView()
    {
        for (int i = 0; i < m_SuddenViewExpands.Length; i++)
        {
            m_SuddenViewExpands[i].m_StartTime = 0;
            m_SuddenViewExpands[i].m_Finished = false;
        }

        m_SuddenViewCache = 0;
    }

    public override void OnReSpawn(GameMessages.RpcReSpawn rpc)
    {
        ResetSuddenView();
    }

    void InvokeGameOver()
    {
        m_GameOver = true;
    }

    void SetOrthoSize(float size)
    {
        // Skipping changes of 0.01 or less avoids restarting the DOTween tween every frame.
        // m_ViewSizeCache holds the last target, not the camera's current size.
        if (Mathf.Abs(size - m_ViewSizeCache) > 0.01f)
        {
            m_Camera.DOOrthoSize(size, m_CameraViewAnimDuration);
            m_ViewSizeCache = size;
        }
    }

    protected List<Slither> UpdateCacheSlithers<T>(List<T> slithers) where T:Slither
    {
        // The same list is cleared and refilled on each call, so a list returned earlier is
        // overwritten by the next call.
        cacheSlithers_.Clear();
        for (int i = 0; i < slithers.Count; i++)
        {
            cacheSlithers_.Add(slithers[i]);
        }
        return cacheSlithers_;
    }
    
    public virtual void BackToLobby()
    {
        SceneManager.LoadScene("Lobby");
    }

    public bool IsGameOver { get { return m_GameOver; } }

    /// <summary>
    /// The base scene always reports false here; subclasses may override it.
    /// </summary>
    public virtual bool m_ReConnecting { get { return false; } }
}
