// Stand-in for the engine's coroutines: Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Polled }

        static readonly List<Coroutine> s_running = new List<Coroutine>();

        readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        Wait m_wait;
        int m_waitFrame;
        float m_waitUntil;
        Coroutine m_waitRoutine;
        object m_waitObject;
        PropertyInfo m_poll;
        bool m_pollWhileTrue;

        Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        // Runs the routine at once up to its first yield, as the engine does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            s_running.Add(c);
            c.Step();
            return c;
        }

        void Step()
        {
            while (true)
            {
                if (m_stack.Count == 0) { m_done = true; return; }
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    m_done = true;
                    EngineLoop.LogCaught(e);
                    return;
                }
                if (!moved) { m_stack.Pop(); continue; }
                object y = top.Current;
                m_waitFrame = EngineLoop.FrameCount;
                if (y == null) { m_wait = Wait.NextFrame; return; }
                if (y is WaitForEndOfFrame) { m_wait = Wait.EndOfFrame; return; }
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null)
                {
                    m_wait = Wait.Seconds;
                    m_waitUntil = Time.s_time + seconds.m_seconds;
                    return;
                }
                Coroutine routine = y as Coroutine;
                if (routine != null)
                {
                    if (routine.m_done) continue;
                    m_wait = Wait.Routine;
                    m_waitRoutine = routine;
                    return;
                }
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { m_stack.Push(nested); continue; }
                // Any yielded object with a bool keepWaiting or isDone property is polled here;
                // the engine waits one frame for objects that are not its own yield or operation
                // types.
                PropertyInfo keepWaiting = y.GetType().GetProperty("keepWaiting", typeof(bool));
                PropertyInfo isDone = y.GetType().GetProperty("isDone", typeof(bool));
                if (keepWaiting != null || isDone != null)
                {
                    m_wait = Wait.Polled;
                    m_waitObject = y;
                    m_poll = keepWaiting ?? isDone;
                    m_pollWhileTrue = keepWaiting != null;
                    return;
                }
                m_wait = Wait.NextFrame;
                return;
            }
        }

        bool OwnerGone()
        {
            return Object.IsNull(m_owner) || !m_owner.m_gameObject.m_activeCached;
        }

        bool Ready()
        {
            switch (m_wait)
            {
                case Wait.NextFrame:
                    return EngineLoop.FrameCount > m_waitFrame;
                case Wait.Seconds:
                    return EngineLoop.FrameCount > m_waitFrame && Time.s_time >= m_waitUntil;
                case Wait.Routine:
                    return m_waitRoutine.m_done;
                case Wait.Polled:
                    if (EngineLoop.FrameCount <= m_waitFrame) return false;
                    bool value = (bool)m_poll.GetValue(m_waitObject, null);
                    return m_pollWhileTrue ? !value : value;
                default:
                    return false;
            }
        }

        // After Update: what waits for a frame, for seconds, for another routine or for an operation.
        internal static void ResumeAfterUpdate()
        {
            int n = s_running.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = s_running[i];
                if (c.m_done) continue;
                if (c.OwnerGone()) { c.m_done = true; continue; }
                if (c.m_wait == Wait.EndOfFrame) continue;
                bool ready;
                try
                {
                    ready = c.Ready();
                }
                catch (Exception e)
                {
                    c.m_done = true;
                    EngineLoop.LogCaught(e);
                    continue;
                }
                if (ready) c.Step();
            }
            s_running.RemoveAll(c => c.m_done);
        }

        internal static void ResumeEndOfFrame()
        {
            int n = s_running.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = s_running[i];
                if (c.m_done || c.m_wait != Wait.EndOfFrame) continue;
                if (c.OwnerGone()) { c.m_done = true; continue; }
                c.Step();
            }
            s_running.RemoveAll(c => c.m_done);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_running)
            {
                if ((object)c.m_owner == (object)owner) c.m_done = true;
            }
        }

        internal static void Clear()
        {
            s_running.Clear();
        }
    }
}
