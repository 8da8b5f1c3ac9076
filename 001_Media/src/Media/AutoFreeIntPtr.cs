/*
 * Holds an unmanaged pointer and frees it with Marshal.FreeHGlobal on Dispose, so a using block
 * releases native buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace Media
{

    public class AutoFreeIntPtr : IDisposable
    {
        private IntPtr m_Ptr;

        public IntPtr Ptr { get { return m_Ptr; } }

        public AutoFreeIntPtr(IntPtr ptr)
        {
            m_Ptr = ptr;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(m_Ptr);
        }
    }
}
