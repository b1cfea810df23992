/*
 * PlayMaker action that stores the chosen swipe input type in the game settings, saves the player
 * settings and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SetSwiperType : FsmStateAction
    {
        public FsmInt swiperType;

        public override void OnEnter()
        {
            // The int is cast directly, so it must match a SwiperInputType value.
            GameSettings.Inst.SwiperType = (SwiperInputType)swiperType.Value;
            GameSettings.Inst.SavePlayerSettings();
            Finish();
        }
    }
}
