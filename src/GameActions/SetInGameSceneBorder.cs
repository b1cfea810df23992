/*
 * PlayMaker action that sets the single-player scene's border circle from a radius and a center,
 * then finishes at once. When no single-player scene instance exists it only finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SetInGameSceneBorder : FsmStateAction
    {
        public FsmVector2 center;
        public FsmFloat radius;

        public override void Reset()
        {
            radius = 50.0f;
            center = null;
        }

        public override void OnEnter()
        {
            if (InGameSceneSP.Inst != null)
            {
                InGameSceneSP.Inst.SetBorderRadius(radius.Value, center.Value);
            }

            Finish();
        }
    }
}
