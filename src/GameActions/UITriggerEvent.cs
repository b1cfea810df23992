/*
 * PlayMaker action that turns pointer events on a UI object into FSM events while its state is
 * active. OnEnter gets the object's EventTriggerListener and subscribes five handlers, each of
 * which sends its matching event. OnExit removes the same handlers so events stop and handlers
 * don't pile up when the state is entered again. The action never calls Finish, so it stays active
 * until the state is left.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace GameActions
{
    [ActionCategory("GameActions")]
    public class UITriggerEvent : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(UnityEngine.EventSystems.UIBehaviour))]
        public FsmGameObject gameObject;

        public FsmEvent onPointerDown;
        public FsmEvent onPointerUp;
        public FsmEvent onPointerEnter;
        public FsmEvent onPointerExit;
        public FsmEvent onPointerClick;

        /// <summary>
        /// Kept so that OnExit unsubscribes from the same listener it subscribed to; it stays null
        /// when no object was set on the first entry.
        /// </summary>
        EventTriggerListener m_Listener;

        public override void Reset()
        {
            gameObject = null;
            onPointerDown = null;
        }

        public override void OnEnter()
        {
            GameObject go = gameObject.Value;
            if (go != null)
            {
                m_Listener = EventTriggerListener.Get(go);
                m_Listener.onDown += OnPointerDown;
                m_Listener.onClick += OnPointerClick;
                m_Listener.onUp += OnPointerUp;
                m_Listener.onEnter += OnPointerEnter;
                m_Listener.onExit += OnPointerExit;
            }
        }

        public override void OnExit()
        {
            if (m_Listener != null)
            {
                m_Listener.onDown -= OnPointerDown;
                m_Listener.onClick -= OnPointerClick;
                m_Listener.onUp -= OnPointerUp;
                m_Listener.onEnter -= OnPointerEnter;
                m_Listener.onExit -= OnPointerExit;
            }

            base.OnExit();
        }

        void OnPointerDown()
        {
            Fsm.Event(onPointerDown);
        }

        void OnPointerUp()
        {
            Fsm.Event(onPointerUp);
        }

        void OnPointerEnter()
        {
            Fsm.Event(onPointerEnter);
        }

        void OnPointerExit()
        {
            Fsm.Event(onPointerExit);
        }

        void OnPointerClick()
        {
            Fsm.Event(onPointerClick);
        }
    }
}
