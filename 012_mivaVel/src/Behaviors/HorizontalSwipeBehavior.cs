/*
 * Lets the user drag an element sideways with one captured touch contact and turns the release
 * into a left or right swipe, or a snap back to SwipeOffset. Move events shift the element's
 * TranslateTransform X, and each TranslateTransformUpdated notification adds a point to a small
 * ring buffer of translations. The last step in that buffer gives the release velocity. A swipe
 * only raises SwipeGesture. The animations come from AnimateSwipeLeft, AnimateSwipeRight or
 * AnimateHome, and when one ends, SwipeAnimationComplete reports its direction. A DispatcherTimer
 * aborts a contact that has not dragged past the ignorable distance within the timeout.
 */
using System.Windows;
using System.Windows.Media;
using mivaVel;
using mivaVel.Input;
using System;
using mivaVel.Table.Utilities;
using System.Windows.Threading;

namespace mivaVel.Behaviors
{
	public class HorizontalSwipeBehavior : System.Windows.Interactivity.Behavior<InteractiveFrameworkElement>
	{
		#region Constants
		/// <summary>
		/// Both values are replaced in the constructor by the Registry settings: the timeout in
		/// seconds and the ignorable drag in pixels.
		/// </summary>
		private double kDefaultAbortTimeout = 0.5;
		private double kMaxIgnorableDrag = 15;
		#endregion
		#region Member Variables
		private TouchContact m_touchContact;
		private UIElement m_previousParent = null;
		private double? m_dPreviousPositionX = null;
		private TranslateTransform m_translateTransform;
		private FrameworkElement m_element;
		private Point m_startPosition;

		/// <summary>
		/// Ring buffer of the last MaxTranslateHistorySize translations; front and rear are -1
		/// while it is empty.
		/// </summary>
		private Point[] m_aTranslateHistory;
		private int m_iTranslateHistoryFront;
		private int m_iTranslateHistoryRear;

		/// <summary>
		/// Last change in translation X between two consecutive history entries; null means no
		/// movement since the last animation, and the touch-up logic then does nothing.
		/// </summary>
		private double? m_dSwipeVectorX = 0;
		private double m_swipeWidth;

		/// <summary>
		/// Set to a direction only while AnimateSwipeLeft or AnimateSwipeRight runs, and it blocks
		/// new touch contacts until the animation completes.
		/// </summary>
		private SwipeDirection m_swiping = SwipeDirection.None;

		private DispatcherTimer m_abortTimer;
		#endregion
		#region Events
		/// <summary>
		/// Fires when a swipe was aborted due to a timeout expiring.
		/// </summary>
		public event EventHandler<DataEventArgs<TouchContact>> SwipeAborted;

		/// <summary>
		/// Fires when a successful swipe gesture was made
		/// </summary>
		/// <remarks>This is only transient; you probably want to subscribe the SwipeAnimationComplete which will fire after the animations have completed</remarks>
		public event EventHandler<SwipeEventArg> SwipeGesture;

		/// <summary>
		/// Fires after the swipe animation has completed
		/// </summary>
		public event EventHandler<SwipeEventArg> SwipeAnimationComplete;
		#endregion

		private const double ACCELERATION = 0.1d;
		private const double DECELERATION = 0.7d;
		private const double DURATION = 400d;
		private const double MinSwipeVectorLength = 5d;
		private const int MaxTranslateHistorySize = 5;
		private const double TranslateSpeed = 6d;
		private const double WrongDirectionMaxSwipe = 50d;

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public HorizontalSwipeBehavior()
		{
			this.IsSwipeBackwardEnabled = true;
			this.IsSwipeForwardEnabled = true;
			kDefaultAbortTimeout = Table.Utilities.Registry.SwipeAbortTimeout;
			kMaxIgnorableDrag = Table.Utilities.Registry.SwipeIgnorableDrag;
			m_abortTimer = new System.Windows.Threading.DispatcherTimer();
			m_abortTimer.Interval = TimeSpan.FromSeconds(kDefaultAbortTimeout);
			m_abortTimer.Tick += new EventHandler(AbortTimeout);
			
			SwipeDuration = TimeSpan.FromMilliseconds(DURATION);
		}
		#endregion
		#region Event Handlers
		/// <summary>
		/// Occurs if the touch contact was down for too long.
		/// </summary>
		private void AbortTimeout(object sender, EventArgs e)
		{
			// The timer is one-shot: it is stopped here, on touch up, or once a move exceeds
			// kMaxIgnorableDrag.
			m_abortTimer.Stop();
			if (m_touchContact != null && m_touchContact.State != TouchContactState.TouchContactUp)
			{
				// Without a SwipeAborted subscriber, the contact is neither released nor snapped
				// back.
				if (this.SwipeAborted != null)
				{
					TouchContact abortedContact = m_touchContact;

					// Release contacts
					m_touchContact.Release();
					// Snap back
					AnimateHome();

					m_touchContact = null;
					m_dPreviousPositionX = null;
					m_previousParent = null;

					this.SwipeAborted(this, new DataEventArgs<TouchContact>(abortedContact));
				}
			}
		}
		#endregion

		public bool IsSwipeForwardEnabled { get; set; }
		public bool IsSwipeBackwardEnabled { get; set; }

		/// <summary>
		/// Hack to allow Swiping to animate proper translation when width is not set
		/// </summary>
		public double SwipeWidth
		{
			get
			{
				// Zero means unset, so the element's current ActualWidth is used instead.
				if (m_swipeWidth == 0)
				{
					return m_element.ActualWidth;
				}
				else
				{
					return m_swipeWidth;
				}
			}
			set
			{
				m_swipeWidth = value;
			}
		}

		public double SwipeOffset { get; set; }
		public TimeSpan SwipeDuration { get; set; }


		/// <summary>
		/// Returns false and does nothing while another swipe animation is still running; the
		/// target is one full SwipeWidth to the right of SwipeOffset.
		/// </summary>
		public bool AnimateSwipeRight()
		{
			if (m_swiping == SwipeDirection.None)
			{
				m_swiping = SwipeDirection.Right;
				AnimateTo(SwipeWidth + SwipeOffset);
				return true;
			}
			return false;
		}

		public bool AnimateSwipeLeft()
		{
			if (m_swiping == SwipeDirection.None)
			{
				m_swiping = SwipeDirection.Left;
				AnimateTo(-SwipeWidth + SwipeOffset);
				return true;
			}
			return false;
		}

		protected void AnimateHome()
		{
			AnimateTo(SwipeOffset);
		}

		/// <summary>
		/// Animates only X, with ACCELERATION and DECELERATION as ratios of SwipeDuration (400 ms
		/// by default).
		/// </summary>
		protected void AnimateTo(double translation)
		{
			AssociatedObject.AnimateTranslate(translation, 0, ACCELERATION, DECELERATION, SwipeDuration);
		}

		/// <summary>
		/// Called when the behavior is attached.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			m_element = AssociatedObject.FrameworkElement;
			m_translateTransform = AssociatedObject.TranslateTransform;

			// The history starts empty and the vector starts null, so a touch-up before any
			// translation update triggers no swipe or snap-back.
			m_aTranslateHistory = new Point[MaxTranslateHistorySize];
			m_iTranslateHistoryFront = -1;
			m_iTranslateHistoryRear = -1;
			m_dSwipeVectorX = null;
			m_swiping = SwipeDirection.None;

			AssociatedObject.TranslateTransformUpdated += FrameworkElement_TranslateTransformInvalidated;
			AssociatedObject.InteractiveTransformAnimated += FrameworkElement_InteractiveTransformAnimated;
			TouchInputManager.AddTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
			TouchInputManager.AddTouchContactUpHandler(m_element, FrameworkElement_TouchContactUp);
			TouchInputManager.AddTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
		}

		/// <summary>
		/// Called when the behavior is detached.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.TranslateTransformUpdated -= FrameworkElement_TranslateTransformInvalidated;
			AssociatedObject.InteractiveTransformAnimated -= FrameworkElement_InteractiveTransformAnimated;
			TouchInputManager.RemoveTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
			TouchInputManager.RemoveTouchContactUpHandler(m_element, FrameworkElement_TouchContactUp);
			TouchInputManager.RemoveTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
			m_element = null;
		}

		private void FrameworkElement_TranslateTransformInvalidated(object sender, EventArgs e)
		{
			Point translation = new Point();
			translation.X = AssociatedObject.TranslateTransform.X;
			translation.Y = AssociatedObject.TranslateTransform.Y;
			if (-1 != m_iTranslateHistoryFront)
			{
				// Velocity is the step from the previous newest entry, e.g. X moving from 40 to 52
				// gives +12, which counts as a right swipe on release.
				m_dSwipeVectorX = translation.X - m_aTranslateHistory[m_iTranslateHistoryFront].X;
			}
			// Advancing front from -1 gives index 0 for the first entry.
			m_iTranslateHistoryFront = (m_iTranslateHistoryFront + 1) % MaxTranslateHistorySize;
			if (-1 == m_iTranslateHistoryRear)
			{
				m_iTranslateHistoryRear = m_iTranslateHistoryFront;
			}
			else if (m_iTranslateHistoryFront == m_iTranslateHistoryRear)
			{
				// The buffer is full, so the oldest entry is overwritten by dropping the rear.
				m_iTranslateHistoryRear = (m_iTranslateHistoryRear + 1) % MaxTranslateHistorySize;
			}
			m_aTranslateHistory[m_iTranslateHistoryFront] = translation;
		}

		private void FrameworkElement_InteractiveTransformAnimated(object sender, EventArgs e)
		{
			// Any finished transform animation, including AnimateHome, clears the velocity so a
			// later release is not judged on stale motion.
			m_iTranslateHistoryFront = -1;
			m_iTranslateHistoryRear = -1;
			m_dSwipeVectorX = null;


			// Home animations report None here, because only the swipe animations set m_swiping.
			SwipeDirection swiped = m_swiping;
			m_swiping = SwipeDirection.None;
			if (SwipeAnimationComplete != null)
			{
				this.SwipeAnimationComplete(this, new SwipeEventArg(swiped));
			}
		}

		private void FrameworkElement_TouchContactDown(object sender, TouchContactEventArgs e)
		{
			// Only one contact is tracked at a time, and none is taken while a swipe animation is
			// running.
			if (m_touchContact == null && m_swiping == SwipeDirection.None)
			{
				try
				{
					// A contact already captured by another element is left alone; any exception
					// from capturing is swallowed and the contact is not tracked.
					if (sender is UIElement && e.TouchContact.CapturedElement == null)
					{
						var element = (UIElement)sender;
						e.TouchContact.Capture(element);
						m_touchContact = e.TouchContact;
						m_startPosition = m_touchContact.Position;
						// Start the abort timer.
						m_abortTimer.Start();
					}
				}
				catch (Exception)
				{ 
				
				}
				
			}
		}

		private void FrameworkElement_TouchContactUp(object sender, TouchContactEventArgs e)
		{
			// Stop the abort timer.
			m_abortTimer.Stop();

			// Any contact captured at all is released here, even one this behavior is not
			// tracking.
			if (e.TouchContact.CapturedElement != null)
			{
				e.TouchContact.Release();
			}

			if (null != m_touchContact && m_touchContact.ID == e.TouchContact.ID)
			{
				// Positive X is treated as backward (right) and negative X as forward (left), the
				// same sign convention the move handler uses.
				if (m_dSwipeVectorX.HasValue)
				{
					// Prevent drags in the wrong direction
					if ((m_dSwipeVectorX.Value > 0 && !IsSwipeBackwardEnabled)
						|| m_dSwipeVectorX.Value < 0 && !IsSwipeForwardEnabled)
					{
						AnimateHome();
					}
					else
					{
						// A flick of at least 5 pixels in the last step wins regardless of
						// distance; otherwise the total displacement decides.
						if (Math.Abs(m_dSwipeVectorX.Value) >= MinSwipeVectorLength)
						{
							if (m_dSwipeVectorX.Value < 0)
							{
								OnSwipeLeft();
							}
							else
							{
								OnSwipeRight();
							}
						}
						else if (Math.Abs(m_translateTransform.X - SwipeOffset) > (SwipeWidth / 2))
						{

							// With SwipeWidth 300 and offset 0, a release at X = -170 passes
							// |-170| > 150 and becomes a left swipe, while a release at -100 snaps
							// home.
							if (m_translateTransform.X - SwipeOffset < 0)
							{
								OnSwipeLeft();
							}
							else
							{
								OnSwipeRight();
							}
						}
						else
						{
							AnimateHome();
						}
					}
				}

				// Tracking is cleared even when no velocity was recorded.
				m_touchContact = null;
				m_dPreviousPositionX = null;
				m_previousParent = null;
			}
		}

		private void OnSwipeRight()
		{
			if (this.SwipeGesture != null)
			{
				this.SwipeGesture(this, new SwipeEventArg(SwipeDirection.Right));
			}
		}
		private void OnSwipeLeft()
		{
			if (this.SwipeGesture != null)
			{
				this.SwipeGesture(this, new SwipeEventArg(SwipeDirection.Left));
			}
		}

		private void FrameworkElement_TouchContactMove(object sender, TouchContactEventArgs e)
		{
			if (null != m_touchContact && m_touchContact.ID == e.TouchContact.ID)
			{
				// When the parent differs from the previous move's parent, this move is skipped
				// and the reference position is cleared, so no jump is applied.
				UIElement parent = m_element.Parent as UIElement;
				if (m_previousParent != null
					&& parent != m_previousParent)
				{
					// This check is because we now have other behaviors
					// That might queue additional touch move events.
					m_previousParent = parent;
					m_dPreviousPositionX = null;
					parent = null;
				}
				else
				{
					m_previousParent = parent;
				}
				if (parent != null)
				{
					// Position is taken relative to the parent; leaving the 0..SwipeWidth range
					// ends the drag through the touch-up path.
					Point position = e.TouchContact.GetPosition(parent);
					// This compares with SwipeWidth, so when the width is unset (zero) the
					// element's actual width bounds the move before the contact ends as if lifted.
					if (position.X < 0 || position.X > SwipeWidth)
					{
						FrameworkElement_TouchContactUp(sender, e);
					}
					else
					{
						if (m_dPreviousPositionX.HasValue)
						{
							double dDeltaX = position.X - m_dPreviousPositionX.Value;
							double potentialTranslation = m_translateTransform.X + dDeltaX;
							// Distance is measured from the touch-down point in the contact's own
							// Position, not relative to the parent.
							double dragDistance = Math.Abs(m_startPosition.X - e.TouchContact.Position.X);
							if (dragDistance >= kMaxIgnorableDrag)
							{
								m_abortTimer.Stop();
							}
							// Dragging more than 50 pixels past SwipeOffset in a disabled
							// direction snaps the element home and restarts the velocity history.
							if ((potentialTranslation - SwipeOffset > WrongDirectionMaxSwipe && !IsSwipeBackwardEnabled)
								|| (potentialTranslation - SwipeOffset < -WrongDirectionMaxSwipe && !IsSwipeForwardEnabled))
							{
								AnimateHome();
								ResetTranslateHistory();
							}
							else if (dragDistance >= kMaxIgnorableDrag)
							{
								// Until the contact is 15 pixels (by default) from its start,
								// deltas move nothing, but the reference position still advances,
								// so that early motion is lost rather than applied later.
								m_translateTransform.X = potentialTranslation;
								AssociatedObject.NotifyTranslateTransformUpdated();
							}
						}
						m_dPreviousPositionX = position.X;
					}
				}
			}
		}

		private void ResetTranslateHistory()
		{
			m_iTranslateHistoryFront = -1;
			m_iTranslateHistoryRear = -1;
		}

		/// <summary>
		/// The direction of the swipe
		/// </summary>
		public enum SwipeDirection
		{
			Right,
			Left,
			None
		}
		/// <summary>
		/// Stores additional information about a swipe
		/// </summary>
		public class SwipeEventArg : EventArgs
		{
			public SwipeEventArg (SwipeDirection direction)
			{
				this.Direction = direction;
			}

			public SwipeDirection Direction { get; private set; }
		}
	}
}
