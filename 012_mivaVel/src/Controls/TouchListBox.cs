using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using mivaVel.Input;
using System.Windows.Threading;

namespace mivaVel.Controls
{
	/// <summary>
	/// ListBox that selects items on the first touch, drives the vertical scrollbar parts by touch,
	/// and scrolls by dragging once a second contact is down.
	/// </summary>
	public class TouchListBox : ListBox
	{
		//it holds point info by pointer id
		protected System.Collections.Generic.Dictionary<int, System.Windows.Point> thePointersOnParent = new System.Collections.Generic.Dictionary<int,Point>();

		// keep track of where the pointer is
		private const int kTimerTimeout = 50;
		private Point m_ptLast;

		// holds the pointer id value for the pointer that was passed in from OnTouchContactX methods
		private int m_pointerid = -1;

		// flag to check whether the thumb is pressed or not
		private bool m_bTouchOnThumb = false;
		private DispatcherTimer myTimer;

		private int m_pointerIdOnThumb = -1;
		private HashSet<DependencyObject> m_hitTestResult = new HashSet<DependencyObject>();
		private HitTestFilterCallback m_hitTestFilter;
		private HitTestResultCallback m_hitTestCallback;

		public TouchListBox()
		{
			this.FontSize = 25;

			this.SetValue( ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled );

			// Delegates are created once and reused for every hit test instead of being allocated
			// per touch.
			this.m_hitTestFilter = this.HitTestFilter;
			this.m_hitTestCallback = this.HitTestCallback;

			this.IsVisibleChanged += OnVisibilityChanged;

			TouchInputManager.AddTouchContactDownHandler( this, OnTouchContactDown );
			TouchInputManager.AddTouchContactUpHandler( this, OnTouchContactUp );
			TouchInputManager.AddTouchContactMoveHandler( this, OnTouchContactMove );
		}

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.Focus();
		}

		private UIElement GetParentOfType(UIElement element, Type t )
		{
			for (; element != null; 
				element = VisualTreeHelper.GetParent(element) as UIElement)
			{
				if(element.GetType() == t )
				{
					return element;
				}
			}

			return null;

		}
		/// <summary>
		/// Collects every scrollbar part under the point, including ones covered by other visuals,
		/// because InputHitTest returns only the topmost element.
		/// </summary>
		private HitTestFilterBehavior HitTestFilter(DependencyObject o)
		{
			// Check if this object is a ScrollBar element.
			if (o is Track || o is RepeatButton || o is Thumb)
			{
				m_hitTestResult.Add(o);
			}

			return HitTestFilterBehavior.Continue;
		}
		private HitTestResultBehavior HitTestCallback(HitTestResult result)
		{
			return HitTestResultBehavior.Continue;
		}

		private void OnTouchContactDown(Object sender, TouchContactEventArgs e)
		{
			// capture the pointer
			e.TouchContact.Capture(this);
			Point ptTouch = this.PointFromScreen(e.TouchContact.Position);

			// Every contact is recorded, but only the first one down chooses what to do; later
			// contacts only change how moves are handled.
			thePointersOnParent[e.TouchContact.ID] = ptTouch;
			if (thePointersOnParent.Count == 1) 
			{
				// Find the element that was pressed.
				UIElement element = this.InputHitTest(ptTouch) as UIElement;

				m_pointerid = e.TouchContact.ID;
				// Stored in screen coordinates; the move handler compares it with screen
				// positions.
				m_ptLast = e.TouchContact.Position;

				//-if the item was hit, then select the item and get back.
				// if the item was not hit then do special processing for the scroll buttons
				ListBoxItem item = this.GetParentOfType(element, typeof(ListBoxItem)) as ListBoxItem;
				if( item != null )
				{
					if( !item.IsSelected)
					{
						item.IsSelected = true;
					}

					return;
				}
				else
				{
					Grid grid = element as Grid;
					// Matches the default vertical ScrollBar template layout: line-up button,
					// track, line-down button. Any other template makes touches outside items do
					// nothing.
					if (grid == null
						|| grid.Children.Count != 3
						|| !(grid.Children[0] is RepeatButton)
						|| !(grid.Children[1] is Track)
						|| !(grid.Children[2] is RepeatButton))
					{
						return;
					}
					RepeatButton up = grid.Children[0] as RepeatButton;
					RepeatButton down = grid.Children[2] as RepeatButton;
					Track track = grid.Children[1] as Track;

					// Clear previous results and do a hit test.
					this.m_hitTestResult.Clear();
					VisualTreeHelper.HitTest(this, this.m_hitTestFilter, this.m_hitTestCallback, new PointHitTestParameters(ptTouch));
					if (m_hitTestResult.Count < 1)
					{
						return;
					}

					// sv is taken as non-null here; the grid is expected to sit inside the ListBox
					// ScrollViewer template.
					ScrollViewer sv = GetParentOfType(element, typeof(ScrollViewer)) as ScrollViewer;
					// Check for RepeatButtons presence.
					if (m_hitTestResult.Contains(up))
					{
						sv.LineUp();
						
						// Holding a line button repeats the scroll every kTimerTimeout (50 ms)
						// until the contact is lifted.
						myTimer = new DispatcherTimer( DispatcherPriority.Loaded );
						myTimer.Tick += ( s, o ) =>
						{
							sv.LineUp();
						};

						myTimer.Interval = TimeSpan.FromMilliseconds( kTimerTimeout );

						myTimer.Start();
					}
					else if (m_hitTestResult.Contains(down))
					{
						sv.LineDown();

						myTimer = new DispatcherTimer( DispatcherPriority.Loaded );
						myTimer.Tick += ( s, o ) =>
						{
							sv.LineDown();
						};

						myTimer.Interval = TimeSpan.FromMilliseconds( kTimerTimeout );

						myTimer.Start();
						
					}
					else if (m_hitTestResult.Contains(track.IncreaseRepeatButton))
					{
						myTimer = new DispatcherTimer( DispatcherPriority.Loaded );
						myTimer.Tick += ( s, o ) =>
						{
							// Clear previous results and do a hit test.
							this.m_hitTestResult.Clear();
							// Hit-tests again at m_ptLast on each tick so paging stops once the
							// thumb reaches the finger. m_ptLast is a screen point, while the hit
							// test uses element coordinates.
							VisualTreeHelper.HitTest(this, this.m_hitTestFilter, this.m_hitTestCallback, new PointHitTestParameters(this.PointFromScreen(m_ptLast)));

							if (m_hitTestResult.Contains(track.Thumb))
							{
								myTimer.Stop();
							}
							else
							{
								sv.PageDown();
							}
						};

						myTimer.Interval = TimeSpan.FromMilliseconds( kTimerTimeout );

						myTimer.Start();
						
						// The first page step runs at once; the timer adds further steps every 50
						// ms.
						sv.PageDown();

					}
					else if (m_hitTestResult.Contains(track.DecreaseRepeatButton))
					{
						sv.PageUp();

						myTimer = new DispatcherTimer( DispatcherPriority.Loaded );
						myTimer.Tick += ( s, o ) =>
						{
							// Clear previous results and do a hit test.
							this.m_hitTestResult.Clear();
							VisualTreeHelper.HitTest(this, this.m_hitTestFilter, this.m_hitTestCallback, new PointHitTestParameters(this.PointFromScreen(m_ptLast)));

							if (m_hitTestResult.Contains(track.Thumb))
							{
								myTimer.Stop();
							}
							else
							{
								sv.PageUp();
							}
						};

						myTimer.Interval = TimeSpan.FromMilliseconds( kTimerTimeout );

						myTimer.Start();
					}
					else if (m_hitTestResult.Contains(track.Thumb))
					{
						// Thumb was touched.
						m_bTouchOnThumb = true;
						// Only this contact's release clears the thumb-drag state.
						m_pointerIdOnThumb = e.TouchContact.ID; // it is used to redirect pointer release handling to 
															  // the owner parent handler

					}
				}

			}

		}

		/// <summary>
		/// Event handler for touch contact move events. Moves the scrollviewer to simulate touch-based scrolling when the listbox is not scrolling on its own.
		/// </summary>
		/// <param name="sender">The Touch Contact raising the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnTouchContactMove(object sender, TouchContactEventArgs e)
		{
			Point touchPt = this.PointFromScreen(e.TouchContact.Position);
			UIElement element = this.InputHitTest(touchPt) as UIElement;
			// A single contact drags the thumb; two or more contacts scroll the content.
			if (1 == thePointersOnParent.Count && e.TouchContact.ID == m_pointerid)
			{
				Grid grid = element as Grid;
				if (grid != null
					&& grid.Children.Count == 3
					&& grid.Children[0] is RepeatButton
					&& grid.Children[1] is Track
					&& grid.Children[2] is RepeatButton
					&& m_bTouchOnThumb == true)
				{
					ScrollViewer sv = GetParentOfType(element, typeof(ScrollViewer)) as ScrollViewer;
					Track track = grid.Children[1] as Track;
					// Converts the touch point on the track into a scroll value that is used
					// directly as the vertical offset.
					double fToOffset = track.ValueFromPoint(track.PointFromScreen(e.TouchContact.Position));

					// scroll to the newest thumb position.
					sv.ScrollToVerticalOffset(fToOffset);
				}

			}
			else if (thePointersOnParent.Count > 1 && e.TouchContact.ID == m_pointerid)
			{
				ScrollViewer sv = GetParentOfType(element, typeof(ScrollViewer)) as ScrollViewer;
				if (sv != null && sv.ActualHeight != 0)
				{
					// pullFactor is used to attenuate the scroll speed, because average speed is too slow.
					double scrollOffset = e.TouchContact.Position.Y - m_ptLast.Y;
					// Moves under 4 pixels are ignored and m_ptLast stays put, so small moves add
					// up until one passes the threshold. Example: 3 px then 2 px gives a 5 px
					// step, which scrolls 2.5.
					if (scrollOffset > -4 && scrollOffset < 4)  
					{
						return; // filter out the move event whose offset is too small, make scrolling smooth
					} 
					const double pullFactor = 2;
					scrollOffset = scrollOffset / pullFactor;

					double toScrollPosition = sv.VerticalOffset + scrollOffset;

					// Scroll the content to the new absolute position.
					sv.ScrollToVerticalOffset(toScrollPosition);

					// Store the new position as the last one to compute the offset again.
					m_ptLast = e.TouchContact.Position;
				}
			}

			//update pointer's position 
			if (thePointersOnParent.ContainsKey(e.TouchContact.ID))
			{
				thePointersOnParent[e.TouchContact.ID] = e.TouchContact.Position;
			}
		}

		private void OnTouchContactUp(Object sender, TouchContactEventArgs e)
		{
			// Only release the pointer if we were the one that captured it.
			if (this == e.TouchContact.CapturedElement)
			{
				thePointersOnParent.Remove(e.TouchContact.ID);

				if (e.TouchContact.ID != m_pointerid)
				{
					return;
				}

				// Release the pointer
				m_pointerid = -1;

				if (thePointersOnParent.Count > 0)
				{
					// Hands scrolling over to a remaining contact so a two-finger drag can go on
					// after the primary finger lifts.
					m_pointerid = thePointersOnParent.First().Key;
					m_ptLast = thePointersOnParent.First().Value;
				}

				// Any lift of the primary contact ends line or page repeating.
				if (myTimer != null)
				{
					myTimer.Stop();
					myTimer = null;
				}

				if(e.TouchContact.ID == m_pointerIdOnThumb)
				{
					m_bTouchOnThumb = false;
				}
				e.TouchContact.Release();
			}
		}
	}
}
