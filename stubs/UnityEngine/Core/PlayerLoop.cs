// Stands in for the engine's player loop: fixed-step frames that send the messages and run coroutines, invokes and deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>Game seconds per frame.</summary>
        const float FrameStep = 1f / 30f;
        /// <summary>When set, a frame waits until the wall clock reaches its time (the host sets it; tests run unpaced).</summary>
        public static bool Paced;

        class Invocation { public MonoBehaviour owner; public string name; public float time, rate; public bool cancelled; }

        static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<Invocation> s_Invokes = new List<Invocation>();
        static List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static double s_Time;
        static Stopwatch s_Clock;
        static long s_PacedFrames;

        /// <summary>The live objects that have no parent, in creation order.</summary>
        public static List<GameObject> Roots { get { return GameObject.s_All.FindAll(g => g.transform.parent == null); } }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        public static void RunFrame()
        {
            Pace();
            s_Time += FrameStep;
            Time.frameCount++;
            // Unlike Unity, where deltaTime is the measured frame time and realtimeSinceStartup is
            // wall-clock time, here deltaTime is always the fixed step and realtimeSinceStartup
            // equals game time, even when Paced is set.
            Time.deltaTime = FrameStep;
            Time.time = Time.realtimeSinceStartup = (float)s_Time;
            SceneManager.LoadPending();
            for (bool any = true; any; )
            {
                any = false;
                foreach (var mb in MonoBehaviour.s_All.ToArray())
                    if (mb.m_On && !mb.m_Started && !mb.destroyed) { mb.m_Started = any = true; mb.Send("Start"); }
            }
            RunInvokes();
            // Coroutines resume here, before Update; Unity resumes a yield return null after
            // Update and before LateUpdate.
            RunCoroutines();
            // No FixedUpdate is ever sent; Unity also calls FixedUpdate on enabled behaviours at
            // its fixed time step.
            Send("Update");
            Send("LateUpdate");
            for (int pass = 0; pass < 10 && RunDestroys(); pass++) { }
            Input.EndFrame();
        }

        static void Pace()
        {
            if (!Paced) { s_Clock = null; return; }
            if (s_Clock == null) { s_Clock = Stopwatch.StartNew(); s_PacedFrames = 0; return; }
            double due = ++s_PacedFrames * FrameStep, now = s_Clock.Elapsed.TotalSeconds;
            if (now < due) Thread.Sleep(TimeSpan.FromSeconds(due - now));
            else if (now - due > 0.25) { s_Clock.Restart(); s_PacedFrames = 0; }
        }

        static void Send(string message)
        {
            foreach (var mb in MonoBehaviour.s_All.ToArray())
                if (mb.m_On && mb.m_Started && !mb.destroyed) mb.Send(message);
        }

        /// <summary>Sends OnApplicationPause(paused) to the enabled behaviours.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in MonoBehaviour.s_All.ToArray())
                if (mb.m_On && !mb.destroyed) mb.Send("OnApplicationPause", paused);
        }

        static bool Due(float time) { return Time.time >= time - 0.001f; }

        internal static void ScheduleDestroy(Object obj, float delay) { s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        static bool RunDestroys()
        {
            var due = s_Destroys.FindAll(d => Due(d.Value));
            if (due.Count == 0) return false;
            s_Destroys.RemoveAll(d => due.Contains(d));
            foreach (var d in due) if (d.Key != null) d.Key.DestroyNow();
            return true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            s_Invokes.Add(new Invocation { owner = owner, name = name, time = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            s_Invokes.RemoveAll(i => i.cancelled = ReferenceEquals(i.owner, owner) && (name == null || i.name == name));
        }

        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.cancelled || !Due(i.time)) continue;
                if (i.owner == null || i.rate <= 0) { i.cancelled = true; s_Invokes.Remove(i); }
                else i.time += i.rate;
                if (i.owner == null) continue;
                if (MonoBehaviour.FindMethod(i.owner.GetType(), i.name) == null)
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                else i.owner.Send(i.name);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            s_Coroutines.RemoveAll(c => c.m_Done |= ReferenceEquals(c.m_Owner, owner));
        }

        static void RunCoroutines()
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner == null || !c.m_Owner.gameObject.activeInHierarchy) c.m_Done = true;
                else if (Ready(c.m_Wait, c.m_WaitUntil)) Step(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static bool Ready(object wait, float until)
        {
            if (wait is WaitForSeconds) return Due(until);
            if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
            return !(wait is Coroutine) || ((Coroutine)wait).m_Done;
        }

        /// <summary>Runs a coroutine up to its next yield; a yielded IEnumerator runs nested in its place.</summary>
        static void Step(Coroutine c)
        {
            while (true)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.m_Done = true; return; }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { c.m_Done = true; return; }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator) { c.m_Stack.Push((IEnumerator)current); continue; }
                c.m_Wait = current;
                if (current is WaitForSeconds) c.m_WaitUntil = Time.time + ((WaitForSeconds)current).m_Seconds;
                return;
            }
        }
    }
}
