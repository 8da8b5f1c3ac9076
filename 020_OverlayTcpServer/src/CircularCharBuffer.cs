/*
 * Stores characters in a fixed ring array where m_start is the index of the oldest character and
 * m_end is one past the newest, both wrapping to 0 at m_size. Add overwrites the oldest character
 * once the ring is full, Read and Remove advance m_start, and Peek copies without moving it.
 * Length derives the count from the two indices.
 */
namespace OverlayTcpServer
{
    public class CircularCharBuffer {
        private int m_size;
        private char[] m_buffer;
        private int m_start;
        private int m_end;

        private CircularCharBuffer() {
        }

        public CircularCharBuffer(int desiredSize) {
            // One slot stays unused so that m_start == m_end always means empty rather than full;
            // with desiredSize 3, m_size is 4 and at most 3 characters are held.
            m_size = desiredSize + 1;
            m_buffer = new char[m_size];
            m_start = 0;
            m_end = 0;
        }

        /// <summary>
        /// Add from data int index to count to the buffer. Leaves index and count untouched.
        /// </summary>
        public void Add(char[] data, ref int index, ref int count) {
            // Copies data from position index up to but not including count, so count acts as an
            // end position rather than a length.
            for (int i = index; i < count; ++i) {
                m_buffer[m_end] = data[i];
                ++m_end;
                if (m_end >= m_size) {
                    m_end = 0;
                }
                // When the write catches up with m_start the ring is full, so m_start moves on one
                // and the oldest character is lost.
                if (m_end == m_start) {
                    // advance start (loosing the first entry)
                    ++m_start;
                    if (m_start >= m_size) {
                        m_start = 0;
                    }
                }
            }
        }

        public void Remove(int count) {
            int length = Length();
            int realCount = count > length ? length : count;
            m_start += realCount;
            if (m_start >= m_size) {
                // A single subtraction is enough because realCount never exceeds Length, which
                // stays below m_size.
                m_start -= m_size;
            }
        }

        public char[] Read(int count) {
            int length = Length();
            int realCount = count > length ? length : count;
            char[] output = new char[realCount];

            for (int i = 0; i < realCount; ++i) {
                output[i] = m_buffer[m_start];
                ++m_start;
                if (m_start >= m_size) {
                    m_start = 0;
                }
            }

            return output;
        }

        public char Peek() {
            // Returns '\0' when empty, which a caller cannot tell apart from a stored '\0'.
            if (Length() > 0) return m_buffer[m_start];
            else return '\0';
        }

        public char Read() {
            if (Length() > 0) {
                char value = m_buffer[m_start++];
                if (m_start >= m_size) m_start = 0;
                return value;
            }
            else return '\0';
        }

        public char[] Peek(int count) {
            int length = Length();
            int realCount = count > length ? length : count;
            int tempStart = m_start;
            char[] output = new char[realCount];

            for (int i = 0; i < realCount; ++i) {
                output[i] = m_buffer[tempStart];
                ++tempStart;
                if (tempStart >= m_size) {
                    tempStart = 0;
                }
            }

            return output;
        }

        public void Clear() {
            m_start = m_end = 0;
        }

        public int Length() {
            // check if size is difference between bottom and top
            if (m_start > m_end) {
                // Wrapped case: with m_size 4, m_start 3 and m_end 1, the length is 1 + 4 - 3 = 2.
                return m_end + m_size - m_start;
            } else if (m_start < m_end) {
                return m_end - m_start;
            } else return 0;
        }
    }
}
