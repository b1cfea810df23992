// Stand-in for PlayMaker (HutongGames.PlayMaker and the global PlayMakerFSM): state machines of actions that the host builds in code, run each frame,
// and its built-in actions that the scenes' machines use.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker
{
    public enum UIHint { Variable }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute { public ActionCategoryAttribute(string category) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute { public CheckForComponentAttribute(Type type) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute { public UIHintAttribute(UIHint hint) { } }

    public abstract class NamedVariable { }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }

    public class FsmInt : NamedVariable { public int Value { get; set; } }
    public class FsmString : NamedVariable { public string Value { get; set; } = ""; }
    public class FsmVector2 : NamedVariable { public Vector2 Value { get; set; } }
    public class FsmGameObject : NamedVariable { public GameObject Value { get; set; } }

    public class FsmOwnerDefault { }

    public class FsmEvent
    {
        public FsmEvent(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>The constructor calls Reset, so a new action holds its defaults (as one added in the editor does) before the host sets fields.</summary>
    public abstract class FsmStateAction
    {
        protected FsmStateAction() { Reset(); }

        public Fsm Fsm { get; internal set; }
        public bool Finished { get; internal set; }

        public void Finish() { Finished = true; }
        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }
    }

    /// <summary>
    /// Stands in for PlayMaker's built-in actions that the scenes' machines use (Create Object, Activate Game Object, Bool Test,
    /// Wait): runs its work on entry, finishes once its condition holds (at once without one), then sends its event, if any.
    /// </summary>
    public class BuiltInAction : FsmStateAction
    {
        public Action m_Work;
        public Func<bool> m_Until;
        public Func<string> m_Event;

        public override void OnEnter()
        {
            if (m_Work != null) m_Work();
            OnUpdate();
        }

        public override void OnUpdate()
        {
            if (Finished || (m_Until != null && !m_Until())) return;
            Finish();
            if (m_Event != null) Fsm.Event(m_Event());
        }
    }

    /// <summary>
    /// Named states, each with its actions and transitions on named events. Entering a state runs OnEnter of each action,
    /// then each frame OnUpdate of the unfinished ones; once all have finished the state sends "FINISHED". An event moves
    /// at once to its target state (the state's own transitions first, then the global ones), running OnExit of each action.
    /// </summary>
    public class Fsm
    {
        public const string FinishedEvent = "FINISHED";

        class State
        {
            public string name;
            public FsmStateAction[] actions;
            public Dictionary<string, string> transitions = new Dictionary<string, string>();
            public bool finishSent;
        }

        readonly Dictionary<string, State> m_States = new Dictionary<string, State>();
        readonly Dictionary<string, string> m_Global = new Dictionary<string, string>();
        readonly PlayMakerFSM m_Owner;
        State m_Active;
        string m_StartState;
        bool m_Started;
        int m_Depth;

        internal Fsm(PlayMakerFSM owner) { m_Owner = owner; }

        public string ActiveStateName { get { return m_Active == null ? null : m_Active.name; } }

        /// <summary>Host: adds a state (the first one added is entered on start); the actions' unset variable fields get empty variables, as the editor's serializer gives them.</summary>
        public Fsm AddState(string name, params FsmStateAction[] actions)
        {
            foreach (var a in actions)
            {
                a.Fsm = this;
                foreach (var f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (typeof(NamedVariable).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(a) == null)
                        f.SetValue(a, Activator.CreateInstance(f.FieldType));
            }
            m_States[name] = new State { name = name, actions = actions };
            if (m_StartState == null) m_StartState = name;
            return this;
        }

        public Fsm AddTransition(string from, string eventName, string to) { m_States[from].transitions[eventName] = to; return this; }
        public Fsm AddGlobalTransition(string eventName, string to) { m_Global[eventName] = to; return this; }

        /// <summary>Always the owner: nothing picks another object.</summary>
        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault) { return m_Owner.gameObject; }

        public void Event(FsmEvent fsmEvent) { if (fsmEvent != null) Event(fsmEvent.Name); }

        public void Event(string eventName)
        {
            string to;
            if (!m_Started || eventName == null) return;
            if ((m_Active != null && m_Active.transitions.TryGetValue(eventName, out to)) || m_Global.TryGetValue(eventName, out to)) Enter(to);
        }

        internal void Start()
        {
            if (m_Started || m_StartState == null) return;
            m_Started = true;
            Enter(m_StartState);
        }

        internal void Stop()
        {
            var state = m_Active;
            m_Active = null;
            m_Started = false;
            if (state != null) foreach (var a in state.actions) a.OnExit();
        }

        void Enter(string name)
        {
            if (m_Depth > 100) { Debug.LogError("PlayMaker: loop of state changes stopped at " + name); return; }
            m_Depth++;
            try
            {
                if (m_Active != null) foreach (var a in m_Active.actions) a.OnExit();
                var state = m_Active = m_States[name];
                state.finishSent = false;
                foreach (var a in state.actions) a.Finished = false;
                foreach (var a in state.actions)
                {
                    a.OnEnter();
                    if (m_Active != state) return;
                }
                CheckFinished(state);
            }
            finally { m_Depth--; }
        }

        internal void Update()
        {
            var state = m_Active;
            if (state == null) return;
            foreach (var a in state.actions)
            {
                if (a.Finished) continue;
                a.OnUpdate();
                if (m_Active != state) return;
            }
            CheckFinished(state);
        }

        void CheckFinished(State state)
        {
            if (state.finishSent || Array.Exists(state.actions, a => !a.Finished)) return;
            state.finishSent = true;
            Event(FinishedEvent);
        }
    }
}

/// <summary>Runs its Fsm: starts it on Start, updates it each frame, stops it (OnExit of the active state) on destroy.</summary>
public class PlayMakerFSM : MonoBehaviour
{
    Fsm m_Fsm;

    public Fsm Fsm { get { return m_Fsm ?? (m_Fsm = new Fsm(this)); } }
    public string ActiveStateName { get { return Fsm.ActiveStateName; } }

    public void SendEvent(string eventName) { Fsm.Event(eventName); }

    void Start() { Fsm.Start(); }
    void Update() { Fsm.Update(); }
    void OnDestroy() { Fsm.Stop(); }
}
