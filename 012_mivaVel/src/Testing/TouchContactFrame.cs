/*
 * Holds the touch contacts recorded at one time point and converts them to and from CSV text. Each
 * contact becomes one line of thirteen comma-separated fields in CSV_FORMAT order, and a blank
 * line closes the frame. Serialize writes the doubles with the round-trip format in invariant
 * culture, and the parsing constructor reads them back in invariant culture, so the values are
 * restored exactly. A file of many frames can be read by calling the reader constructor repeatedly
 * on one StreamReader.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Globalization;
using mivaVel.Input;


namespace mivaVel.Testing
{
    #region TouchContactFrame class

    /// <summary>
    /// a time stamped frame representing a single time point for multiple
    /// touch contacts
    /// </summary>
    internal class TouchContactFrame
    {
        #region CSV serialization

        // fields should be in order and data should be in new line all in one string
        public const string CSV_FORMAT =
            "ID,"
            + "TimeStampTicks,"
            + "State,"
            + "Position-X,"
            + "Position-Y,"
            + "Velocity-X,"
            + "Velocity-Y,"
            + "Size-Width,"
            + "Size-Height,"
            + "Angle,"
            + "Intensity,"
            + "AxisAlignedSize-Width,"
            + "AxisAlignedSize-Height";

        // delimiter in CSV file
        private const char DELIMITER = ',';

        #endregion

        /// <summary>
        /// The time of the last parsed contact, or the value passed to the empty-frame constructor;
        /// 0 when no line parsed.
        /// </summary>
        private long m_Time;
        public long Time { get { return m_Time; } }


        private List<TouchContact> m_Contacts;
        public List<TouchContact> Contacts { get { return m_Contacts; } }

        /// <summary>
        /// create an empty frame at the specified time
        /// </summary>
        /// <param name="time">time</param>
        public TouchContactFrame(long time)
        {
            m_Time = time;
            m_Contacts = new List<TouchContact>();
        }

        /// <summary>
        /// parse an archived frame from the reader
        /// </summary>
        /// <param name="reader"></param>
        public TouchContactFrame(StreamReader reader)
        {
            m_Time = 0;
            m_Contacts = new List<TouchContact>();
            // Stops at the first empty line or at end of stream, where ReadLine returns null. The
            // blank line is consumed, so the next call starts at the following frame; at end of
            // stream the result is an empty frame with time 0.
            for (string s = reader.ReadLine(); !string.IsNullOrEmpty(s); s = reader.ReadLine())
            {
                string[] strings = s.Split(DELIMITER);
                // Lines with any other field count are skipped; a bad number inside a 13-field
                // line makes Parse throw.
                if (strings.Length == 13)
                {
                    // Parsed contacts are created with no owning device.
                    TouchContact contact = new TouchContact(null, Int32.Parse(strings[0]));
                    contact.TimeStampTicks = Int64.Parse(strings[1]);
                    // Matches the enum name written by Serialize, ignoring case.
                    contact.State = (TouchContactState)Enum.Parse(typeof(TouchContactState), strings[2], true);
                    contact.Position = new Point(Double.Parse(strings[3], CultureInfo.InvariantCulture), Double.Parse(strings[4], CultureInfo.InvariantCulture));
                    contact.Velocity = new Point(Double.Parse(strings[5], CultureInfo.InvariantCulture), Double.Parse(strings[6], CultureInfo.InvariantCulture));
                    contact.Size = new Size(Double.Parse(strings[7], CultureInfo.InvariantCulture), Double.Parse(strings[8], CultureInfo.InvariantCulture));
                    contact.Angle = Double.Parse(strings[9], CultureInfo.InvariantCulture);
                    contact.Intensity = Double.Parse(strings[10], CultureInfo.InvariantCulture);
                    contact.AxisAlignedSize = new Size(Double.Parse(strings[11], CultureInfo.InvariantCulture), Double.Parse(strings[12], CultureInfo.InvariantCulture));
                    m_Contacts.Add(contact);
                    // Each valid line overwrites the time, so contacts stamped 100 then 130 give
                    // the frame time 130.
                    m_Time = contact.TimeStampTicks;
                }
            }
        }


        /// <summary>
        /// Writes one line per contact and then an empty line, the terminator the reader
        /// constructor expects; an empty frame writes only the blank line.
        /// </summary>
        public void Serialize(StreamWriter writer)
        {
            foreach (TouchContact contact in m_Contacts)
            {
                string toWrite = "";
                toWrite = (toWrite + contact.ID.ToString()) + DELIMITER;
                toWrite = (toWrite + contact.TimeStampTicks.ToString()) + DELIMITER;
                toWrite = (toWrite + contact.State) + DELIMITER;
                // Invariant culture keeps a dot as decimal separator; a comma there would add
                // fields and the line would be skipped on reading.
                toWrite = (toWrite + contact.Position.X.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.Position.Y.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.Velocity.X.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.Velocity.Y.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.Size.Width.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.Size.Height.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.Angle.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.Intensity.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                toWrite = (toWrite + contact.AxisAlignedSize.Width.ToString("R", CultureInfo.InvariantCulture)) + DELIMITER;
                // No trailing delimiter, so splitting the line yields exactly 13 fields.
                toWrite = (toWrite + contact.AxisAlignedSize.Height.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine(toWrite);
            }
            writer.WriteLine();
        }
    }

    #endregion
}
