/*
 * Single-player controller that registers itself as the static instance, fades the UI in from
 * black, clears the shared death flag and copies a non-empty player name onto the snake before the
 * base setup runs. On death it records the head position in static state that outlives the
 * instance.
 */
using UnityEngine;

public class PlayerControllerSP : PlayerController
{
    public static PlayerControllerSP Inst;

    protected new void Awake()
    {
        Inst = this;

        InGameUI.Inst.SetBlack();
        InGameUI.Inst.FadeScreen();

        IsDead = false;

        mSlither = GetComponent<SlitherSP>();
        if (!string.IsNullOrEmpty(GameRuntimeMP.PlayerName))
            mSlither.Name = GameRuntimeMP.PlayerName;

        base.Awake();
    }

    private SlitherSP mSlither;

    protected override void OnDie()
    {
        DieHeadPosition = mSlither.Body.m_Head.position;

        IsDead = true;

        base.OnDie();
    }

    public override bool GetAccelarating()
    {
        // IntScore divided by m_ScoreScale undoes the scaling in SlitherSP.IntScore, so this
        // compares the raw score with m_BaseScore; at the default base score of 0.2, a raw score
        // of 0.5 passes, and the base check then decides.
        return (mSlither.IntScore / InGameSceneSP.Inst.m_ScoreScale) >  mSlither.m_BaseScore && base.GetAccelarating();
    }

    private static bool mIsDead = false;
    public static bool IsDead
    {
        get { return mIsDead; }
        set { mIsDead = value; }
    }

    private static Vector2 mDieHeadPosition;
    public static Vector2 DieHeadPosition
    {
        get { return mDieHeadPosition; }
        set { mDieHeadPosition = value; }
    }
}
