using System;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// Event arguments carrying one value.
    /// </summary>
    public class DataEventArgs<T> : EventArgs
    {
        private readonly T m_data;

        public DataEventArgs(T data)
        {
            m_data = data;
        }

        public T Data
        {
            get { return m_data; }
        }
    }
}
