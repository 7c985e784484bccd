// Stand-in for the engine's UnityEngine.Events: UnityAction and UnityEvent with listeners added in code.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        protected readonly List<System.Delegate> m_calls = new List<System.Delegate>();

        public void RemoveAllListeners()
        {
            m_calls.Clear();
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            m_calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_calls.Remove(call);
        }

        // Calls the listeners in the order they were added; a listener added or removed during
        // the call takes effect from the next call.
        public void Invoke()
        {
            foreach (System.Delegate call in m_calls.ToArray())
            {
                ((UnityAction)call)();
            }
        }
    }
}
