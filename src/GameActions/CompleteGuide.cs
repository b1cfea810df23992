using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class CompleteGuide : FsmStateAction
    {
        public int guideID;

        public override void Reset()
        {
            guideID = 0;
        }

        /// <summary>
        /// A guide finished for the first time stores its flag and exchanges its code for the rewards
        /// that the over page shows; the action finishes once the exchange is answered, at once for a
        /// guide done before or one without a code.
        /// </summary>
        public override void OnEnter()
        {
            if (LocalPlayerDatabase.IsGuideComplete(guideID))
            {
                Finish();
                return;
            }
            LocalPlayerDatabase.SetGuide(guideID);
            if (string.IsNullOrEmpty(LocalResources.GuideTable.Get(guideID).ExchangeCode))
            {
                UILobby.Current.ShowTips(Localization.TipsInvalidExchangeCode);
                Finish();
                return;
            }
            LocalPlayerDatabase.ExchangeGuideRewards(guideID, Finish, Finish);
        }
    }
}
