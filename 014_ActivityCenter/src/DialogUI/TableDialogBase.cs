/*
 * A dialog that holds a single content element and sizes itself from it. It hides the rotate
 * buttons, shows itself on the main window's canvas, and raises DialogClosed once a dismissal has
 * completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// A DialogBase that holds one content control, shows itself on the main window's canvas and
    /// reports its closing (by Dismiss or the close buttons) through DialogClosed.
    /// </summary>
    public class TableDialogBase : DialogBase
    {
        /// <summary>
        /// Added to both the width and the height of the content to leave room for the dialog's
        /// frame.
        /// </summary>
        private const double BORDER = 108;

        public event EventHandler DialogClosed;

        public TableDialogBase()
        {
            HideRotateButtons();
            OnDismissComplete += (s, e) =>
            {
                if (DialogClosed != null) DialogClosed(this, EventArgs.Empty);
            };
        }

        public bool IsCloseEnabled
        {
            // Reads only the top-right button; the setter keeps both buttons in step.
            get { return IsTopRightCloseButtonVisible; }
            set
            {
                IsTopRightCloseButtonVisible = value;
                IsBottomLeftCloseButtonVisible = value;
            }
        }

        public void SetContent(FrameworkElement content)
        {
            ContentPanel.Children.Clear();
            ContentPanel.Children.Add(content);
            // Measuring with unbounded space yields the content's natural size. An explicit Width
            // or Height still takes precedence. Example: Width 400 with an unset Height and a
            // desired height of 250 gives a 508 by 358 dialog.
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double width = double.IsNaN(content.Width) ? content.DesiredSize.Width : content.Width;
            double height = double.IsNaN(content.Height) ? content.DesiredSize.Height : content.Height;
            DialogWidth = width + BORDER;
            DialogHeight = height + BORDER;
        }

        public void Show()
        {
            Show(ApplicationSwitcherWindow.m_mainWindow.MainCanvas);
        }
    }
}
