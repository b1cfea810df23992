/*
 * PlayMaker action that checks each frame whether the owner's slither body is about to hit the
 * scene border or another slither within aheadDistance, and sends onCollisionDetect when it is.
 * The border is tested first. A border hit clears store, while a body hit stores the other
 * slither's game object when it can be found by its number. The event is sent on every frame that
 * a hit lasts. The action finishes when the body dies.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SlitherCollisionDetect : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(SlitherBody))]
        public FsmOwnerDefault gameObject;

        public FsmFloat aheadDistance;

        [UIHint(UIHint.Variable)]
        public FsmGameObject store;

        public FsmEvent onCollisionDetect;

        private SlitherBody m_Body;

        public override void Reset()
        {
            gameObject = null;
            aheadDistance = 1.0f;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                m_Body = go.GetComponent<SlitherBody>();
            }
            DoCheck();
        }

        public override void OnUpdate()
        {
            DoCheck();
        }

        void DoCheck()
        {
            // Without a body or a scene the check just waits; unlike death, this does not finish
            // the action.
            if (m_Body == null || InGameScene.Inst == null)
            {
                return;
            }

            if (m_Body.IsDead)
            {
                Finish();
                return;
            }

            if (InGameScene.Inst.OverlapBorder(m_Body, aheadDistance.Value))
            {
                store.Value = null;
                Fsm.Event(onCollisionDetect);
            }
            else
            {
                uint conflictBodyNumber = InGameScene.Inst.OverlapAnyOtherSlitherBody(m_Body, aheadDistance.Value);
                // A number of zero means no body overlaps.
                if (conflictBodyNumber != 0)
                {
                    Slither slither = InGameScene.Inst.FindSlither(conflictBodyNumber);
                    // If the number can't be resolved, store keeps its previous value, but the
                    // event still fires.
                    if (slither != null)
                    {
                        store.Value = slither.gameObject;
                    }
                    Fsm.Event(onCollisionDetect);
                }
            }
        }
    }
}
