using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using mivaVel.Table;

namespace mivaVel.Input
{
  /// <summary>
  /// Mouse input handled as a touch device
  /// </summary>
  public sealed class MouseTouchDevice : TouchDeviceBase
  {
    /// <summary>
    /// Stores current touch point
    /// </summary>
    private TouchContact m_touchContact = null;

    /// <summary>
    /// True if all initilization components (e.g. Mouse Capture) are setup
    /// </summary>
    private bool m_bIsInitialized = false;

    /// <summary>
    /// True if this "device's" points are being tracked (e.g. Mouse button is currently down)
    /// </summary>
    private bool m_bTouchContactDown = false;

    /// <summary>
    /// Determines whether mouse contacts are converted to touch contacts
    /// </summary>
    private bool m_bIsEnabled = true;

    /// <summary>
    /// class constructor, registers to capture the mouse on root control load
    /// </summary>
    /// <param name="framework">The input framework in use.</param>
    public MouseTouchDevice(InputFrameworkBase framework)
      : base(framework)
    {
      // TableManager.RootControl must already exist when this device is built, because the
      // handlers are attached to it here.
      Control rootControl = TableManager.RootControl;

      // register to capture the mouse upon loading
      rootControl.Loaded += RootControl_Loaded;

      // set up to handle mouse events on root control
      rootControl.MouseLeftButtonDown += RootControl_MouseLeftButtonDown;
      rootControl.MouseMove += RootControl_MouseMove;
      rootControl.MouseLeftButtonUp += RootControl_MouseLeftButtonUp;
    }

    /// <summary>
    /// Current touch contacts
    /// </summary>
    public override ReadOnlyCollection<TouchContact> TouchContacts
    {
      get
      {
        // Holds at most one contact, which matches MaxTouchCount.
        List<TouchContact> touchContacts = new List<TouchContact>(1);

        if(m_touchContact != null)
        {
          touchContacts.Add(m_touchContact);
        }

        return touchContacts.AsReadOnly();
      }
    }

    /// <summary>
    /// True if initialization has been completed
    /// </summary>
    public override bool IsInitialized
    {
      get { return m_bIsInitialized; }
    }

    /// <summary>
    /// True if mouse button activity is currently being treated as touch device activity
    /// </summary>
    public override bool IsEnabled
    {
      get
      {
        return m_bIsEnabled;
      }
      set
      {
        // clear out touch contacts when re-enabling
        if (!m_bIsEnabled && m_bIsEnabled != value)
        {
          m_touchContact = null;
          m_bTouchContactDown = false;
        }

        // set state.
        m_bIsEnabled = value;
      }
    }

    /// <summary>
    /// Upon load, attempts to capture the mouse events
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RootControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Initialization counts as complete only if the mouse capture actually succeeds.
      m_bIsInitialized = TableManager.RootControl.CaptureMouse();
    }

    /// <summary>
    /// Handles capture of mouse events mapped to touch events.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A MouseButtonEventArgs that contains the event data.</param>
    private void RootControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      lock (this)
      {
        if (!m_bIsEnabled)
          return;

        m_bTouchContactDown = true;

        // The same contact and ID are reused if a button-down arrives before any button-up.
        if (m_touchContact == null)
        {
          // create a new touch contact
          m_touchContact = new TouchContact(this, DeviceIDManager.Instance.AssignID());
        }

        // setup touch contact

        m_touchContact.Intensity = 127.0;                // max precision, arbitrary
        m_touchContact.Angle = 0.0;                        // no orientation
        m_touchContact.Position = e.GetPosition(TableManager.RootControl);
        m_touchContact.Velocity = new Point(0.0, 0.0);    // no momentum
        m_touchContact.Size = new Size(20, 20);            // ~ finger size
        // The contact is a fixed 20x20 size with no rotation applied.
        m_touchContact.AxisAlignedSize = new Size(20, 20); // should rotate with root control
        m_touchContact.State = TouchContactState.TouchContactDown;  // they just touched us
        m_touchContact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();

        RaiseTouchContactEvent(m_touchContact);
      }
    }

    /// <summary>
    /// Handles capture of mouse events mapped to touch events.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A MouseEventArgs that contains the event data.</param>
    private void RootControl_MouseMove(object sender, MouseEventArgs e)
    {
      lock (this)
      {
        if (!m_bIsEnabled)
          return;

        // Moves with no button held down are ignored, so hovering never produces touch events.
        if (!m_bTouchContactDown)
          return;

        if (m_touchContact != null)
        {
          m_touchContact.Position = e.GetPosition(TableManager.RootControl);
          m_touchContact.State = TouchContactState.TouchContactMove;
          m_touchContact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();

          RaiseTouchContactEvent(m_touchContact);
        }
      }
    }

    /// <summary>
    /// Handles capture of mouse events mapped to touch events.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A MouseButtonEventArgs that contains the event data.</param>
    private void RootControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      lock (this)
      {
        if (!m_bIsEnabled)
          return;

        m_bTouchContactDown = false;

        if (m_touchContact != null)
        {
          m_touchContact.Position = e.GetPosition(TableManager.RootControl);
          m_touchContact.State = TouchContactState.TouchContactUp;
          m_touchContact.TimeStampTicks = ContactTimeController.Instance.GetCurrentTime();

          // The contact is raised with Up before its ID is released, so listeners still see a
          // valid ID.
          RaiseTouchContactEvent(m_touchContact);

          // Remove the device ID
          DeviceIDManager.Instance.DeleteID(m_touchContact.ID);

          m_touchContact = null;

        }
      }
    }

    /// <summary>
    /// Max number of touch contacts this will return
    /// </summary>
    public override int MaxTouchCount
    {
      get { return 1; }
    }
  }
}
