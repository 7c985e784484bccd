/*
 * Base class for work that runs ThreadFunction either on the calling thread or on a new background
 * thread. It exposes a done flag that callers can poll from the main thread or wait on through the
 * WaitFor coroutine. A static per-category counter tracks how many background jobs of each
 * category are running: Start always launches, while TryToStart launches only while the count is
 * below the processor count. The counter changes only under sm_threadCountLock, which is always
 * taken inside m_lock. Run decrements the counter in its finally block, so a job that throws still
 * releases its slot.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace GLib
{
    public class ThreadedJob
    {
        /// <summary>
        /// Indexed by the THREAD_CATEGORY constants, so a category outside 0 to 2 throws when
        /// counted.
        /// </summary>
        public static int[] sm_threadCount = new int[3];

        private static readonly object sm_threadCountLock = new object();

        public const int THREAD_CATEGORY_PATHFINDING = 0;
        public const int THREAD_CATEGORY_LIGHTING = 1;
        public const int THREAD_CATEGORY_PATHFINDING_GRID = 2;

        int m_category;
        
        /// <summary>
        /// Per-category limit checked by TryToStart.
        /// </summary>
        int THREAD_COUNT = Environment.ProcessorCount;
        private readonly object m_lock = new object();
        private bool m_isDone;
        private bool m_isRunning;
        private Thread m_thread;

        public bool IsDone
        {
            get
            {
                bool tmp;
                lock (m_lock)
                {
                    tmp = m_isDone;
                }
                return tmp;
            }
            set
            {
                lock (m_lock)
                {
                    m_isDone = value;
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                bool tmp;
                lock (m_lock)
                {
                    tmp = m_isRunning;
                }
                return tmp;
            }
        }

        public virtual void Start(int category, bool threaded = true)
        {
            m_category = category;

            // The synchronous path runs on the caller's thread, returns only once the job is done,
            // and never touches the category counter.
            if (!threaded)
            {
                ThreadFunction();

                IsDone = true;

                m_isRunning = false;
            }
            else
            {
                m_thread = new Thread(Run);

                lock (m_lock)
                {
                    lock (sm_threadCountLock)
                    {
                        // The count is raised before the thread starts, so the decrement in Run
                        // always has a matching increment.
                        sm_threadCount[m_category]++;
                    }

                    m_isRunning = true;
                }

                m_thread.Start();
            }
        }

        public void TryToStart(int category, bool threaded = true)
        {
            m_category = category;

            if (!threaded)
            {
                ThreadFunction();

                IsDone = true;

                m_isRunning = false;
            }
            else
            {
                bool start = false;

                lock (m_lock)
                {
                    lock (sm_threadCountLock)
                    {
                        // When the category is full nothing starts and IsRunning keeps its old
                        // value, so the caller has to try again later.
                        if (sm_threadCount[m_category] < THREAD_COUNT)
                        {
                            start = true;

                            m_isRunning = true;

                            m_thread = new Thread(Run);

                            sm_threadCount[m_category]++;

                            // The thread starts while both locks are held, so the finally block in
                            // Run waits on m_lock until this method releases it.
                            m_thread.Start();
                        }
                    }
                }
                
            }
        }

        public virtual void Abort()
        {
            if (m_thread != null)
            {
                m_thread.Abort();
            }
        }

        protected virtual void ThreadFunction()
        {
        }

        public virtual bool Update()
        {
            // Subclasses can override this to add per-frame work. IsDone is set once and never
            // cleared here, so a reused instance keeps reporting done.
            if (IsDone)
            {
                return true;
            }
            return false;
        }

        public IEnumerator WaitFor()
        {
            while (!Update())
            {
                // Yielding null makes a Unity coroutine check again once per frame.
                yield return null;
            }
        }

        private void Run()
        {
            try
            {
                ThreadFunction();
            }
            catch (Exception ex)
            {
                // Only the message is logged. The job is still marked done, so IsDone alone cannot
                // tell failure from success.
                Debug.LogError(ex.Message);
            }
            finally
            {
                lock (m_lock)
                {
                    lock (sm_threadCountLock)
                    {
                        sm_threadCount[m_category]--;
                    }

                    m_isRunning = false;
                    // The setter takes m_lock again; C# locks are reentrant for the thread that
                    // holds them, so this does not deadlock.
                    IsDone = true;
                }
            }
        }
    }
}
