/*
 * Uses a named Win32 manual-reset event to detect a second instance and let it signal the first.
 * The first object to run this constructor creates the event. It then starts a thread that waits
 * on the event, resets it, and invokes the form's eventSignalled delegate on the UI thread. A
 * later instance finds the event already open, reports that through EventAlreadyExists, and can
 * wake the first with SignalEvent. SetObject must supply the form before any signal arrives.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;


namespace Table_Service
{
    public class TableServiceEvent : IDisposable
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern uint WaitForSingleObject(IntPtr hHandle,uint dwMilliseconds);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes,bool bManualReset,bool bInitialState,string lpName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool SetEvent(IntPtr hEvent);
    
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr OpenEvent(uint dwDesiredAccess,bool bInheritable,string lpName);
    
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hHandle);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool ResetEvent(IntPtr hEvent);

        IntPtr eventHandle = IntPtr.Zero;
        bool disposed = false;
        bool eventAlreadyExists=false;
        private const uint INFINITE = 0xFFFFFFFF;
        private const string EVENT_NAME = "Local\\name_of_your_event";
        /// <summary>
        /// Access rights requested from OpenEvent: enough to wait on the event and to set or reset
        /// it.
        /// </summary>
        private const uint SYNCHRONIZE = 0x00100000;
        private const uint EVENT_MODIFY_STATE = 0x00000002;


        private Table_Service form;

        public TableServiceEvent()
        {
            // Opening succeeds only if the event already exists. The Local\ prefix scopes the name
            // to the current session.
            eventHandle = OpenEvent(SYNCHRONIZE | EVENT_MODIFY_STATE,false,EVENT_NAME);
            if(eventHandle == IntPtr.Zero)
            {
                //No event exists
                eventHandle = CreateEvent(IntPtr.Zero,true,false,EVENT_NAME);
                // The event is manual-reset and starts unsignalled; the waiter thread starts only
                // if creation succeeded.
                if(eventHandle != IntPtr.Zero)
                {
                    // Created with default settings, which makes it a foreground thread.
                    System.Threading.Thread WaitCaller = new System.Threading.Thread(WaitForSignal);
                    WaitCaller.Start();
                }
            }
            else
            {
                // Event already exists
                eventAlreadyExists = true;
            }
        }

        public bool EventAlreadyExists()
        {
            return eventAlreadyExists;
        }

        /// <summary>
        /// In a later instance the handle was opened with EVENT_MODIFY_STATE, the right SetEvent
        /// needs.
        /// </summary>
        public void SignalEvent()
        {
            if(eventHandle != IntPtr.Zero)
                SetEvent(eventHandle);
        }

        public void SetObject(Table_Service obj)
        {
            form = obj;
        }

        private void WaitForSignal()
        {
            uint res = 0;
            while(true)
            {
                // WAIT_OBJECT_0 is 0; any other result ends the loop and the thread.
                res = WaitForSingleObject(eventHandle,INFINITE);
                if(res != 0)
                    break;
                // The event is manual-reset, so without this reset the wait would return again at
                // once and loop.
                ResetEvent(eventHandle);
                // Control.Invoke runs eventSignalled on the form's UI thread and blocks this
                // thread until it returns.
                form.Invoke(form.eventSignalled);
            }
        }

        ~TableServiceEvent()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the form only on an explicit Dispose, not from the finalizer. The native handle
        /// is closed on both paths, and the disposed flag turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!disposed)
            {      
                if(disposeManagedResources && form != null)
                {
                    form.Dispose();
                    form = null;
                }
                if (eventHandle != IntPtr.Zero)
                    CloseHandle(eventHandle);
                eventHandle = IntPtr.Zero;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } 



    }
}
