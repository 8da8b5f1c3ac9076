/*
 * Keeps a saved list of diagnostic messages and shows at most one of them as a dialog, chosen for
 * the current view mode. GenerateError adds a message, or refreshes one with the same code, and
 * saves the state. It then calls UpdateDiagnosticsView, which dismisses the shown dialog if it no
 * longer fits and opens one for the best remaining message. Disposing the current dialog routes
 * through OnDialogDisposed to AcknowledgeError, which removes or downgrades the message and picks
 * the next one. View changes run the same refresh. Instance creates the single object on first
 * read, and Initialize creates the monitor and does the first refresh.
 */
using System;
using mivaVel.Table.Utilities;
using ActivityCenter;
using ActivityCenter.DialogUI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActivityCenter.Diagnostics;
using ActivityCenter.DialogDomain;

namespace ActivityCenter.Diagnostics
{
    public class Manager
    {
        Monitor m_monitor;
        State m_state;
        Message m_message;
        IconDialogBase m_dialog;
        static Manager m_instance;

        Manager()
        {
            // Loading the saved errors lets earlier messages be shown again, and the ViewChanged
            // subscription makes every view switch rerun the selection.
            m_state = State.Load();
            ActivityCenterModel.Instance.ViewChanged += new EventHandler<DataEventArgs<ActivityCenterViewType>>(OnActivityCenterViewChanged);
        }

        public void Initialize()
        {
            m_monitor = new Monitor();
            UpdateDiagnosticsView(); 
        }

        public Message CurrentDiagnosticMessage
        {
            get { return m_message; }
        }

        public IconDialogBase CurrentDiagnosticDialog
        {
            get { return m_dialog; }
        }

        public void GenerateError(Codes code)
        {
            Message message = new Message((int)code);
            
            //Set the view type to teacher if applicable 
            if(message.Severity == Severity.NonCriticalWarning )
            {
                message.ViewState = ActivityCenterViewType.TeacherView;
            }
            // The message must be stored before the refresh, because UpdateDiagnosticsView chooses
            // only from m_state.Errors.
            AddErrorMessage(message);
            UpdateDiagnosticsView();
        }

        private void AddErrorMessage(Message message)
        {
            // Codes stay unique in the list: a repeated code only refreshes the stored message's
            // timestamp, so it counts as newest in FindLatestMessage without adding a second
            // entry.
            Message existing = m_state.Errors.Find(delegate(Message m) { return m.Code == message.Code; });
            if (existing != null)
            {
                existing.ResetTimestamp();
            }
            else
            {
                m_state.Errors.Add(message);
            }
            m_state.Save();
        }

        public void AcknowledgeError()
        {
            // Does nothing when no message is being shown, so a second call after acknowledgment
            // has no effect.
            if (m_message != null && m_state.Errors != null)
            {
                //If I am in kid mode and the alert is set by default to show in the kid view or both, then change
                //the view type to TeacherView, not removing the message.
                if ( ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.StudentView && m_message.ViewState == ActivityCenterViewType.StudentView && m_message.Severity != Severity.CriticalError)
                {
                    m_message.ViewState = ActivityCenterViewType.TeacherView;
                }
                else
                {
                    // Critical errors, and every case outside the student-view downgrade above,
                    // are removed; the state is saved either way so the change survives a reload.
                    m_state.Errors.Remove(m_message);
                }
                m_state.Save();
                // Both fields are cleared together before the refresh so that
                // UpdateDiagnosticsView picks a fresh message; the dialog itself is not dismissed
                // here.
                m_dialog = null;
                m_message = null;
                UpdateDiagnosticsView();
            }
        }

        public void DismissAllErrors()
        {
            // Unlike AcknowledgeError, this does not save the state; the refresh then dismisses
            // any shown dialog, because FindLatestMessage returns null and no longer matches
            // m_message.
            m_state.Errors.Clear();
            UpdateDiagnosticsView();
        }

        private void OnActivityCenterViewChanged(object sender, DataEventArgs<ActivityCenterViewType> e)
        {
            UpdateDiagnosticsView();
        }

        /// <summary>
        /// A critical error beats every other message, and within the same class the later
        /// timestamp wins, with ties keeping the earlier list entry. For example, if a non-critical
        /// message is newer than a critical one, the critical one is still returned.
        /// </summary>
        private Message FindLatestMessage(ActivityCenterViewType view)
        {
            Message currentMessage = null;
            foreach (Message message in m_state.Errors)
            {
                // This relies on the order of the ActivityCenterViewType values: a message is
                // shown in its own view and in any view that orders above it.
                if (message.ViewState > view)
                {
                    continue;
                }

                // If we already have a critical message, ignore any
                // message that is not critical.
                if (null != currentMessage &&
                    Severity.CriticalError == currentMessage.Severity &&
                    Severity.CriticalError != message.Severity)
                {
                    continue;
                }
                
                // Keep the latest message. If the severity is the same as the
                // currentMessage and your timestamp is prior, ignore this message.
                // A critical message still replaces a newer non-critical one.
                if (currentMessage != null &&
                    (Severity.CriticalError == message.Severity) == (Severity.CriticalError == currentMessage.Severity) &&
                    message.Timestamp.Ticks <= currentMessage.Timestamp.Ticks)
                {
                    continue;
                }

                currentMessage = message;
            }
            return currentMessage;
        }

        public void UpdateDiagnosticsView()
        {
            ActivityCenterViewType view = ActivityCenterModel.Instance.ViewMode;
            // m_message is non-null whenever m_dialog is, since both are set and cleared together.
            // The shown dialog is replaced when its message no longer fits the view or a better
            // message now wins.
            if (m_dialog != null && (m_message.ViewState > view || m_message != FindLatestMessage(view)))
            {
                m_dialog.Dismiss();
                m_dialog = null;
                m_message = null;
            }

            if (m_dialog == null)
            {
                Message latest = FindLatestMessage(view);
                if (latest != null)
                {
                    m_message = latest;
                    // The dialog's kind and text come from Factory.GetErrorContent for the code,
                    // not from the stored message's current ViewState.
                    m_dialog = CreateDiagnosticDialog(m_message.Code);
					ActivityCenterController.Instance.ShowDialog(m_dialog);
                }
            }
        }

        public IconDialogBase CreateDiagnosticDialog(int code)
        {
            Content errorContent = Factory.GetErrorContent((int)code);
            if (Severity.CriticalError == errorContent.Severity)
            {
                return CreateErrorDialog(errorContent.Model);
            }
            return CreateWarningDialog(errorContent.Model);
        }

        private IconDialogBase CreateErrorDialog(ActivityCenter.DialogDomain.IconDialogContentModel content)
        {
            // Critical errors suspend the running activity and bring the view forward before the
            // dialog is built.
            ActivityCenterController.Instance.SuspendActivity();
            ActivityCenterController.Instance.BringViewToFront();
            
            ErrorDialog dialog = DialogFactory.CreateCriticalErrorDialog(content);
            // Disposal routes back to AcknowledgeError through OnDialogDisposed; only the critical
            // dialog also forwards visibility changes to its content model.
            dialog.Disposed += new RoutedEventHandler(OnDialogDisposed);
            dialog.IsVisibleChanged += content.IsVisibleChanged;
            return dialog;
        }

        private IconDialogBase CreateWarningDialog(ActivityCenter.DialogDomain.IconDialogContentModel content)
        {
             // accessing this property is not thread safe any exception should be ignored
            try
            {
                if (ActivityCenterModel.Instance.Activity.IsRunning)
                {
                     var procName = ActivityCenterModel.Instance.Activity.ProcessName;
                }
            }
            catch
            {
            }
            
            WarningDialog dialog = DialogFactory.CreateWarningDialog(content);
            dialog.Disposed += new RoutedEventHandler(OnDialogDisposed);
            return dialog;
        }
        
        private void OnDialogDisposed(object sender, RoutedEventArgs e)
        {
            // The sender check ignores disposal of a dialog that has already been replaced, so
            // only the message currently shown gets acknowledged.
            if (m_dialog == sender)
            {
                AcknowledgeError();
            }
        }

        public static Manager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new Manager();
                }
                return m_instance;
            }
        }
    }
}
