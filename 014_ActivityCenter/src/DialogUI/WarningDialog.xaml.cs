/*
 * Shows a warning as two copies of one popup instead of the standard dialog window, which the
 * constructor hides. One copy sits near the bottom-left corner of the dialog canvas and one near
 * the top-right, each scaled by the screen's stretch-recovery factors. Both copies forward their
 * close clicks to the inherited OnCloseButtonClick, so closing either one raises
 * CloseButtonClicked and fades out the whole dialog.
 */
namespace ActivityCenter.DialogUI
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using ActivityCenter.DialogDomain;
    using mivaVel.Table.Utilities;
    using CuttingEdge.Logging;

    public class WarningDialog : IconDialogBase
    {
        #region Local Variables
        private const double WARNINGPOPUP_MARGIN = 15;
        private WarningPopup leftPopup;
        private WarningPopup rightPopup;

        /// <summary>
        /// Both factors are computed before AddWarningMessage runs, since both popup transforms
        /// read them.
        /// </summary>
        private double m_HorizontalRecovery;
        private double m_VerticalRecovery;
        #endregion Local Variables

        #region Constructor
        public WarningDialog(IconDialogContentModel model)
            : base(model)
        {
            m_HorizontalRecovery = Display.GetHorizontalStretchRecovery(Display.GetScreenWidth(), Display.TEMPLATE_SCREEN_WIDTH, Display.GetScreenHeight(), Display.TEMPLATE_SCREEN_HEIGHT);
            m_VerticalRecovery = Display.GetVerticalStretchRecovery(Display.GetScreenWidth(), Display.TEMPLATE_SCREEN_WIDTH, Display.GetScreenHeight(), Display.TEMPLATE_SCREEN_HEIGHT);
            Dialogwindow.Visibility = Visibility.Hidden;
            AddWarningMessage(model);
            this.Loaded += new RoutedEventHandler(WarningDialog_Loaded);
        }

        void WarningDialog_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void AddWarningMessage(IconDialogContentModel model)
        {
            leftPopup = new WarningPopup();
            leftPopup.LoadContent(model);
            leftPopup.CloseButtonClicked += OnCloseButtonClick;
            leftPopup.RenderLocation = WarningPopup.Position.Left;

            // The right popup is cloned from the left one after its content is loaded. It
            // subscribes to the close event on its own.
            rightPopup = leftPopup.Clone();
            rightPopup.CloseButtonClicked += OnCloseButtonClick;

            DialogCanvas.Children.Add(leftPopup);
            DialogCanvas.Children.Add(rightPopup);

            // A TransformGroup applies its children in order, so here the translation is applied
            // first and then scaled. The 15-unit margin and the y offset are therefore also
            // multiplied by the recovery factors.
            TransformGroup leftTransformGroup = new TransformGroup();
            TranslateTransform leftTransformPosition = new TranslateTransform();
            leftTransformPosition.X = WARNINGPOPUP_MARGIN;                      /*Default x position*/
            leftTransformPosition.Y = this.DialogCanvas.Height - this.leftPopup.Height - WARNINGPOPUP_MARGIN;               /*Default y position*/
            ScaleTransform leftTransformScale = new ScaleTransform(m_HorizontalRecovery, m_VerticalRecovery);             /*This is the warning popup scaling*/
            leftTransformGroup.Children.Add(leftTransformPosition);
            leftTransformGroup.Children.Add(leftTransformScale);

            leftPopup.RenderTransform = leftTransformGroup;

            // The order here is rotate (0 degrees, no effect as built), then scale, then
            // translate, so the offset is not scaled and the x offset subtracts the scaled width
            // instead. Example: canvas width 1024, popup width 300 and factor 0.8 give 1024 - 15 -
            // 240 = 769, leaving the popup's right edge 15 units from the canvas edge.
            TransformGroup rightTransformGroup = new TransformGroup();
            RotateTransform rotateTransform = new RotateTransform(0);
            TranslateTransform rightTransformPosition = new TranslateTransform();
            rightTransformPosition.X = this.DialogCanvas.Width - WARNINGPOPUP_MARGIN - rightPopup.Width * m_HorizontalRecovery;                     /*Default x position*/
            rightTransformPosition.Y = WARNINGPOPUP_MARGIN;                     /*Default y position*/
            ScaleTransform rightTransformScale = new ScaleTransform(m_HorizontalRecovery, m_VerticalRecovery);             /*This is the warning popup scaling*/
            rightTransformGroup.Children.Add(rotateTransform);
            rightTransformGroup.Children.Add(rightTransformScale);
            rightTransformGroup.Children.Add(rightTransformPosition);

            rightPopup.RenderTransform = rightTransformGroup;
            rightPopup.RenderLocation = WarningPopup.Position.Right;
        }
        #endregion Constructor
    }
}
