/*
 * Immutable event data for the outcome of a content operation: the produced object, the file name
 * that goes with it, any exception, and a cancelled flag. The parameterless constructor leaves all
 * four at null or false, and the single-argument constructor sets only the error.
 */
using System;

namespace mivaVel.Content
{
    public sealed class ContentEventArgs : EventArgs
    {
        private Object m_content;
        private String m_sContentFileName;
        private Exception m_error;
        private bool m_bCancelled;

        public ContentEventArgs()
            : base()
        {
        }

        public ContentEventArgs(Exception error)
            : base()
        {
            m_error = error;
        }

        public ContentEventArgs(Object content, String contentFileName, Exception error, bool cancelled)
            : base()
        {
            m_content = content;
            m_sContentFileName = contentFileName;
            m_error = error;
            m_bCancelled = cancelled;
        }

        public object Content { get { return m_content;  } }
        public String ContentFileName { get { return m_sContentFileName; } }
        public Exception Error { get { return m_error;  } }
        public bool Cancelled { get { return m_bCancelled;  } }

    }
}
