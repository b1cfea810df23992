/*
 * PlayMaker action that shows a lobby message box and keeps the state open until the player
 * answers. When showYesNo is set it shows both an ok and a cancel button, and otherwise only ok.
 * Each button callback sends its matching FSM event and then finishes the action. Without a
 * current lobby it finishes at once and sends no event.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class ShowMessageBox : FsmStateAction
    {
        public FsmString content;
        public FsmString title;
        public FsmString ok;
        public FsmString cancel;
        public FsmBool showYesNo;

        public FsmEvent onOK;
        public FsmEvent onCancel;

        public override void Reset()
        {
            content = null;
            title = null;
            ok = null;
            cancel = null;
            showYesNo = true;
        }

        public override void OnEnter()
        {
            if (UILobby.Current != null)
            {
                if (showYesNo.Value)
                {
                    UILobby.Current.ShowMessageBoxYesNo(content.Value, ok.Value, cancel.Value, title.Value, OnOK, OnCancel);
                }
                else
                {
                    // No cancel callback is passed in this form, so onCancel can only fire from
                    // the yes/no box.
                    UILobby.Current.ShowMessageBoxOK(content.Value, ok.Value, title.Value, OnOK);
                }
            }
            else
            {
                Finish();
            }
        }

        void OnOK()
        {
            Fsm.Event(onOK);
            Finish();
        }

        void OnCancel()
        {
            Fsm.Event(onCancel);
            Finish();
        }
    }
}
