/*
 * PlayMaker action that makes a slither weave by steering toward a direction that sways between
 * two angles around the heading it had on entry. OnEnter builds both directions from the head's up
 * axis and starts an endless yoyo tween on m_NowDir. Each frame the current value goes to the
 * controller. OnExit kills the tween so it stops writing once the state ends. The action finishes
 * when the owner dies.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Vector2 = UnityEngine.Vector2;
using DG.Tweening;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class SlitherAISlithering : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(SlitherController))]
        public FsmOwnerDefault gameObject;

        public FsmFloat directionAngleLeft;
        public FsmFloat directionAngleRight;
        public FsmFloat duration;

        private SlitherController m_Controller;
        /// <summary>
        /// Written by the tween and read each frame; it starts at the left direction.
        /// </summary>
        private Vector2 m_NowDir;
        private Tweener m_Tween;

        public override void Reset()
        {
            gameObject = null;
            directionAngleLeft = 30f;
            directionAngleRight = -30f;
            duration = 0.5f;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null)
            {
                m_Controller = go.GetComponent<SlitherController>();

                Vector3 headUp = m_Controller.Body.m_Head.up;
                // Angles rotate about the z axis, so positive values turn counter-clockwise in the
                // xy plane. With the head up axis at (0, 1) and 30 degrees, this gives about
                // (-0.5, 0.87).
                Vector2 leftDir = Quaternion.AngleAxis(directionAngleLeft.Value, Vector3.forward) * headUp;
                Vector2 rightDir = Quaternion.AngleAxis(directionAngleRight.Value, Vector3.forward) * headUp;
                m_NowDir = leftDir;
                // Endless yoyo until the state exits; defaults sweep from 30° left to 30° right every
                // 0.5 s. Vectors are interpolated linearly, so mid-swing ones are shorter than unit
                // length.
                m_Tween = DOTween.To((() => { return m_NowDir; }), (v => { m_NowDir = v; }), rightDir, duration.Value).SetLoops(-1, LoopType.Yoyo);
            }
            DoSlithering();
        }

        public override void OnUpdate()
        {
            DoSlithering();
        }

        public override void OnExit()
        {
            if (m_Tween != null)
            {
                m_Tween.Kill();
            }
        }

        void DoSlithering()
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
