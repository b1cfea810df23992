/*
 * PlayMaker action that steers a slither toward a point beside another slither's head each frame
 * until the owner dies. The owner's SlitherController is looked up once, on entry. Each frame the
 * target is the given object, or the player when usePlayer is set and a player exists. The
 * controller then gets a unit direction from its own head to that point.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SlitherAIFollow : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(SlitherController))]
        public FsmOwnerDefault gameObject;

        public FsmGameObject target;
        public FsmVector2 offset;
        public FsmBool usePlayer;

        /// <summary>
        /// Stays null if the owner object is missing, and then every update returns at once.
        /// </summary>
        private SlitherController m_Controller;

        public override void Reset()
        {
            gameObject = null;
            target = null;
            offset = null;
            usePlayer = false;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                m_Controller = go.GetComponent<SlitherController>();
            }
            DoFollow();
        }

        public override void OnUpdate()
        {
            DoFollow();
        }

        void DoFollow()
        {
            if (m_Controller == null)
            {
                return;
            }

            // Finishing on death ends the per-frame steering for this state.
            if (m_Controller.Body.IsDead)
            {
                Finish();
                return;
            }

            GameObject targetObj = target.Value;
            if (usePlayer.Value && PlayerController.Inst != null)
            {
                targetObj = PlayerController.Inst.gameObject;
            }

            if (targetObj != null)
            {
                SlitherBody targetBody = targetObj.GetComponent<SlitherBody>();
                // The offset is in the target head's local frame, x along its right axis and y
                // along its up axis. For example, (0, 2) aims two units along the target head's up
                // axis.
                Vector3 targetPos = targetBody.m_Head.position + targetBody.m_Head.right * offset.Value.x + targetBody.m_Head.up * offset.Value.y;
                Vector3 direction = (targetPos - m_Controller.Body.m_Head.position).normalized;
                m_Controller.SetTargetDirection(direction);
            }
        }
    }
}
