using System;

namespace mivaVel.Input
{
    /// <summary>
    /// Singleton class that keeps track of the time since the timer was started.
    /// </summary>
    public sealed class ContactTimeController
    {
        // We can use a private static object here because only objects of this type should 
        // every access the m_Instance
        private static volatile ContactTimeController m_Instance;
        private static object m_SyncRoot = new Object();
        private int m_startTime;

        /// <summary>
        /// Constructor
        /// </summary>
        private ContactTimeController()
        {
            m_startTime = 0;
        }

        /// <summary>
        /// Double-checked locking; the volatile field makes the second null check read the instance
        /// another thread created.
        /// </summary>
        public static ContactTimeController Instance
        {
            get
            {

                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new ContactTimeController();
                        }
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Starts a timer at the current tick count
        /// </summary>
        public void StartTimer()
        {
            // The time stays relative to 0 until StartTimer is called, so before that
            // GetCurrentTime returns the raw tick count.
            m_startTime = Environment.TickCount;
        }

        /// <summary>
        /// Gets the current time in miliseconds
        /// </summary>
        /// <returns>Current Tick count</returns>
        public int GetCurrentTime()
        {
            // TickCount wraps roughly every 24.9 days, but the integer subtraction still gives the
            // right elapsed time across a single wrap.
            return (Environment.TickCount - m_startTime);
        }
    }
}
