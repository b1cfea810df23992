/*
 * PlayMaker action that makes a slither wander by picking a new random heading at random intervals
 * until it dies. Each frame it checks how long it has been since the last pick. Once that time
 * exceeds the current interval, it rotates the head's up axis by a random angle within plus or
 * minus directionAngleRange and sends it to the controller. It then draws the next interval
 * between intervalMin and intervalMax.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SlitherAIWander : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(SlitherController))]
        public FsmOwnerDefault gameObject;

        public FsmFloat directionAngleRange;
        public FsmFloat intervalMin;
        public FsmFloat intervalMax;

        private SlitherController m_Controller;
        /// <summary>
        /// Both timing fields start at zero on a new instance, so the first frame with Time.time
        /// above zero picks a direction at once.
        /// </summary>
        private float m_LastThink;
        private float m_Interval;

        public override void Reset()
        {
            gameObject = null;
            // The default of 360 allows any direction, since the drawn angle covers -360 to 360
            // degrees.
            directionAngleRange = 360f;
            intervalMin = 0.5f;
            intervalMax = 2f;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                m_Controller = go.GetComponent<SlitherController>();
            }
            DoWander();
        }

        public override void OnUpdate()
        {
            DoWander();
        }

        void DoWander()
        {
            if (m_Controller == null)
            {
                return;
            }

            if(m_Controller.Body.IsDead)
            {
                Finish();
                return;
            }

            if (Time.time - m_LastThink > m_Interval)
            {
                Vector3 headUp = m_Controller.Body.m_Head.up;
                Vector3 dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-directionAngleRange.Value, directionAngleRange.Value), Vector3.forward) * headUp;
                m_Controller.SetTargetDirection(dir);

                UpdateThinkInterval();
                m_LastThink = Time.time;
            }
        }

        void UpdateThinkInterval()
        {
            // With the defaults, a new direction comes every 0.5 to 2 seconds.
            m_Interval = UnityEngine.Random.Range(intervalMin.Value, intervalMax.Value);
        }
    }
}
