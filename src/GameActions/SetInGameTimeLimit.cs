/*
 * PlayMaker action that resets the single-player scene's time limit to the given value and
 * finishes immediately. Without a single-player scene instance it only finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SetInGameTimeLimit : FsmStateAction
    {
        public FsmFloat timeLimit;

        public override void Reset()
        {
            timeLimit = -1f;
        }

        public override void OnEnter()
        {
            if (InGameSceneSP.Inst != null)
            {
                InGameSceneSP.Inst.ResetTimeLimit(timeLimit.Value);
            }

            Finish();
        }
    }
}
