/*
 * Slither driven by server data. Head syncs keep the server's head info and pass size, head data,
 * speed, skin and boost flags to the body, while body syncs replace its points. Width, Length, Id
 * and level read the last head info, giving 0 (level 1) before the first head sync. Score, rank
 * and kill counts always report 0.
 */
using GameMessages;
using UnityEngine;
using DG.Tweening;
using Boomlagoon.JSON;

public class SlitherMP : Slither
{
    protected SlitherHeadInfo m_HeadInfo;

    void Awake()
    {
        base.Awake();
    }

    public virtual void Sync(SlitherHeadInfo data, SlitherPlayerInfo playerInfo = null)
    {
        // The skin comes from the id's name info and falls back to the first skin in the table.
        var playerSkin = InGameSceneMP.Inst.GetSkinID(data.id);
        m_HeadInfo = data;
        m_Body.SetHead(data.width, data.length, data.head, data.speed, playerSkin, data.accelarating, data.turbo);
    }

    public virtual void Sync(SlitherBodyInfo data)
    {
        m_Body.SetBody(data.points);
    }

    #region Getter

    public override float Width
    {
        get
        {
            return m_HeadInfo != null ? m_HeadInfo.width : 0;
        }
    }

    public override float Length
    {
        get
        {
            return m_HeadInfo != null ? m_HeadInfo.length : 0;
        }
    }

    public override float IntScore
    {
        get
        {
            return 0;
        }
    }

    public override int Rank
    {
        get
        {
            return 0;
        }
    }

    public override int GetTotalKill
    {
        get
        {
            return 0;
        }
    }

    public override int KillCount
    {
        get
        {
            return 0;
        }
    }

    public override uint Id
    {
        get
        {
            return m_HeadInfo != null ? m_HeadInfo.id : 0;
        }
    }
    public override int GetLevel
    {
        get
        {
            return m_HeadInfo != null ? m_HeadInfo.level : 1;
        }
    }


    #endregion

}
