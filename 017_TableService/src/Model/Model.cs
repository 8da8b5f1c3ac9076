/*
 * Holds two lazily created singletons, each using double-checked locking on a static lock object
 * and a volatile instance field. ProjectorModel wraps the projector returned by ProjectorFactory
 * and runs turn-on and turn-off requests on thread-pool threads. An IDLE/PROCESSING status lets
 * only one projector call run at a time; a request that arrives while another runs is dropped, not
 * queued. ProblemModel keeps a list of distinct problem strings under a lock, logging each add or
 * remove that actually changes the list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Management;
using Table_Service.Utilities;
using SBSDKComWrapperLib;
using Microsoft.Win32;

using libHardwareConfiguration;



namespace Table_Service.Model
{
    //****************************************************************************
    //
    // ProjectorModel
    // Provides the interface to Projector class and manages the call to it.
    // 
    //****************************************************************************
    public sealed class ProjectorModel
    {
        //Singleton Part
        static volatile ProjectorModel m_Instance;
        /// <summary>
        /// Guards both creation of the singleton and the status change in TryStartProcessing.
        /// </summary>
        static private object               m_SyncRoot = new Object();
        
        /// <summary>
        /// Starts as IDLE without any assignment, because IDLE is the enum's default value.
        /// </summary>
        private Status                      m_currentStatus;
        /// <summary>
        /// Both worker methods skip the projector call when this is null.
        /// </summary>
        private IProjector                  m_projector;
                
        //****************************************************************************    
        // Constructor
        //****************************************************************************
        private ProjectorModel() 
        {    
            m_projector = ProjectorFactory.CreateProjector();
        }
        
        //****************************************************************************    
        // Singleton accessor, the instance is created lazily.
        //****************************************************************************
        public static ProjectorModel Instance
        {
            get 
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from creating two instances. Volatile makes the
                // published reference visible to other threads.
                if (m_Instance == null) 
                {
                    lock (m_SyncRoot) 
                    {
                        if (m_Instance == null) 
                        {
                            m_Instance = new ProjectorModel();
                        }
                    }
                }
               
                return m_Instance;
            }
        }
        
        //****************************************************************************    
        // Tell Projector Class to turn it on in an asynchronous style.
        //****************************************************************************
        public void TurnOnProjector()
        {
            // Returns at once. BeginInvoke queues _TurnOnProjector on the thread pool with no
            // callback, and the result is not awaited, so outcomes show only in the log.
            Action action = _TurnOnProjector;
            action.BeginInvoke(null, null);
        }

        
        //****************************************************************************
        // Turn it on..
        //****************************************************************************
        private void _TurnOnProjector()
        {                
            // Tracks whether this call took the PROCESSING slot. Resetting the status from a call
            // that was turned away would free the slot while another call is still running.
            bool started = false;
            try
            {
                //Call Projector accessor..
                if (m_projector != null && TryStartProcessing())
                {
                    // Set before the projector call, so an exception thrown by TurnOnProjector
                    // still returns the status to IDLE in the finally block.
                    started = true;
                    m_projector.TurnOnProjector();
                    LogModel.Instance.Entry("Projector", "TurnOnProjector", "Success");
                }
            }
            catch (Exception e)
            {
                LogModel.Instance.Entry("Projector", "TurnOnProjector", e.Message);
            }
            finally
            {
                // The status goes back to IDLE whether the call succeeded or threw; a skipped call leaves it alone.
                if (started)
                    m_currentStatus = Status.IDLE;
            }
        }

        
        //****************************************************************************
        // Tell it to turn off in an asynchronous style.
        //****************************************************************************
        public void TurnOffProjector()
        {
            // Same fire-and-forget pattern as TurnOnProjector, with a log entry around each step.
            LogModel.Instance.Entry("Projector", "TurnOffProjector", "creating action");
            Action action = _TurnOffProjector;
            LogModel.Instance.Entry("Projector", "TurnOffProjector", "about to invoke action");
            action.BeginInvoke(null, null);
            LogModel.Instance.Entry("Projector", "TurnOffProjector", "done invoking action");
        }

        
        //****************************************************************************
        // Turn it off...
        //****************************************************************************
        private void _TurnOffProjector()
        {
            LogModel.Instance.Entry("Projector", "_TurnOffProjector", "starting");
            bool started = false;
            try
            {
                if (m_projector != null)
                {
                    LogModel.Instance.Entry("Projector", "Have projector in _TurnOffProjector", "");
                    LogModel.Instance.Entry("Projector", "_TurnOffProjector Status", m_currentStatus.ToString());
                    // A turn-off that arrives while a turn-on is still running is dropped, not
                    // retried; the status line logged just above is its only trace.
                    if (TryStartProcessing())
                    {
                        LogModel.Instance.Entry("Projector", "_TurnOffProjector Status was idle, starting call to m_projector.TurnOffProjector", "");
                        started = true;
                        m_projector.TurnOffProjector();
                        LogModel.Instance.Entry("Projector", "TurnOffProjector", "Success");
                    }
                }
                else
                    LogModel.Instance.Entry("Projector", "Had null m_projector in _TurnOffProjector", "");
            }
            catch (Exception e)
            {
                LogModel.Instance.Entry("Projector", "TurnOffProjector", e.Message);
            }
            finally
            {
                if (started)
                    m_currentStatus = Status.IDLE;
            }
        }

        /// <summary>
        /// Calls the projector directly, outside the status gate, so it can run while a turn-on or
        /// turn-off is in progress.
        /// </summary>
        public bool IsProjectorProjecting()
        {
            return m_projector.IsProjecting();
        }

        /// <summary>
        /// Atomically moves the status from IDLE to PROCESSING; returns false if a call is already running.
        /// </summary>
        private bool TryStartProcessing()
        {
            // Taking the same lock as Instance for both the check and the write means two worker
            // threads cannot both see IDLE.
            lock (m_SyncRoot)
            {
                if (m_currentStatus != Status.IDLE)
                    return false;
                m_currentStatus = Status.PROCESSING;
                return true;
            }
        }

        enum Status
        {
            IDLE,
            PROCESSING
        }

    }


    //****************************************************************************
    //
    // class ProblemModel
    // 
    // The goal of this class is to manage and orchestrate the problem handling. 
    //****************************************************************************

    class ProblemModel
    {
        private const int   PROBLEM_ON_TIME                 = 3;
        private const int   PROBLEM_OFF_TIME                = 3;
        private const int   NOPROBLEM_ON_TIME               = 0;
        private const int   NOPROBLEM_OFF_TIME              = 0;


        static volatile ProblemModel    m_Instance;
        static private object           m_SyncRoot          = new Object();

        /// <summary>
        /// Keeps insertion order; AddProblem keeps the entries distinct.
        /// </summary>
        private List<string>            m_problems          = new List<string>();

        #region Singleton Related Stuff

        //****************************************************************************
        // Ctor of this singleton class, we don't need it.
        //****************************************************************************
        private ProblemModel(){}
        
        //****************************************************************************
        // Lazily instantiate an instance. 
        //****************************************************************************
        public static ProblemModel Instance
        {
            get 
            {
                if (m_Instance == null) 
                {
                    lock (m_SyncRoot) 
                    {
                        if (m_Instance == null) 
                        {
                            m_Instance = new ProblemModel();
                        }
                    }
                }
               
                return m_Instance;
            }
        }

        #endregion

        /// <summary>
        /// Locks on the instance itself. Doing Contains and Add under one lock keeps a string from
        /// being listed twice when two threads add it at once, and only a real addition is logged.
        /// </summary>
        public void AddProblem(string problem)
        {
            lock (this)
            {
                if (!m_problems.Contains(problem))
                {
                    m_problems.Add(problem);
                    LogModel.Instance.Entry("ProblemModel", "AddProblem", problem);
                }
            }
        }

        /// <summary>
        /// Removing a problem that is not listed does nothing and logs nothing. Since entries are
        /// distinct, List.Remove drops the only match.
        /// </summary>
        public void RemoveProblem(string problem)
        {
            lock (this)
            {
                if (m_problems.Contains(problem))
                {
                    m_problems.Remove(problem);
                    LogModel.Instance.Entry("ProblemModel", "RemoveProblem", problem);
                }
            }
        }
    }
}
