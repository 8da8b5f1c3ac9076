using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using CuttingEdge.Logging;
using mivaVel.Input;
using mivaVel.Table;

namespace mivaVel.Testing
{
    /// <summary>
    /// Runs a program under test: with -record it records the touch input and every milestone the
    /// program reports; with -play it plays the recorded touches back and compares each milestone
    /// with the recorded one, in order; with -update it plays back and records the milestones anew.
    /// Files sit in the Testing folder beside the program, named after it.
    /// </summary>
    public class TestManager
    {
        private const int SEED = 1;
        private const string TOUCH_FILE_EXT = ".touch.csv";
        private const string MILESTONE_FILE_EXT = ".milestones.xml";
        private const string MILESTONES = "Milestones";

        private TableManager.TestState m_state = TableManager.TestState.None;
        private TouchContactEmulator m_emulator = new TouchContactEmulator();
        private List<Milestone> m_milestones = new List<Milestone>();
        private int m_nextMilestone;
        private int m_failures;
        private string m_milestoneFile;
        private string m_touchFile;
        private bool m_touchesStarted;

        /// <summary>
        /// The seed of the table's random numbers in test runs, the same in every run.
        /// </summary>
        public int Seed
        {
            get { return SEED; }
        }

        /// <summary>
        /// Milestones that did not match (or were missing) in a play run so far.
        /// </summary>
        public int Failures
        {
            get { return m_failures; }
        }

        public void Initialize()
        {
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TableManager.TestingDirectory.TrimEnd('\\'));
            Initialize(TableManager.TableTestState, directory, name);
        }

        public void Initialize(TableManager.TestState state, string directory, string name)
        {
            m_state = state;
            m_milestones = new List<Milestone>();
            m_nextMilestone = 0;
            m_failures = 0;
            m_touchesStarted = false;
            m_milestoneFile = Path.Combine(directory, name + MILESTONE_FILE_EXT);
            m_touchFile = Path.Combine(directory, name + TOUCH_FILE_EXT);

            switch (m_state)
            {
                case TableManager.TestState.None:
                    m_emulator.Disable();
                    break;

                case TableManager.TestState.Record:
                    Directory.CreateDirectory(directory);
                    break;

                case TableManager.TestState.Play:
                    foreach (XElement element in XDocument.Load(m_milestoneFile).Root.Elements())
                    {
                        m_milestones.Add(new Milestone(element));
                    }
                    break;
            }
        }

        public void AttachTouchDevice(TouchDeviceBase device)
        {
            m_emulator.AttachTouchDevice(device);
            StartTouches();
        }

        public void SetEmulateTouchDevice(EmulateTouchDevice device)
        {
            m_emulator.EmulateTouchDevice = device;
            StartTouches();
        }

        /// <summary>
        /// Touches are recorded, or played back, from the moment the input framework hands over
        /// its first device.
        /// </summary>
        private void StartTouches()
        {
            if (m_touchesStarted)
            {
                return;
            }

            switch (m_state)
            {
                case TableManager.TestState.Record:
                    m_touchesStarted = true;
                    m_emulator.StartRecord(m_touchFile);
                    break;

                case TableManager.TestState.Play:
                case TableManager.TestState.Update:
                    m_touchesStarted = true;
                    m_emulator.StartPlayback(m_touchFile);
                    break;
            }
        }

        /// <summary>
        /// Records the milestone (record, update) or compares it with the next recorded one (play).
        /// </summary>
        public void ProcessMilestone(Milestone milestone)
        {
            switch (m_state)
            {
                case TableManager.TestState.Record:
                case TableManager.TestState.Update:
                    m_milestones.Add(milestone);
                    break;

                case TableManager.TestState.Play:
                    if (m_nextMilestone >= m_milestones.Count || !m_milestones[m_nextMilestone].Equals(milestone))
                    {
                        m_failures++;
                        Logger.Log(LoggingEventType.Error, "Milestone " + (m_nextMilestone + 1) + " does not match: " + milestone.Serialize());
                    }
                    m_nextMilestone++;
                    break;
            }
        }

        /// <summary>
        /// Ends the run: a recording saves its touches and milestones; a play run counts the
        /// milestones that never came and logs the result.
        /// </summary>
        public void Close()
        {
            if (m_touchesStarted)
            {
                m_emulator.Stop();
                m_touchesStarted = false;
            }

            switch (m_state)
            {
                case TableManager.TestState.Record:
                case TableManager.TestState.Update:
                    XElement root = new XElement(MILESTONES);
                    foreach (Milestone milestone in m_milestones)
                    {
                        root.Add(milestone.Serialize());
                    }
                    new XDocument(root).Save(m_milestoneFile);
                    break;

                case TableManager.TestState.Play:
                    if (m_nextMilestone < m_milestones.Count)
                    {
                        m_failures += m_milestones.Count - m_nextMilestone;
                        Logger.Log(LoggingEventType.Error, (m_milestones.Count - m_nextMilestone) + " milestones were not reached");
                    }
                    Logger.Log(m_failures == 0 ? LoggingEventType.Information : LoggingEventType.Error,
                               "Test " + (m_failures == 0 ? "passed" : "failed") + ": " + m_failures + " of " + m_milestones.Count + " milestones failed");
                    break;
            }
            m_state = TableManager.TestState.None;
        }
    }
}
