/*
 * Writes a comma-separated log of camera and touch service presence. It is enabled only by a
 * non-zero registry value, read once when the singleton is created. TurnOnLog sets the file path
 * and writes a session header. Entry adds a line only when the reported camera or touch service
 * state changes, or when forced. TurnOffLog writes a closing line. Each write creates the file or
 * opens it for append, writes one line and closes it.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Table_Service.Model
{
    public sealed class TouchServiceLogModel
    {
        private const string            SMART_REG_KEYS =                "HKEY_LOCAL_MACHINE\\Software\\SMART Technologies\\SMART Table";
        private const string            ENABLE_TOUCH_SERVICE_LOGGING =  "EnableTouchServiceLogging";

        /// <summary>
        /// UPDATE has no state of its own, so entries of that type are written only when forced.
        /// </summary>
        public enum EntryType           {CAMERA, TOUCHSERVICE, UPDATE};
        public enum ErrorType           {ERROR, NO_ERROR};


        private StreamWriter            m_logStream;
        private string                  m_logPath;
        /// <summary>
        /// Fixed when the singleton is built; later changes to the registry value are not seen by
        /// this instance.
        /// </summary>
        private bool                    m_isEnabled;

        /// <summary>
        /// Both start false, so a first report of false for either one is not logged unless forced.
        /// </summary>
        private bool                    m_cameraPresentState;
        private bool                    m_touchServicePresentState;

        static volatile TouchServiceLogModel   m_Instance;
        static private object                  m_SyncRoot = new Object();

        #region Singleton Related Stuff

        //****************************************************************************
        // Ctor of this singleton class.
        //****************************************************************************
        private TouchServiceLogModel() 
        {
            m_isEnabled                 = EnableTouchServiceLogging();
            m_logStream                 = null;
            m_logPath                   = string.Empty;

            m_cameraPresentState        = false;
            m_touchServicePresentState  = false;
        }
        
        //****************************************************************************
        // Lazily instantiate an instance. 
        //****************************************************************************
        public static TouchServiceLogModel Instance
        {
            get 
            {
                if (m_Instance == null) 
                {
                    lock (m_SyncRoot) 
                    {
                        if (m_Instance == null) 
                        {
                            m_Instance = new TouchServiceLogModel();
                        }
                    }
                }
               
                return m_Instance;
            }
        }
        #endregion  


        /// <summary>
        /// Until this sets a path, the empty path makes FileInfo throw inside PreSetup, the
        /// exception is swallowed, and nothing is written.
        /// </summary>
        public void TurnOnLog(string logPath)
        {
            m_logPath = logPath;
            WriteLineToFile("SESSION STARTED," + DateTime.Now);
            WriteLineToFile("  Camera  ,  Touch  ,  Message  ,  Time  ");
        }

        public void TurnOffLog()
        {
            WriteLineToFile("SESSION ENDED," + DateTime.Now);
        }

        public void Entry(EntryType type, bool state, string message)
        {
            Entry(type, state, message, false);
        }

        /// <summary>
        /// The state is updated before force is checked, so a forced entry still records the new
        /// state. Both state columns always show the current values. For example, CAMERA true after
        /// false writes 'True,False,msg,time', while a repeated CAMERA true writes nothing. States
        /// are tracked even when logging is disabled.
        /// </summary>
        public void Entry(EntryType type, bool state, string message, bool force)
        {
            if(UpdateTypeState(type, state) || force)
                WriteLineToFile(m_cameraPresentState.ToString() + "," + m_touchServicePresentState.ToString() + "," + message + "," + DateTime.Now);
        }

        /// <summary>
        /// Returns true only when the stored state for CAMERA or TOUCHSERVICE flips.
        /// </summary>
        private bool UpdateTypeState(EntryType type, bool state)
        {
            switch(type)
            {
                case EntryType.CAMERA:
                    if(m_cameraPresentState != state)
                    {
                        m_cameraPresentState = state;
                        return true;
                    }
                    break;
                case EntryType.TOUCHSERVICE:
                    if(m_touchServicePresentState != state)
                    {
                        m_touchServicePresentState = state;
                        return true;
                    }
                    break;
                default:
                    return false;
            }
            return false;
        }

        private bool EnableTouchServiceLogging()
        {
            object enableLogging = Registry.GetValue(SMART_REG_KEYS, ENABLE_TOUCH_SERVICE_LOGGING, null);
            // The value is unboxed as int; a missing key or value means disabled.
            if (enableLogging != null && (int)enableLogging != 0)
                return true;
            return false;
           
        }

        /// <summary>
        /// Opens a new writer on every call: CreateText for a new file, AppendText for an existing
        /// one. Errors are swallowed and leave m_logStream at its previous value.
        /// </summary>
        private void PreSetup()
        {
            try
            {
                FileInfo logFile = new FileInfo(m_logPath);

                if(!logFile.Exists)
                    m_logStream = logFile.CreateText();
                else if(logFile.Exists)
                    m_logStream = File.AppendText(m_logPath);
            }
            catch(Exception)
            {
                //Do nothing.
            }
        }

        /// <summary>
        /// Opens, writes one line and closes in finally, so each line is flushed on its own.
        /// m_logStream goes on referring to the closed writer until the next PreSetup replaces it.
        /// </summary>
        private void WriteLineToFile(string line)
        {
            try
            {
                if (m_isEnabled)
                {
                    PreSetup();
                    if (m_logStream != null)
                        m_logStream.WriteLine(line);
                }
            }
            catch (Exception)
            {
                //Do nothing.
            }
            finally
            {
                if (m_logStream != null)
                    m_logStream.Close();
            }
        }

    }
}
