/*
 * PlayMaker action that asks the main-game entry point to start the given guide with the given
 * player name, then finishes. When no entry instance exists it only finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class StartGuide : FsmStateAction
    {
        public FsmInt guideID;
        public FsmString playerName;

        public override void Reset()
        {
            guideID = null;
            playerName = null;
        }

        public override void OnEnter()
        {
            if (EnterMainGame.Inst != null)
            {
                EnterMainGame.Inst.StartGuide(playerName.Value, guideID.Value);
            }
            Finish();
        }
    }
}
