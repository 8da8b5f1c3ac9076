using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using mivaVel.Behaviors;
using mivaVel.Input;

namespace mivaVel.Controls
{
  /// <summary>
  /// Provides behaviours for positioning and orienting a border.
  /// </summary>
  public class DraggableBorder : InteractiveBorder
  {
    #region Dependency Properties
    /// <summary>
    /// Identifies the IsRotateEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsRotateEnabledProperty =
        DependencyProperty.Register("IsRotateEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(true));

    /// <summary>
    /// Identifies the IsScaleEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsScaleEnabledProperty =
        DependencyProperty.Register("IsScaleEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(true));

    /// <summary>
    /// Identifies the IsTranslateEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsTranslateEnabledProperty =
        DependencyProperty.Register("IsTranslateEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(true));

    /// <summary>
    /// Identifies the IsRNTEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsRNTEnabledProperty =
        DependencyProperty.Register("IsRNTEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsRSTEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsRSTEnabledProperty =
        DependencyProperty.Register("IsRSTEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsFlickEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsFlickEnabledProperty =
        DependencyProperty.Register("IsFlickEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsRadialOrientEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsRadialOrientEnabledProperty =
        DependencyProperty.Register("IsRadialOrientEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsStayInboundsEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsStayInboundsEnabledProperty =
        DependencyProperty.Register("IsStayInboundsEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsTouchBounceEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsTouchBounceEnabledProperty =
        DependencyProperty.Register("IsTouchBounceEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsPresentationScalingEnabledProperty dependency property.
    /// </summary>
    public static readonly DependencyProperty IsPresentationScalingEnabledProperty =
        DependencyProperty.Register("IsPresentationScalingEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsMoveToTopOnTouchEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsMoveToTopOnTouchEnabledProperty =
        DependencyProperty.Register("IsMoveToTopOnTouchEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsSnapZoomBackEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsSnapZoomBackEnabledProperty =
        DependencyProperty.Register("IsSnapZoomBackEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsRotateAroundCenter dependency property.
    /// </summary>
    public static readonly DependencyProperty IsRotateAroundCenterProperty =
        DependencyProperty.Register("IsRotateAroundCenterEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the IsDoubleTapEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsDoubleTapEnabledProperty =
        DependencyProperty.Register("IsDoubleTapEnabled", typeof(bool), typeof(DraggableBorder), new PropertyMetadata(false));
    #endregion Dependency Properties

    /// <summary>
    /// The behaviour responsible for translating content.
    /// </summary>
    protected DragBehavior m_dragBehavior = new DragBehavior();

    /// <summary>
    /// The behaviour responsible for rotating and translating content.
    /// </summary>
    protected RNTBehavior m_rntBehavior = new RNTBehavior();

    /// <summary>
    /// The behaviour responsible for rotating, scaling, and translating content.
    /// </summary>
    protected RSTBehavior m_rstBehavior =  new RSTBehavior();

    /// <summary>
    /// The behaviour responsible for allowing flicking content.
    /// </summary>
    protected FlickBehavior m_flickBehavior = new FlickBehavior();

    /// <summary>
    /// The behaviour responsible for orienting content in the direction of the user who interacts with it.
    /// </summary>
    protected RadialOrientBehavior m_radialOrientBehavior = new RadialOrientBehavior();

    /// <summary>
    /// The behaviour responsible for keeping content on the screen.
    /// </summary>
    protected StayInboundsBehavior m_stayInboundsBehavior = new StayInboundsBehavior();

    /// <summary>
    /// The behaviour responsible for allowing Touch Bounce.
    /// </summary>
    protected TouchBounceBehavior m_touchBounceBehavior = new TouchBounceBehavior();

    /// <summary>
    /// The behaviour responsible for scaling content when in presentation mode.
    /// </summary>
    protected PresentationScalingBehavior m_presentationScalingBehavior = new PresentationScalingBehavior();

    /// <summary>
    /// The behavior responsible for moving this object to the top when touched.
    /// </summary>
    protected MoveToTopOnTouchBehavior m_moveToTopOnTouchBehavior = new MoveToTopOnTouchBehavior();

    /// <summary>
    /// The behavior responsible for rotating about the centre point when manipulated.
    /// </summary>
    protected RotateAroundCenterBehavior m_rotateAroundCenterBehaviour = new RotateAroundCenterBehavior();

    /// <summary>
    /// The behavior responsible for enlarging item when double tapped.
    /// </summary>
    protected DoubleTapBehavior m_doubleTapBehavior = new DoubleTapBehavior();

    #region Class properties
    /// <summary>
    /// Gets or sets whether rotate is enabled.
    /// </summary>
    public bool IsRotateEnabled
    {
      get
      {
        return (bool)GetValue(IsRotateEnabledProperty);
      }
      set
      {
        // The behaviours are updated before the dependency property is stored, so a direct
        // SetValue on this property does not reach them.
        m_rntBehavior.IsRotateEnabled = value;
        m_rstBehavior.IsRotateEnabled = value;
        m_flickBehavior.IsRotateEnabled = value;
        SetValue(IsRotateEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether scale is enabled.
    /// </summary>
    public bool IsScaleEnabled
    {
      get
      {
        return (bool)GetValue(IsScaleEnabledProperty);
      }
      set
      {
        // The touch bounce behaviour is attached or detached only while IsTouchBounceEnabled is
        // true, so that flag keeps its own value when scale changes.
        m_rstBehavior.IsScaleEnabled = value;

        //TouchBounce is dependent on IsScaleEnabled
        if (!value && IsTouchBounceEnabled)
        {
          //If Scale is disabled, then disable the TouchBounceBehavior
          Detach(m_touchBounceBehavior);
        }
        else if (value && IsTouchBounceEnabled)
        {
          //If Scale is enabled, then re-enable the TouchBounceBehavior
          Attach(m_touchBounceBehavior);
        }

        SetValue(IsScaleEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether translate is enabled.
    /// </summary>
    public bool IsTranslateEnabled
    {
      get
      {
        return (bool)GetValue(IsTranslateEnabledProperty);
      }
      set
      {
        m_rntBehavior.IsTranslateEnabled = value;
        m_rstBehavior.IsTranslateEnabled = value;
        m_flickBehavior.IsTranslateEnabled = value;

        // The drag behaviour handles translation only while RNT is off; when RNT is on, its
        // behaviour takes care of translation.
        if (!value && !IsRNTEnabled)
        {
          Detach(m_dragBehavior);
        }
        else if (value && !IsRNTEnabled)
        {
          Attach(m_dragBehavior);
        }

        SetValue(IsTranslateEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether rotate and translate is enabled.
    /// </summary>
    public bool IsRNTEnabled
    {
      get
      {
        return (bool)GetValue(IsRNTEnabledProperty);
      }
      set
      {
        // The behaviours are switched only when the value really changes, so setting the same
        // value twice never attaches a behaviour twice.
        bool oldIsRNTEnabled = (bool)GetValue(IsRNTEnabledProperty);

        if (oldIsRNTEnabled != value)
        {
          if (value)
          {
            //RNT turning on
            Detach(m_dragBehavior);
            // The drag and RNT behaviours are swapped so that only one of them is attached at a
            // time.
            Attach(m_rntBehavior);
          }
          else
          {
            //RNT turning off
            Detach(m_rntBehavior);
            Attach(m_dragBehavior);
          }
        }

        // The DraggableBorder constructor sets RNT to true while the stored default is false, so
        // on construction this setter attaches RNT and detaches drag.
        SetValue(IsRNTEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether rotate scale and translate are enabled.
    /// </summary>
    public bool IsRSTEnabled
    {
      get
      {
        return (bool)GetValue(IsRSTEnabledProperty);
      }
      set
      {
        bool oldIsRSTEnabled = (bool)GetValue(IsRSTEnabledProperty);

        if (oldIsRSTEnabled != value)
        {
          if (value)
          {
            //RST turning on
            Attach(m_rstBehavior);
          }
          else
          {
            //RST turning off
            Detach(m_rstBehavior);
          }
        }

        SetValue(IsRSTEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets the RST behavior. This behavior can be used to register for pivot events.
    /// </summary>
    public RSTBehavior RSTBehavior
    {
      get
      {
        return m_rstBehavior;
      }
    }

    /// <summary>
    /// Gets the double tap behavior. This behavior can be used to register for pivot events.
    /// </summary>
    public DoubleTapBehavior DoubleTapBehavior
    {
      get
      {
        return m_doubleTapBehavior;
      }
    }

    /// <summary>
    /// Gets or sets whether flick is enabled.
    /// </summary>
    public bool IsFlickEnabled
    {
      get
      {
        return (bool)GetValue(IsFlickEnabledProperty);
      }
      set
      {
        bool oldIsFlickEnabled = (bool)GetValue(IsFlickEnabledProperty);

        if (oldIsFlickEnabled != value)
        {
          if (value)
          {
            //Flick turning on
            Attach(m_flickBehavior);
          }
          else
          {
            //Flick turning off
            Detach(m_flickBehavior);
          }
        }

        SetValue(IsFlickEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether radial orient is enabled.  Requires rotate to be enabled.
    /// </summary>
    public bool IsRadialOrientEnabled
    {
      get
      {
        return (bool)GetValue(IsRadialOrientEnabledProperty);
      }
      set
      {
        bool oldIsRadialOrientEnabled = (bool)GetValue(IsRadialOrientEnabledProperty);

        if (oldIsRadialOrientEnabled != value)
        {
          if (value)
          {
            //RadialOrient turning on
            Attach(m_radialOrientBehavior);
          }
          else
          {
            //RadialOrient turning off
            Detach(m_radialOrientBehavior);
          }

          // Flick is told about radial orient only when the value changes, which keeps it in step
          // with the attached behaviour.
          m_flickBehavior.IsRadialOrientEnabled = value;
        }

        SetValue(IsRadialOrientEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether stay inbounds is enabled.  This property will ensure that the content fully remains on the screen.
    /// </summary>
    public bool IsStayInboundsEnabled
    {
      get
      {
        return (bool)GetValue(IsStayInboundsEnabledProperty);
      }
      set
      {
        bool oldIsStayInboundsEnabled = (bool)GetValue(IsStayInboundsEnabledProperty);

        if (oldIsStayInboundsEnabled != value)
        {
          if (value)
          {
            //StayInbounds turning on
            Attach(m_stayInboundsBehavior);

          }
          else
          {
            //StayInbounds turning off
            Detach(m_stayInboundsBehavior);
          }

          // Flick is told about the bounds only when the value changes, so flicked content obeys
          // the same stay-inbounds setting.
          m_flickBehavior.IsStayInBoundsEnabled = value;
        }

        SetValue(IsStayInboundsEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether touch bounce enabled.  This property will allow content to react to contact being made with it.  Requires scale to be enabled.
    /// </summary>
    public bool IsTouchBounceEnabled
    {
      get
      {
        return (bool)GetValue(IsTouchBounceEnabledProperty);
      }
      set
      {
        bool oldIsTouchBounceEnabled = (bool)GetValue(IsTouchBounceEnabledProperty);

        if (oldIsTouchBounceEnabled != value)
        {
          if (value)
          {
            //TouchBounce turning on
            Attach(m_touchBounceBehavior);
          }
          else
          {
            //TouchBounce turning off
            Detach(m_touchBounceBehavior);
          }
        }

        SetValue(IsTouchBounceEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether presentation mode scaling is enabled.  Requires either translate or RNT to be enabled.
    /// </summary>
    public bool IsPresentationScalingEnabled
    {
      get
      {
        return (bool)GetValue(IsPresentationScalingEnabledProperty);
      }
      set
      {
        bool oldIsPresentationScalingEnabled = (bool)GetValue(IsPresentationScalingEnabledProperty);

        if (oldIsPresentationScalingEnabled != value)
        {
          if (value)
          {
            //Presentation scaling turning on
            Attach(m_presentationScalingBehavior);
          }
          else
          {
            //Presentation scaling turning off
            Detach(m_presentationScalingBehavior);
          }
        }

        SetValue(IsPresentationScalingEnabledProperty, value);
      }
    }

    /// <summary>
    /// The M_PresentationBehavior object allows access to the presentationd scaling behavior's functionality.
    /// </summary>
    public PresentationScalingBehavior M_PresentationBehavior
    { 
      //returns the presentation scaling behavior
      get { return m_presentationScalingBehavior; }
    }

    /// <summary>
    /// Gets or sets whether move to top on touch is enabled.
    /// </summary>
    public bool IsMoveToTopOnTouchEnabled
    {
      get
      {
        return (bool)GetValue(IsMoveToTopOnTouchEnabledProperty);
      }
      set
      {
        bool oldIsMoveToTopOnTouchEnabled = (bool)GetValue(IsMoveToTopOnTouchEnabledProperty);

        if (oldIsMoveToTopOnTouchEnabled != value)
        {
          if (value)
          {
            //IsMoveToTopOnTouchBehavior turning on
            Attach(m_moveToTopOnTouchBehavior);
          }
          else
          {
            //IsMoveToTopOnTouchBehavior turning off
            Detach(m_moveToTopOnTouchBehavior);
          }
        }

        SetValue(IsMoveToTopOnTouchEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets weather snap zoom back is enabled.
    /// </summary>
    public bool IsSnapZoomBackEnabled
    {
      get
      {
        return (bool)GetValue(IsSnapZoomBackEnabledProperty);
      }
      set
      {
        // Unlike the other setters, this one stores the value first and pushes it to the RST
        // behaviour on every set, even when it is unchanged.
        SetValue(IsSnapZoomBackEnabledProperty, value);

        //Set the snap back.
        m_rstBehavior.IsZoomSnapBackEnabled = value;
      }
    }

    /// <summary>
    /// Gets or sets whether rotate around center is enabled.
    /// </summary>
    public bool IsRotateAroundCenterEnabled
    {
      get
      {
        return (bool)GetValue(IsRotateAroundCenterProperty);
      }
      set
      {
        bool oldIsRotateAroundCenterEnabled = (bool)GetValue(IsRotateAroundCenterProperty);

        if (oldIsRotateAroundCenterEnabled != value)
        {
          if (value)
          {
            //IsRotateAroundCenter turning on
            Attach(m_rotateAroundCenterBehaviour);
          }
          else
          {
            //IsRotateAroundCenter turning off
            Detach(m_rotateAroundCenterBehaviour);
          }
        }

        SetValue(IsRotateAroundCenterProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether double tap is enabled.
    /// </summary>
    public bool IsDoubleTapEnabled
    {
      get
      {
        return (bool)GetValue(IsDoubleTapEnabledProperty);
      }
      set
      {
        bool oldIsDoubleTapEnabled = (bool)GetValue(IsDoubleTapEnabledProperty);

        if (oldIsDoubleTapEnabled != value)
        {
          if (value)
          {
            //IsDoubleTapEnabled turning on
            Attach(m_doubleTapBehavior);
          }
          else
          {
            //IsDoubleTapEnabled turning off
            Detach(m_doubleTapBehavior);
          }
        }

        SetValue(IsDoubleTapEnabledProperty, value);
      }
    }

    #endregion Class properties

    /// <summary>
    /// Constructor, initializes with sensible default behaviours enabled.
    /// </summary>
    public DraggableBorder()
    {
      //set the values to invoke the necessary behavior attachtments
      IsRNTEnabled = true;
      // Every setter here compares against the stored defaults, which are all false, so each one
      // attaches its behaviour exactly once.
      IsRSTEnabled = true;
      IsFlickEnabled = true;
      IsStayInboundsEnabled = true;

      IsMoveToTopOnTouchEnabled = true;
    }

    /// <summary>
    /// Disables all behaviours.
    /// </summary>
    public virtual void DisableAllBehaviours()
    {
      // Rotate and scale are turned off before RNT and translate, so the scale change can detach
      // touch bounce while its flag is still set.
      this.IsRotateEnabled = false;
      this.IsScaleEnabled = false;
      this.IsRNTEnabled = false;
      // When RNT is turned off, the drag behaviour is attached again; then setting translate to
      // false while RNT is off detaches it. This order leaves neither behaviour attached.
      this.IsTranslateEnabled = false;
      this.IsRSTEnabled = false;
      this.IsStayInboundsEnabled = false;
      this.IsFlickEnabled = false;
      this.IsDoubleTapEnabled = false;
      this.IsRadialOrientEnabled = false;
      this.IsPresentationScalingEnabled = false;
      this.IsMoveToTopOnTouchEnabled = false;
      this.IsRotateAroundCenterEnabled = false;
    }
  }
}
