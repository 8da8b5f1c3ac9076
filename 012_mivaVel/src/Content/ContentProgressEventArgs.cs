/*
 * Carries one progress report for a content download: the content object, its file name, the bytes
 * received so far and the expected total. A completion ratio is computed once in the constructor,
 * and every value is read-only after construction.
 */
using System;

namespace mivaVel.Content
{
    public sealed class ContentProgressEventArgs : System.EventArgs
    {
        private object m_content;
        private string m_sContentFileName;
        private long m_lBytesReceived;
        private long m_lTotalBytesToReceive;
        private double m_dProgressPercentage;

        public ContentProgressEventArgs(object content, string contentFileName, long bytesReceived, long totalBytesToReceive)
        {
            m_content = content;
            m_sContentFileName = contentFileName;
            m_lBytesReceived = bytesReceived;
            m_lTotalBytesToReceive = totalBytesToReceive;
            // This is a fraction, not a percent: 512 of 2048 bytes gives 0.25. Because the
            // division is on doubles, a total of 0 gives positive infinity, or NaN when bytes
            // received is also 0, and nothing throws.
            m_dProgressPercentage = (double)m_lBytesReceived / (double)m_lTotalBytesToReceive;
        }

        public object Content
        {
            get
            {
                return m_content;
            }
        }

        public string ContentFileName
        {
            get
            {
                return m_sContentFileName;
            }
        }

        public long BytesReceived
        {
            get
            {
                return m_lBytesReceived;
            }
        }

        public long TotalBytesToReceive
        {
            get
            {
                return m_lTotalBytesToReceive;
            }
        }

        public double ProgressPercentage
        {
            get
            {
                return m_dProgressPercentage;
            }
        }
    }
}
