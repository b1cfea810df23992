/*
 * PlayMaker action that writes whether a guide is complete into a bool variable. OnEnter checks
 * once and finishes unless everyFrame is set. With everyFrame, OnUpdate repeats the check each
 * frame, so the variable keeps following later changes for as long as the state is active.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class IsGuideComplete : FsmStateAction
    {
        public int guideID;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool store;

        public bool everyFrame;

        public override void Reset()
        {
            guideID = 0;
            store = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            store.Value = LocalPlayerDatabase.IsGuideComplete(guideID);

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            store.Value = LocalPlayerDatabase.IsGuideComplete(guideID);
        }
    }
}
