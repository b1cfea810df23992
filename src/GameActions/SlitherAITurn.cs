/*
 * PlayMaker action that turns a slither toward one fixed direction. On entry it rotates the head's
 * up axis by directionAngleRange degrees about z. It then sends that direction every frame until
 * the owner dies.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SlitherAITurn : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(SlitherController))]
        public FsmOwnerDefault gameObject;

        public FsmFloat directionAngleRange;

        /// <summary>
        /// Left null when the owner or its controller is missing, and then every update returns at
        /// once.
        /// </summary>
        private SlitherController m_Controller;
        private Vector2 m_NowDir;

        public override void Reset()
        {
            gameObject = null;
            directionAngleRange = 90f;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                m_Controller = go.GetComponent<SlitherController>();
                if(m_Controller != null)
                {
                    Vector3 headUp = m_Controller.Body.m_Head.up;
                    // Computed once, so the target stays fixed in world space while the head turns
                    // toward it. With the default 90 and the head up axis at (0, 1), the result is
                    // (-1, 0).
                    m_NowDir = Quaternion.AngleAxis(directionAngleRange.Value, Vector3.forward) * headUp;
                }
            }

            DoTurn();
        }

        public override void OnUpdate()
        {
            DoTurn();
        }

        void DoTurn()
        {
            if (m_Controller == null)
            {
                return;
            }

            if (m_Controller.Body.IsDead)
            {
                Finish();
                return;
            }

            m_Controller.SetTargetDirection(m_NowDir);
        }
    }
}
