/*
 * Builds a modal progress dialog around a BackgroundWorker. The base constructor calls
 * CreateContentRegion and CreateButtonRegion, which create the worker, a DispatcherTimer, two text
 * blocks, a progress bar and a hidden button. Start removes an earlier copy of this dialog from
 * the panel, runs the worker, shows the dialog and starts the timer, which moves the bar on its
 * own until the worker reports real progress. On completion the bar is set to 100 and the text
 * shows finished, cancelled or failed. The button then reappears as OK, and clicking it dismisses
 * the dialog and raises OkayClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using mivaVel.Resources;

using ActivityCenter.DialogUI;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace ActivityCenter.DialogDomain
{
    /// <summary>
    /// Factory used to create a Dialog showing the progress of a background worker, with an OK button once it is done
    /// </summary>
    public class BackgroundWorkerDialogFactory : DialogFactory
    {
        #region Member Variables

        /// <summary>
        /// No DoWork handler is attached in this class, so the work to run must be added to this
        /// worker before Start is called.
        /// </summary>
        public BackgroundWorker worker;

        /// <summary>
        /// ResetLanguageSettings reloads the first line of texts from StringLibrary and clears the
        /// second.
        /// </summary>
        public string workingMessage = "Working";
        public string finishedMessage = "Done";
        public string failedMessage = "Failed";
        public string workingMessage2 = "";
        public string finishedMessage2 = "";
        public string failedMessage2 = "";

        private Panel _parentControl;
        private StackPanel sp;
        private ProgressBar pb;
        public TextBlock messageBox;
        public TextBlock messageBox2;
        private OkayUserControl button;

        public event RoutedEventHandler OkayClicked;
        /// <summary>
        /// Percent added per 100 ms tick below 90, and the divisor applied to the remaining gap
        /// above 90; SetProgressSpeed recalculates the first.
        /// </summary>
        private double firstStageSpeed = 1;
        private double secondStageSpeed = 25;

        DispatcherTimer m_Timer;

        #endregion

        #region Properties

        public bool IsBusy { get { return worker.IsBusy; } }

        #endregion

        #region Operations

        public BackgroundWorkerDialogFactory()
        {

        }

        #endregion

        #region Overriden Operations

        protected override UserControl CreateButtonRegion()
        {
            button = new OkayUserControl();
            {
                // The button's text doubles as state: Cancel_ButtonClick raises OkayClicked only
                // after completion has changed the text to OK.
                button.Text = StringLibrary.Cancel;
                button.IsEnabled = false;
                button.Visibility = Visibility.Collapsed;
                button.OkayButton.Click += new RoutedEventHandler( Cancel_ButtonClick );
            }

            return button;
        }

        public void ResetLanguageSettings()
        {
            workingMessage = StringLibrary.Opening;
            failedMessage = StringLibrary.OpenFailed;
            finishedMessage = StringLibrary.Opened;
            workingMessage2 = "";
            failedMessage2 = "";
            finishedMessage2 = "";
            button.Text = StringLibrary.Cancel;
        }
        protected override UserControl CreateContentRegion()
        {
            // Runs from the base constructor through Create, after dialog is assigned, so
            // HideCloseButtons below has a dialog to act on.
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( worker_RunWorkerCompleted );
            worker.ProgressChanged += new ProgressChangedEventHandler( worker_ProgressChanged );

            dialog.HideCloseButtons();

            m_Timer = new DispatcherTimer();
            m_Timer.Interval = TimeSpan.FromMilliseconds( 100 );
            m_Timer.IsEnabled = false;
            m_Timer.Tick += new EventHandler( m_Timer_Tick );

            SimpleContent simpleContent = new SimpleContent();

            Grid grid = simpleContent.Content as Grid;
            {
                sp = new StackPanel();
                {
                    messageBox = new TextBlock();
                    messageBox.FontSize = 36;
                    messageBox.Foreground = Brushes.White;
                    messageBox.TextAlignment = TextAlignment.Center;

                    messageBox2 = new TextBlock();
                    messageBox2.FontSize = 24;
                    messageBox2.Foreground = Brushes.White;
                    messageBox2.TextAlignment = TextAlignment.Center;

                    messageBox.Height = 100;
                    // With a height of 0 the second message takes no space in the stack panel.
                    messageBox2.Height = 0;

                    pb = new ProgressBar();
                    {
                        pb.Maximum = 100;
                        pb.Minimum = 0;
                        pb.Value = 0;
                        pb.Height = 20;
                    }

                    sp.Children.Add( messageBox );
                    sp.Children.Add( messageBox2);
                    sp.Children.Add( pb );
                }

                grid.Children.Add( sp );
            }

            return simpleContent;
        }

        private void m_Timer_Tick( object sender, EventArgs e )
        {
            if( pb != null )
            {
                // With the default speed of 1 the bar reaches 90 after 90 ticks, about 9 s. From
                // 90 each tick adds a 25th of what is left (90 to 90.4, then 90.784), so the bar
                // approaches 100 without reaching it.
                if( pb.Value < 90 )
                    pb.Value = pb.Value + firstStageSpeed;
                else
                    pb.Value = pb.Value + ( ( 100 - pb.Value ) / secondStageSpeed );
            }
        }

        /// <summary>
        /// The first progress report stops the simulated advance for the rest of the run, so after
        /// that the bar moves only by reported percentages. A UserState that is not a string clears
        /// the message.
        /// </summary>
        private void worker_ProgressChanged( object sender, ProgressChangedEventArgs e )
        {
            // stop timer, will handle itself
            m_Timer.Stop();

            // update based on progressed percent.
            pb.Value = e.ProgressPercentage;

            // update from furthest position in progress display.
            messageBox.Text = e.UserState as string;
        }

        private void worker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            //Guaranteed failsafe to finish quickly
            m_Timer.Stop();

            messageBox.Text = finishedMessage;
            messageBox2.Text = finishedMessage2;

            // These checks apply in order, so the failure text set below overrides Cancelled,
            // which overrides the finished text.
            if( e.Cancelled )
                this.messageBox.Text = "Cancelled";

            // A non-null Result is cast to bool and false counts as failure, so DoWork should set
            // a bool result or leave it null.
            if( e.Error != null || ( e.Result != null && ( ( bool ) e.Result ) == false ) )
                this.messageBox.Text = failedMessage;

            //round off even if result is unexpected
            pb.Value = 100;

            button.Visibility = Visibility.Visible;
            button.IsEnabled = true;
            button.Text = StringLibrary.OK;
        }

        /// <summary>
        /// Adds dialog to the parent control, and then starts the background worker.
        /// 
        /// Ensures only one dialog is present and blocks the rest until we exit this one.
        /// </summary>
        /// <param name="parentControl">The place to show the dialog</param>
        /// <param name="args">the arguments passed to the background</param>
        public void Start( Panel parentControl, Object args )
        {
            // A call while the worker is still running is ignored, so the dialog is neither shown
            // again nor restarted.
            if( !IsBusy )
            {
                _parentControl = parentControl;

                List<Dialog> dialogs = new List<Dialog>();
                foreach( UIElement child in _parentControl.Children )
                {
                    // Only children whose exact type is Dialog and that are this factory's own
                    // dialog are collected. They are removed after the loop because Children
                    // cannot change while it is being enumerated.
                    if( child.GetType().Equals( typeof( Dialog ) ) )
                    {
                        Dialog theDialog = ( Dialog ) child;
                        if( Dialog == theDialog )
                            dialogs.Add( theDialog );
                    }
                }

                foreach( Dialog dlg in dialogs )
                    _parentControl.Children.Remove( dlg );

                worker.RunWorkerAsync( args );
                messageBox.Text = this.workingMessage;
                messageBox2.Text = this.workingMessage2;
                // Flow direction is read on every Start, so a locale change between runs takes
                // effect.
                Dialog.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                Dialog.Show( _parentControl );
                pb.Value = 0;
                m_Timer.Start();
            }
        }

        //OkayUserControl
        //dialog will stay on display until okay is clicked
        //  it is the okay that causes frame change
        private void Cancel_ButtonClick( object sender, RoutedEventArgs e )
        {
            m_Timer.Stop();
            dialog.Dismiss();

            if( button.Text == StringLibrary.OK && OkayClicked != null )
                OkayClicked( dialog, new RoutedEventArgs() );

            button.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// For 8388608 bytes the move time is 2 × 10 = 20 ticks, so the bar gains 4.5 per tick and
        /// reaches 90 in about 2 s. A size of 0 or less keeps the previous speed.
        /// </summary>
        public void SetProgressSpeed( long fileSize )
        {
            double progressMoveTime = fileSize / 4194304.0;
            progressMoveTime = progressMoveTime * 10;
            if( progressMoveTime > 0 )
                firstStageSpeed = ( 90.0 / progressMoveTime );
        }

        #endregion
    }
}
