namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// A value shared between threads: every read and write is made under one lock, and the value
    /// counts as set once it is not null.
    /// </summary>
    public class GuardedValue<T> where T : class
    {
        private readonly object m_lock = new object();
        private T m_value;

        public GuardedValue(T value)
        {
            m_value = value;
        }

        public T Value
        {
            get { lock (m_lock) { return m_value; } }
            set { lock (m_lock) { m_value = value; } }
        }

        public bool IsSet
        {
            get { lock (m_lock) { return m_value != null; } }
        }
    }
}
