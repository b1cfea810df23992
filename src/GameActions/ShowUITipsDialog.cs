/*
 * PlayMaker action that shows or hides the lobby tip dialog and finishes in the same frame. When
 * show is true it passes on the message, offset, duration and flip, and anchors the dialog to the
 * target's RectTransform if a target is set. When show is false it hides the dialog. Nothing
 * happens without a current lobby.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class ShowUITipsDialog : FsmStateAction
    {
        public FsmBool show;
        public FsmFloat duration;
        public FsmString message;
        public FsmVector2 offset;
        public FsmBool flip;
        public FsmGameObject anchorTarget;

        public override void Reset()
        {
            show = false;
            flip = false;
            duration = 0f;
            message = null;
            offset = new FsmVector2();
            anchorTarget = null;
        }

        public override void OnEnter()
        {
            if (UILobby.Current != null)
            {
                if (show.Value)
                {
                    // A null anchor is passed on when no target is set or when the target has no
                    // RectTransform.
                    RectTransform anchor = null;
                    if(anchorTarget.Value != null)
                    {
                        anchor = anchorTarget.Value.GetComponent<RectTransform>();
                    }
                    UILobby.Current.ShowTipDialog(message.Value, offset.Value, duration.Value, anchor, flip.Value);
                }
                else
                {
                    UILobby.Current.HideTipDialog();
                }
            }
            Finish();
        }
    }
}
