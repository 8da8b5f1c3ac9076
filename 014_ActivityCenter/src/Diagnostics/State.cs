/*
 * Keeps the list of diagnostic messages in an XML file under a DiagnosticState root, with each
 * message written as a Message element inside Notifications. Load reads the file at
 * FileSystem.ErrorDiagnosticsState and drops messages that are Good or older than twelve hours. It
 * rewrites the file only when something was dropped, then returns the trimmed state; a missing or
 * unreadable file yields an empty State. Save overwrites that same file and logs any failure
 * instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;


namespace ActivityCenter.Diagnostics
{
    [XmlRoot("DiagnosticState", IsNullable = false)]
    public class State
    {
        private List<Message> m_errors;

        public State()
        {
            m_errors = new List<Message>();
        }

        /// <summary>
        /// Errors has only a getter, so XmlSerializer fills it on load by adding to the list the
        /// constructor created; m_errors must therefore never be null.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Message")]
        [System.Xml.Serialization.XmlArray("Notifications")]
        public List<Message> Errors
        {
            get { return m_errors; }
        }

        public void Save()
        {
            try
            {
                string path = mivaVel.Table.Utilities.FileSystem.ErrorDiagnosticsState;
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(State));
                // append is false, so the file is truncated and each save replaces the earlier
                // contents.
                TextWriter writer = new StreamWriter(path, false);
                xmlSerializer.Serialize(writer, this);
                writer.Close();
                writer.Dispose();
            }
            catch (Exception ex)
            {
                // Every exception, including one from a bad path, is logged and swallowed, so
                // callers cannot tell whether the save succeeded.
                CuttingEdge.Logging.Logger.Log(CuttingEdge.Logging.LoggingEventType.Error, "Caught Exception", ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        public static void Save(State state)
        {
            state.Save();
        }

        public static State Load()
        {
            string path = mivaVel.Table.Utilities.FileSystem.ErrorDiagnosticsState;

            if (File.Exists(path))
            {
                try
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(State));
                    FileStream fs = new FileStream(path, FileMode.Open);
                    // DTD processing is prohibited and no resolver is set, so the reader does not
                    // load external entities or DTDs while parsing.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    XmlReader reader = XmlReader.Create(fs, settings);
                    State result = (State)serializer.Deserialize(reader);
                    reader.Close();
                    fs.Close();
                    fs.Dispose();

                    bool bSaved = false;

                    // Walking from the end keeps RemoveAt from shifting entries not yet visited.
                    // Example: a message stamped 13 hours ago has an age of 13h, which exceeds
                    // DISMISS_AGE (12h), so it is removed.
                    for (int i = result.Errors.Count - 1; i >= 0; i--)
                    {
                        TimeSpan age = DateTime.Now - result.Errors[i].Timestamp;
                        if (result.Errors[i].Severity == Severity.Good || age > DISMISS_AGE)
                        {
                            result.Errors.RemoveAt(i);
                            bSaved = true;
                        }
                    }

                    if (bSaved)
                    {
                        // The file is rewritten only when entries were removed, so the next Load
                        // reads the pruned list.
                        result.Save();
                    }

                    return result;
                }
                catch 
                {
                }
            }
            else
            {
                return new State();
            }

            // Reached only when opening or parsing the existing file threw. The empty catch
            // discards the error, the caller gets an empty State, and the file itself is left as
            // it was.
            return new State();
        }

        /// <summary>
        /// Twelve hours, measured against DateTime.Now in Load.
        /// </summary>
        private static TimeSpan DISMISS_AGE = new TimeSpan(12, 0, 0);
    }
} // ActivityCenter.Diagnostics
