using System.Windows.Controls;
using mivaVel.Table;
using mivaVel.Controls;
using System.Windows;
using System;

namespace Media
{
  /// <summary>
  /// Interaction logic for Main.xaml
  /// </summary>
  public partial class Main : System.Windows.Window
  {
    /// <summary>
    /// Width of the presentation area
    /// </summary>
    private const double PRESENTATION_WIDTH = 1024;

    /// <summary>
    /// Height of the presentation area
    /// </summary>
    private const double PRESENTATION_HEIGHT = 768;

    /// <summary>
    /// Media Manager
    /// </summary>
    private MediaManager m_MediaManager;

    /// <summary>
    /// Corner Close Button
    /// </summary>
    private CornerCloseButton m_button = null;

    // Corner Dock Panel Control
    public CornerDockPanel m_cornerDockPanel = null;

    /// <summary>
    /// Main contractor
    /// </summary>
    public Main()
    {
      InitializeComponent();
      // The table manager must be initialised before MediaManager is constructed, because
      // MediaManager uses TableManager.
      TableManager.Initialize(this, LayoutRoot);
      m_MediaManager = new MediaManager();
      m_MediaManager.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
      m_MediaManager.VerticalAlignment = System.Windows.VerticalAlignment.Center;
      LayoutRoot.Children.Add(m_MediaManager);

      // The touch-effect canvas is added after the media manager, so it draws above the media.
      LayoutRoot.Children.Add(new TouchEffectCanvas());

      // Create the corner dock panel for dock support of its buttons
      m_cornerDockPanel = new CornerDockPanel();

      // Create the close button
      m_button = new CornerCloseButton();

      // Don't forget to add the button to the panel or it will not be loaded
      m_cornerDockPanel.Children.Add(m_button);

      // Add the panel to this control
      LayoutRoot.Children.Add(m_cornerDockPanel);

      TableManager.SetFullScreen();
      TableManager.IsFullScreen = true;

      SizeChanged += new SizeChangedEventHandler(Main_SizeChanged); 
    }

    /// <summary>
    /// Main grid size changed event control
    /// </summary>
    /// <param name="sender">source object</param>
    /// <param name="e">event arg</param>
    private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // For example, a 2048 by 1536 window gives 2.0 on both axes.
      double hRecovery = LayoutRoot.ActualWidth / PRESENTATION_WIDTH;
      double vRecovery = LayoutRoot.ActualHeight / PRESENTATION_HEIGHT;
      // The smaller ratio is used so the close button keeps its proportions and fits on both axes.
      double rRecovery = Math.Min(hRecovery, vRecovery);

      m_button.SetScaleTransform(rRecovery, rRecovery);
    }
  }
}
