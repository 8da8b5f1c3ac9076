/*
 * Adds background copying of an item's file to a temporary location. MakeLocalCopy grays the item,
 * starts a pulsing background and runs the subclass's DoCopyToTmp on a BackgroundWorker.
 * LocalCopyFilename is null while a copy runs, holds the temp path after success, and is empty
 * after a failure or before any copy. Writes to it around the copy, and IsCopyingInProgress's
 * check for null, lock on the item.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.ComponentModel;

namespace ActivityCenter.LocalContent.UI
{
    public abstract class USBResultItem : Controls.ItemBase
    {
        /// <summary>
        /// Shared across all instances and only ever incremented, so each BuildLocalFilename call
        /// within the process gives a new name.
        /// </summary>
        private static int m_LocalCopyCounter;

        public USBResultItem( Controls.ItemViewBase view, Controls.ItemBase.Type type, String filename, String title )
            : base( view, type, title, filename )
        {
            LocalCopyFilename = string.Empty;
        }

        /// <summary>
        /// Two items match when both are USBResultItems with equal FileName, regardless of view or
        /// type.
        /// </summary>
        public override bool RepresentsTheSame( Controls.ItemBase another )
        {
            USBResultItem item = another as USBResultItem;
            return item != null && item.FileName == FileName;
        }

        public void MakeLocalCopy()
        {
            IsGrayedOut = true;

            StartBgAnimation();

            // start bgWorker the copy file
            String newLocalFilename = BuildLocalFilename();

            // Make sure the copying isn't considered done before starting.
            lock ( this )
            {
                // Setting null before the worker starts makes IsCopyingInProgress true at once,
                // even before DoWork runs.
                LocalCopyFilename = null;
            }

            BackgroundWorker copyWorker = new BackgroundWorker();

            copyWorker.DoWork += ( o, e ) =>
            {
                // Runs on a worker thread; the target path arrives as the worker argument and
                // becomes the result only on success.
                bool copyingSuccesful = DoCopyToTmp( e.Argument as String );
                if ( copyingSuccesful )
                {
                    e.Result = e.Argument;
                }
                else
                {
                    e.Result = String.Empty;
                }
            };

            copyWorker.RunWorkerCompleted += ( o, e ) =>
            {
                lock ( this )
                {
                    // An exception thrown in DoWork shows up as e.Error and maps to empty, the
                    // same as a false return.
                    LocalCopyFilename = e.Error == null ? e.Result as string : String.Empty;
                }

                copyWorker.Dispose();

                IsGrayedOut = false;
                StopBgAnimation();
            };
            copyWorker.RunWorkerAsync( newLocalFilename );
        }
        public String LocalCopyFilename { get; protected set; }

        private void StopBgAnimation()
        {
            Background = m_OriginalBackground;
        }

        private Brush m_OriginalBackground;
        /// <summary>
        /// Keeps the current background so StopBgAnimation can restore it; the new brush fades from
        /// transparent to dark gray over half a second and back, repeating until it is replaced.
        /// </summary>
        private void StartBgAnimation()
        {
            m_OriginalBackground = Background;

            // indicate on thumbnail that a copy is happening.
            ColorAnimation animation = new ColorAnimation(
                Colors.Transparent,
                Colors.DarkGray,
                new Duration( TimeSpan.FromSeconds( 0.5 ) ) );

            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.AutoReverse = true;

            SolidColorBrush brush = new SolidColorBrush( Colors.Transparent );
            Background = brush;

            brush.BeginAnimation( SolidColorBrush.ColorProperty, animation );
        }

        // Derived classes should override following to provide the
        // file copying functionality.
        protected abstract bool DoCopyToTmp( string targetFilename );

        public bool IsCopyingInProgress
        {
            get
            {
                lock ( this )
                {
                    return LocalCopyFilename == null;
                }
            }
        }
        #region Private functions
        protected String BuildLocalFilename()
        {
            // The counter is incremented before use, so the first call gives
            // LocalCopy1.tableContent and the third LocalCopy3.tableContent in the temp folder.
            return Path.Combine( System.IO.Path.GetTempPath(), String.Format( "LocalCopy{0}.tableContent", m_LocalCopyCounter += 1 ) );
        }
        #endregion
    }
}
