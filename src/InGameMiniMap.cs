/*
 * Draws the minimap. Other players' markers are placed from each OnMiniMapSync message, the local
 * player's marker moves every frame from its head position, and a blinking dead marker appears on
 * OnRpcKiller. World positions are normalised against a square of side twice MapRadius around
 * MapCenter and scaled to this rect's size. The marker pool only grows, and slots past the message
 * length are hidden rather than destroyed. Nothing is drawn while MapRadius is under 0.01, which
 * also keeps the division away from zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using DG.Tweening;

public class InGameMiniMap : GameNetBehaviour
{
    public static InGameMiniMap Inst;

    public GameObject m_MiniPlayer;
    public GameObject m_MiniDeadPlayer;
    RectTransform mRectTrans;

    public GameObject m_MiniOtherTemplate;

    public float m_DeadRemainTime = 5.0f;     // 5秒后直接隐藏
    public float m_DeadFadeTime = 2.0f;       // 2秒后消融
    public float m_TwinkleTime = 0.5f;        // 闪烁的时间

    public Color m_RankFirstColor;
    public Color m_RankOtherColor;

    //对象池
    List<GameObject> mPlayer = new List<GameObject>();

    void Awake()
    {
        Inst = this;
        mRectTrans = this.GetComponent<RectTransform>();
        this.m_MiniOtherTemplate.SetActive(false);
        this.m_MiniDeadPlayer.SetActive(false);

        base.Awake();
    }

    public override void OnMiniMapSync(GameMessages.RpcMiniMapSync msg)
    {
        if (InGameScene.Inst.MapRadius < 0.01f)
        {
            return;
        }

        //补上对象池数量
        if (msg.slithers.Length > mPlayer.Count)
        {
            // Grows the pool to the message length; new markers start hidden and are turned on in
            // the loop below only when used.
            int count = msg.slithers.Length - mPlayer.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject go = GameObject.Instantiate(m_MiniOtherTemplate);
                go.SetActive(true);
                go.transform.SetParent(this.transform, false);

                mPlayer.Add(go);
                go.SetActive(false);
            }
        }

        for (int i = 0; i < msg.slithers.Length && i < mPlayer.Count; i++)
        {
            var mini = mPlayer[i];
            // The local player's entry is skipped because m_MiniPlayer already tracks it each
            // frame.
            if (msg.slithers[i].id == InGameScene.Inst.LocalSlitherId)
            {
                mini.SetActive(false);
                continue;
            }

            mini.SetActive(true);

            Vector2 mapBottomLeft = (InGameScene.Inst.MapCenter - InGameScene.Inst.MapRadius * Vector2.one); // 地图左下角
            // Normalises to 0..1 across the area; with centre (0,0) and MapRadius 100, head
            // (50,-50) gives (0.75,0.25).
            Vector2 newPos = (msg.slithers[i].head - mapBottomLeft) / (InGameScene.Inst.MapRadius * 2); // 缩放的像素点位置

            Vector3 markerPos = mini.transform.localPosition;
            // Continuing the example with a 200 x 200 rect, (0.75, 0.25) gives x 150 and y -150,
            // so y runs from 0 at the top down to minus the height.
            markerPos.x = newPos.x * mRectTrans.sizeDelta.x;
            markerPos.y = (1f - newPos.y) * mRectTrans.sizeDelta.y * -1;
            mini.transform.localPosition = markerPos;

            // 最大优先，其余蓝色
            if (GameRuntimeMP.TeamMode)
            {
                mini.GetComponent<Image>().color = m_RankOtherColor;
            }
            else if (i == 0)
            {
                // Outside team mode, only the first entry of the message gets m_RankFirstColor.
                mini.GetComponent<Image>().color = m_RankFirstColor;
            }
            else
            {
                mini.GetComponent<Image>().color = m_RankOtherColor;
            }
        }

        for (int i = msg.slithers.Length; i < mPlayer.Count; i++)
        {
            mPlayer[i].SetActive(false);
        }

    }

    void Update()
    {

        if (InGameScene.Inst.MapRadius < 0.01f)
        {
            return;
        }

        if (null == InGameScene.Inst.LocalSlither)
        {
            m_MiniPlayer.gameObject.SetActive(false);
            return;
        }

        m_MiniPlayer.gameObject.SetActive(true);

        Vector2 lpPos = (Vector2)InGameScene.Inst.LocalSlither.Body.m_Head.position;
        Vector2 mapBottomLeft = (InGameScene.Inst.MapCenter - InGameScene.Inst.MapRadius * Vector2.one); // 地图左下角

        Vector2 newPos = (lpPos - mapBottomLeft) / (InGameScene.Inst.MapRadius * 2); // 缩放的像素点位置
        Vector3 localPlayerPos = m_MiniPlayer.transform.localPosition;
        localPlayerPos.x = newPos.x * mRectTrans.sizeDelta.x;
        localPlayerPos.y = (1f - newPos.y) * mRectTrans.sizeDelta.y * -1;
        m_MiniPlayer.transform.localPosition = localPlayerPos;
    }

    public override void OnRpcKiller(GameMessages.RpcKiller killer)
    {
        var dp = m_MiniDeadPlayer.GetComponent<CanvasGroup>();
        dp.alpha = 1;
        // Stopping earlier tweens keeps a second death from stacking another blink loop.
        dp.DOKill();
        this.m_MiniDeadPlayer.SetActive(true);
        this.m_MiniDeadPlayer.transform.localPosition = this.m_MiniPlayer.transform.localPosition;

        // 闪呀闪呀闪
        dp.DOFade(0, m_TwinkleTime).SetLoops(-1, LoopType.Yoyo);

        // A repeat death restarts the m_DeadRemainTime countdown instead of adding a second one.
        CancelInvoke("ResetMiniDeadPlayer");
        this.Invoke("ResetMiniDeadPlayer", m_DeadRemainTime);
    }

    void ResetMiniDeadPlayer()
    {
        var dp = m_MiniDeadPlayer.GetComponent<CanvasGroup>();
        // Ends the endless blink loop, then fades out over m_DeadFadeTime and hides the marker.
        dp.DOKill();
        dp.DOFade(0, m_DeadFadeTime).OnComplete(() =>
        {
            this.m_MiniDeadPlayer.SetActive(false);
        });
    }
}
