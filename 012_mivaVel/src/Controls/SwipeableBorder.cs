using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Behaviors;

namespace mivaVel.Controls
{
  /// <summary>
  /// Provides a border that will be contained within a Swipeable border.
  /// </summary>
  public class SwipeableBorder : DraggableBorder
  {
    /// <summary>
    /// The behaviour responsible for swipe gestures.
    /// </summary>
    protected HorizontalSwipeBehavior m_swipeBehavior = new HorizontalSwipeBehavior();

    /// <summary>
    /// Constructor, disables the default behaviours and enables swiping.
    /// </summary>
    public SwipeableBorder()
    {
      // DisableAllBehaviours is called through base so the override, which also clears swipe, is
      // not used here; swipe is then enabled on its own.
      base.DisableAllBehaviours();
      IsSwipeEnabled = true;
    }

    /// <summary>
    /// The event handler that will notify listeners when the connected swipeable component aborted swiping.
    /// </summary>
    public event EventHandler<Table.Utilities.DataEventArgs<Input.TouchContact>> SwipeAborted
    {
      add { this.m_swipeBehavior.SwipeAborted += value; }
      remove { this.m_swipeBehavior.SwipeAborted -= value; }
    }

    /// <summary>
    /// The event handler that will notify listeners when the connected swipeable component has successfully swiped.
    /// </summary>
    public event EventHandler<HorizontalSwipeBehavior.SwipeEventArg> SwipeGesture
    {
      add { this.m_swipeBehavior.SwipeGesture += value; }
      remove { this.m_swipeBehavior.SwipeGesture -= value; }
    }

    /// <summary>
    /// The event handler that will notify listeners when the connected swipeable component has completed the animation required for the swipe.
    /// </summary>
    public event EventHandler<HorizontalSwipeBehavior.SwipeEventArg> SwipeAnimationComplete
    {
      add { this.m_swipeBehavior.SwipeAnimationComplete += value; }
      remove { this.m_swipeBehavior.SwipeAnimationComplete -= value; }
    }

    /// <summary>
    /// Gets whether or not the component  is currently swiping.
    /// </summary>
    public bool IsSwiping
    {
      get
      {
        // The border counts as swiping whenever it sits away from its rest offset or an animation
        // is running.
        return this.TranslateTransform.X != SwipeOffset || IsAnimating;
      }
    }

    /// <summary>
    /// Disables all behaviours.
    /// </summary>
    public override void DisableAllBehaviours()
    {
      base.DisableAllBehaviours();

      this.IsSwipeEnabled = false;
    }

    /// <summary>
    /// Identifies the IsSwipeEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsSwipeEnabledProperty =
        DependencyProperty.Register("IsSwipeEnabled", typeof(bool), typeof(SwipeableBorder), new PropertyMetadata(false));

    /// <summary>
    /// Gets or sets whether horizontal swiping is enabled.
    /// </summary>
    public bool IsSwipeEnabled
    {
      get
      {
        return (bool)GetValue(IsSwipeEnabledProperty);
      }
      set
      {
        bool oldIsSwipeEnabled = (bool)GetValue(IsSwipeEnabledProperty);

        if (oldIsSwipeEnabled != value)
        {
          if (value)
          {
            // Attach happens only when the value changes, which avoids attaching the same
            // behaviour twice.
            Attach(m_swipeBehavior);
          }
          else
          {
            Detach(m_swipeBehavior);
          }
        }

        SetValue(IsSwipeEnabledProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets whether or not content can be swiped 'forward'
    /// </summary>
    public bool IsSwipeForwardEnabled
    {
      get
      {
        return m_swipeBehavior.IsSwipeForwardEnabled;
      }
      set
      {
        m_swipeBehavior.IsSwipeForwardEnabled = value;
      }
    }

    /// <summary>
    /// Gets or sets whether or not content can be swiped 'backward'
    /// </summary>
    public bool IsSwipeBackwardEnabled
    {
      get
      {
        return m_swipeBehavior.IsSwipeBackwardEnabled;
      }
      set
      {
        m_swipeBehavior.IsSwipeBackwardEnabled = value;
      }
    }

    /// <summary>
    /// Gets or sets the width of the swipe gesture.  This sets the threashold for what is considered to be a successful swipe.
    /// </summary>
    public double SwipeWidth
    {
      get
      {
        return m_swipeBehavior.SwipeWidth;
      }
      set
      {
        m_swipeBehavior.SwipeWidth = value;
      }
    }

    /// <summary>
    /// Gets or sets the translate offset of the swipable component.
    /// </summary>
    public double SwipeOffset
    {
      get
      {
        return m_swipeBehavior.SwipeOffset;
      }
      set
      {
        m_swipeBehavior.SwipeOffset = value;
      }
    }

    /// <summary>
    /// Gets or sets the 'length in time' that the animation will run for when the swipable component is animating.
    /// </summary>
    public TimeSpan SwipeDuration
    {
      get
      {
        return m_swipeBehavior.SwipeDuration;
      }
      set
      {
        m_swipeBehavior.SwipeDuration = value;
      }
    }

    /// <summary>
    /// Animates a 'left swipe'.
    /// </summary>
    /// <returns></returns>
    public bool AnimateSwipeLeft()
    {
      return this.m_swipeBehavior.AnimateSwipeLeft();
    }

    /// <summary>
    /// Animates a 'right swipe'.
    /// </summary>
    /// <returns></returns>
    public bool AnimateSwipeRight()
    {
      return this.m_swipeBehavior.AnimateSwipeRight();
    }
  }
}
