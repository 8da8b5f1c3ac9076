/*
 * Builds and runs one player's area in a WPF game. The area is a horizontal panel with an animated
 * spacer canvas, followed by a bordered strip that holds a column with the well and lives, an
 * eyes-closed image, a garbage can and a card parking strip. SetState picks which parts are
 * visible and how they are painted for each game phase, and each of its cases ends by calling
 * UpdateSpacer. Cards added to or removed from the parking update the garbage can state and the
 * spacer, and a removal is raised again as ImageRemoved with its point mapped into the outer
 * panel. The static brushes and the pulsing color animation are built by the first instance and
 * shared by every later panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using mivaVel.Extensions;
using Ext = mivaVel.Extensions.Extensions;

using NarrowItDown.Controls;
using System.Windows.Ink;

namespace NarrowItDown
{
	public class PlayerPanel
	{
		/// <summary>
		/// Root element returned by PlayersArea; the points taken by InParking and IsAtWell, and
		/// the point passed on by ImageRemoved, are in this panel's coordinates.
		/// </summary>
		private StackPanel mMainPanel;
		/// <summary>
		/// Starts at zero width and changes only through ResizeSpacer, which is called only when
		/// HasSpacer is true.
		/// </summary>
		private Canvas mSpacer;
		private Border mBorder;
		private StackPanel mPlayerArea;
		private StackPanel mChooserPanel;
		/// <summary>
		/// SetState's HideSelection and PickItem cases cast this well's Element to Border to
		/// recolor its edge.
		/// </summary>
		private Well mLocker;
		private Image mCloseYourEyes;
		private GarbageCan mGarbageCan;
		private CardParking mCardParking;
		private LifesLeft mLifesLeft;


		private Storyboard m_fadeIn;
		private Storyboard m_fadeOut;
		private Storyboard mSpacerResize;
		private DoubleAnimation mSpacerAnimation;

		public event CardParking.ImageRemovedHandler ImageRemoved;

		/// <summary>
		/// Shared by all panels; because the pulsing brush is animated once, every panel showing it
		/// pulses in step.
		/// </summary>
		private static SolidColorBrush mPulsingBorderBrush;
		private static Brush mGuesserBorderBrush;
		private static Brush mGuesserFillBrush;
		private static ColorAnimation mAskerBorderAnimation;
		private static Brush mTransparentBrush;
		private WidthType mWidthType;

		/// <summary>
		/// True only for the two ...WithSpacer width types; the other types leave the spacer at
		/// zero width.
		/// </summary>
		private bool HasSpacer
		{
			get
			{
				return mWidthType == WidthType.MediumWithSpacer || mWidthType == WidthType.NarrowWithSpacer;
			}
		}

		public enum WidthType
		{
			Full,
			Medium,
			MediumWithSpacer,
			Narrow,
			NarrowWithSpacer
		}

		public event ToggleButtonPressed CheckPressed;

		public delegate void ToggleButtonPressed(object sender);

		public enum DisplayState { Spinning, CloseYourEyes, PickItem, AskQuestion, Guesser, HideSelection, ChooseActivity, GameOver};

		/// <summary>
		/// Reads the current count straight from the lives control.
		/// </summary>
		public int LifesLeft
		{
			get
			{
				return mLifesLeft.Lifes;
			}
		}
		/// <summary>
		/// Takes the well's center from the Well and maps it into the coordinate space of the given
		/// element.
		/// </summary>
		public Point WellCenter( UIElement element)
		{
			Point pt = mLocker.GetCenter();
			GeneralTransform transform = mLocker.Element.TransformToVisual(element);
			return transform.Transform(pt);
		}

		public Well Well
		{
			get
			{
				return mLocker;
			}
		}

		/// <summary>
		/// Sizes and colors all come from Params.sParams. The player area's children end up ordered
		/// left to right as the chooser column, the eyes-closed image, the garbage can and the card
		/// parking, and the lives control sits below the well in the chooser column.
		/// </summary>
		public PlayerPanel(WidthType widthType, int iID)
		{

			mWidthType = widthType;
			// Each static brush is created only if it is still null, so later panels reuse the
			// first panel's brushes.
			if (mPulsingBorderBrush == null)
				mPulsingBorderBrush = new SolidColorBrush(Params.sParams.AskerBorderColor1);

			if (mGuesserBorderBrush == null)
				mGuesserBorderBrush = Ext.BuildGradientBrush(Params.sParams.GuesserBorderColor1, Params.sParams.GuesserBorderColor2, 90);

			if (mGuesserFillBrush == null)
				mGuesserFillBrush = Ext.BuildGradientBrush(Params.sParams.GuesserFillColor1, Params.sParams.GuesserFillColor2, 90);

			if (mTransparentBrush == null)
				mTransparentBrush = new SolidColorBrush(Color.FromArgb(0,0,0,0));


			mMainPanel = new StackPanel();
			mMainPanel.Orientation = Orientation.Horizontal;

			mSpacer = new Canvas();
			mSpacer.Width = 0;
			mMainPanel.Children.Add(mSpacer);

			mBorder = new Border();
			mBorder.BorderThickness = new Thickness(Params.sParams.PlayerAreaBorderThickness);
			mBorder.CornerRadius = new CornerRadius(Params.sParams.PlayerAreaBorderThickness);
			mPlayerArea = new StackPanel();
			mPlayerArea.Orientation = Orientation.Horizontal;
			mPlayerArea.Visibility = Visibility.Visible;
			mBorder.Child = mPlayerArea;
			mMainPanel.Children.Add(mBorder);

			// A spacer variant uses the same width as its plain type; for example,
			// NarrowWithSpacer gets CarouselNarrowWidth.
			double fWidth = 0;
			switch (widthType)
			{
				case WidthType.Full:
					fWidth = Params.sParams.CarouselFullWidth;
					break;
				case WidthType.Medium:
				case WidthType.MediumWithSpacer:
					fWidth = Params.sParams.CarouselMediumWidth;
					break;
				case WidthType.Narrow:
				case WidthType.NarrowWithSpacer:
					fWidth = Params.sParams.CarouselNarrowWidth;
					break;
			}

			mChooserPanel = new StackPanel();
			mChooserPanel.Orientation = Orientation.Vertical;
			mPlayerArea.Children.Add(mChooserPanel);

			mLocker = new Well();


			// The well is square, with a side of WellHeight plus the border thickness plus the
			// locker margin.
			mLocker.Element.Width = Params.sParams.WellHeight + Params.sParams.PlayerAreaBorderThickness + Params.sParams.LockerMarginSize;
			mLocker.Element.Height = Params.sParams.WellHeight + Params.sParams.PlayerAreaBorderThickness + Params.sParams.LockerMarginSize;


			mChooserPanel.Children.Add(mLocker.Element);

			BuildCloseYourEyes(fWidth);
			BuildGarbageCan();
			BuildCardParking(fWidth);
			// Begins with zero lives; SetNumOfTries sets the real count.
			mLifesLeft = new LifesLeft(0);
			mChooserPanel.Children.Add(mLifesLeft);
			// Runs last because its storyboards target mPlayerArea and mSpacer, which must exist
			// by then.
			BuildAnimations();
		}

		private void BuildCloseYourEyes(double fWidth)
		{
			mCloseYourEyes = new Image();

			BitmapImage img = null;

			// Values 1 to 4 pick an image; only case 4 uses a fixed 80 by 80 size, and any other
			// value is handled the same way as case 1.
			switch (Params.sParams.CloseYourEyesImage)
			{
				case 1:
					img = new BitmapImage(Resources.ImageLibrary.CardParking.EyesClosed);
					mCloseYourEyes.Width = fWidth;
					mCloseYourEyes.Height = Params.sParams.DisplaySize;
					break;
				case 2:
					img = new BitmapImage(Resources.ImageLibrary.CardParking.TurnAroundRounded);
					mCloseYourEyes.Width = fWidth;
					mCloseYourEyes.Height = Params.sParams.DisplaySize;
					break;
				case 3:
					img = new BitmapImage(Resources.ImageLibrary.CardParking.TurnAroundSquare);
					mCloseYourEyes.Width = fWidth;
					mCloseYourEyes.Height = Params.sParams.DisplaySize;
					break;
				case 4:
					img = new BitmapImage(Resources.ImageLibrary.CardParking.Eyes_Closed);
					mCloseYourEyes.Width = 80;
					mCloseYourEyes.Height = 80;
					break;
				default:
					img = new BitmapImage(Resources.ImageLibrary.CardParking.EyesClosed);
					mCloseYourEyes.Width = fWidth;
					mCloseYourEyes.Height = Params.sParams.DisplaySize;
					break;
			}
			mCloseYourEyes.Source = img;
			mPlayerArea.Children.Add(mCloseYourEyes);
		}

		private void BuildCardParking(double fWidth)
		{
			mCardParking = new CardParking();
			// The parking starts at zero width, and InParking tests against this assigned Width,
			// not the rendered size.
			mCardParking.SetMaximumWidth(fWidth);
			mCardParking.Width = 0;
			mCardParking.Height = Params.sParams.DisplaySize;
			// A removal updates the can and the spacer and is raised again to listeners; a
			// confirmation only updates the can.
			mCardParking.ImageRemoved += new CardParking.ImageRemovedHandler(mCardParking_ImageRemoved);
			mCardParking.ImageConfirmed += new CardParking.ImageConfirmedHandler(mCardParking_ImageConfirmed);
			mPlayerArea.Children.Add(mCardParking);
		}

		private void BuildGarbageCan()
		{
			mGarbageCan = new GarbageCan();
			mGarbageCan.Width = Params.sParams.DisplaySize;
			mGarbageCan.Height = Params.sParams.DisplaySize + Params.sParams.CardParkingMarginSize * 2;
			mPlayerArea.Children.Add(mGarbageCan);
			mGarbageCan.CanClosed += new GarbageCan.CanClosedHandler(mGarbageCan_CanClosed);
		}

		void mCardParking_ImageConfirmed(object sender)
		{
			UpdateGarbageState();
		}

		/// <summary>
		/// Passes the can's sender on unchanged, so CheckPressed listeners receive the garbage can
		/// rather than this panel.
		/// </summary>
		void mGarbageCan_CanClosed(object sender)
		{
			if (CheckPressed != null)
				CheckPressed(sender);
		}

		private void BuildAnimations()
		{
			// With FillBehavior Stop, the animated opacity is released when a fade ends, so the
			// Completed handlers set the final Opacity themselves; without them the area would
			// jump back to its base opacity.
			m_fadeIn = Ext.BuildFadeInStoryboard(Params.sParams.PlayerAreaFadeInTime, mPlayerArea, new EventHandler(m_fadeIn_Completed));
			m_fadeIn.FillBehavior = FillBehavior.Stop;

			m_fadeOut = Ext.BuildFadeOutStoryboard(Params.sParams.PlayerAreaFadeInTime, mPlayerArea, new EventHandler(m_fadeOut_Completed));
			m_fadeOut.FillBehavior = FillBehavior.Stop;

			// One storyboard is reused for every spacer change; ResizeSpacer sets To and BeginTime
			// before each Begin, and with no From the animation starts from the current width.
			mSpacerResize = new Storyboard();
			mSpacerAnimation = new DoubleAnimation();
			mSpacerAnimation.Duration = TimeSpan.FromSeconds(Params.sParams.CardParkingResizeTime);
			mSpacerResize.Children.Add(mSpacerAnimation);
			Storyboard.SetTarget(mSpacerAnimation, mSpacer);
			Storyboard.SetTargetProperty(mSpacerAnimation, new PropertyPath(Canvas.WidthProperty));

			// Started once for all panels: the color runs from AskerBorderColor1 to
			// AskerBorderColor2 and back forever, so one full cycle lasts twice
			// AskerBorderPulseTime.
			if (mAskerBorderAnimation == null)
			{
				mAskerBorderAnimation = new ColorAnimation();
				mAskerBorderAnimation.From = Params.sParams.AskerBorderColor1;
				mAskerBorderAnimation.To = Params.sParams.AskerBorderColor2;
				mAskerBorderAnimation.Duration = TimeSpan.FromSeconds(Params.sParams.AskerBorderPulseTime);
				mAskerBorderAnimation.AutoReverse = true;
				mAskerBorderAnimation.RepeatBehavior = RepeatBehavior.Forever;

				mPulsingBorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, mAskerBorderAnimation);
			}
		}

		/// <summary>
		/// Hidden still keeps the area's layout space, so the spacer and border do not shift when
		/// it fades out.
		/// </summary>
		private void m_fadeOut_Completed(object sender, EventArgs e)
		{
			mPlayerArea.Opacity = 0;
			mPlayerArea.Visibility = System.Windows.Visibility.Hidden;
		}

		private void m_fadeIn_Completed(object sender, EventArgs e)
		{
			mPlayerArea.Opacity = 1;
		}
		
		/// <summary>
		/// The can and spacer are updated first; then the release point is mapped from the sender's
		/// coordinates into PlayersArea, and the event is raised with this panel as sender.
		/// </summary>
		private void mCardParking_ImageRemoved(object sender, CardParking.ImageRemovedArgs args)
		{
			UpdateGarbageState();
			UpdateSpacer();
			if (this.ImageRemoved != null)
			{
				GeneralTransform transform = ((UIElement)sender).TransformToVisual(this.PlayersArea);
				CardParking.ImageRemovedArgs newargs = new CardParking.ImageRemovedArgs(args.ID, transform.Transform(args.ReleasePoint));
				ImageRemoved(this, newargs);
			}
		}

		/// <summary>
		/// Checked in priority order: an empty parking closes the can, any unconfirmed card opens
		/// it disabled, and otherwise it opens enabled.
		/// </summary>
		private void UpdateGarbageState()
		{
			if (this.Parking.IsEmpty)
				GarbageReset(GarbageCan.State.ClosedEnabled);
			else if (this.Parking.ContainsUnconfirmed)
				GarbageReset(GarbageCan.State.OpenDisabled);
			else
				GarbageReset(GarbageCan.State.OpenEnabled);
		}


		/// <summary>
		/// Returns the outer panel, spacer included, and not the bordered area; it is the frame the
		/// point-testing methods work in.
		/// </summary>
		public UIElement PlayersArea
		{
			get
			{
				return mMainPanel;
			}
		}

		/// <summary>
		/// Hit testing is switched on before the switch, so any call undoes Disable. GameOver has
		/// no case, so it only restores hit testing and leaves the visuals as they were.
		/// AskQuestion and Guesser keep the parked cards, while the other cases clear them.
		/// </summary>
		public void SetState( DisplayState state  )
		{
			mMainPanel.IsHitTestVisible = true;
			switch (state)
			{
				case DisplayState.Spinning:
					mMainPanel.IsHitTestVisible = true;
					mChooserPanel.Visibility = System.Windows.Visibility.Visible;
					mLocker.Element.Visibility = System.Windows.Visibility.Visible;
					mGarbageCan.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.state = GarbageCan.State.ClosedEnabled;
					mCloseYourEyes.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Clear();
					mLifesLeft.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Effect = null;
					mBorder.Visibility = System.Windows.Visibility.Visible;
					mBorder.BorderBrush = null;
					mPlayerArea.Background = null;
					UpdateSpacer();
					break;
				case DisplayState.AskQuestion:
					mMainPanel.IsHitTestVisible = true;
					mChooserPanel.Visibility = System.Windows.Visibility.Hidden;
					mLocker.Element.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Visibility = System.Windows.Visibility.Visible;
					mGarbageCan.state = GarbageCan.State.ClosedEnabled;
					mCloseYourEyes.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Visibility = System.Windows.Visibility.Visible;
					mLifesLeft.Visibility = System.Windows.Visibility.Hidden;
					mBorder.Visibility = Visibility.Visible;
					// AskQuestion gives the area the pulsing border, while Guesser uses the fixed
					// gradient; both use the guesser fill.
					mBorder.BorderBrush = mPulsingBorderBrush;
					mPlayerArea.Background = mGuesserFillBrush;
					UpdateSpacer();
					break;
				case DisplayState.CloseYourEyes:
					mMainPanel.IsHitTestVisible = true;
					mChooserPanel.Visibility = System.Windows.Visibility.Hidden;
					mLocker.Element.Visibility = System.Windows.Visibility.Hidden;
					mCloseYourEyes.Visibility = System.Windows.Visibility.Visible;
					mGarbageCan.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.state = GarbageCan.State.ClosedEnabled;
					mCardParking.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Clear();
					mLifesLeft.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Effect = null;
					mBorder.Visibility = System.Windows.Visibility.Visible;
					mBorder.BorderBrush = null;
					mPlayerArea.Background = null;
					UpdateSpacer();
					break;
				case DisplayState.Guesser:
					mMainPanel.IsHitTestVisible = true;
					mChooserPanel.Visibility = System.Windows.Visibility.Hidden;
					mLocker.Element.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Visibility = System.Windows.Visibility.Visible;
					mGarbageCan.state = GarbageCan.State.ClosedEnabled;
					mCloseYourEyes.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Visibility = System.Windows.Visibility.Visible;
					mLifesLeft.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Effect = null;
					mBorder.Visibility = System.Windows.Visibility.Visible;
					mBorder.BorderBrush = mGuesserBorderBrush;
					mPlayerArea.Background = mGuesserFillBrush;
					UpdateSpacer();
					break;
				case DisplayState.HideSelection:
					mMainPanel.IsHitTestVisible = true;
					mChooserPanel.Visibility = System.Windows.Visibility.Visible;

					// Makes the well's edge transparent while the chosen item stays hidden in it.
					Border border = mLocker.Element as Border;
					border.BorderBrush = mTransparentBrush;

					mLocker.Element.Visibility = System.Windows.Visibility.Visible;
					mCloseYourEyes.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.state = GarbageCan.State.ClosedEnabled;
					mCardParking.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Clear();
					mLifesLeft.Visibility = System.Windows.Visibility.Visible;
					mGarbageCan.Effect = null;
					mBorder.Visibility = System.Windows.Visibility.Visible;
					mBorder.BorderBrush = null;
					mPlayerArea.Background = null;
					UpdateSpacer();
					break;

				case DisplayState.PickItem:
					mMainPanel.IsHitTestVisible = true;
					mChooserPanel.Visibility = System.Windows.Visibility.Visible;
					// Replaces the well's background with the drop-zone image so the player can
					// drop a pick into it.
					OpenWell();
					mLocker.Element.Visibility = System.Windows.Visibility.Visible;
					mCloseYourEyes.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.state = GarbageCan.State.ClosedEnabled;
					mCardParking.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Clear();
					mLifesLeft.Visibility = System.Windows.Visibility.Visible;
					mGarbageCan.Effect = null;
					mBorder.Visibility = System.Windows.Visibility.Visible;
					mBorder.BorderBrush = null;
					Border border2 = mLocker.Element as Border;
					// In PickItem the pulse moves to the well's own edge, while the outer border
					// stays unpainted.
					border2.BorderBrush = mPulsingBorderBrush;
					mPlayerArea.Background = null;
					UpdateSpacer();
					break;
				case DisplayState.ChooseActivity:
					mMainPanel.IsHitTestVisible = true;
					mChooserPanel.Visibility = System.Windows.Visibility.Hidden;
					mLocker.Element.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.state = GarbageCan.State.ClosedEnabled;
					mCloseYourEyes.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Visibility = System.Windows.Visibility.Hidden;
					mCardParking.Clear();
					mLifesLeft.Visibility = System.Windows.Visibility.Hidden;
					mGarbageCan.Effect = null;
					// Hides the whole bordered area, but the spacer remains in the panel.
					mBorder.Visibility = System.Windows.Visibility.Hidden;
					mBorder.BorderBrush = null;
					mPlayerArea.Background = null;
					UpdateSpacer();
					break;
			}
		}

		public CardParking Parking
		{
			get
			{
				return mCardParking;
			}
		}

		/// <summary>
		/// Returns false at once if the can is not visible. Otherwise the point is mapped into the
		/// can's local space and tested against a rectangle from the origin to its Width and Height
		/// using radius, and then the same test is run against the parking.
		/// </summary>
		public bool InParking(Point panelPoint, double radius)
		{
			if (mGarbageCan.Visibility != System.Windows.Visibility.Visible)
				return false;

			GeneralTransform transform = this.PlayersArea.TransformToVisual(mGarbageCan);
			Point ptAtGarbage = transform.Transform(panelPoint);
			Rect rGarbage = new Rect(new Point(0, 0), new Point(mGarbageCan.Width, mGarbageCan.Height));

			if (Ext.Contains(rGarbage, ptAtGarbage, radius))
				return true;

			GeneralTransform transformParking = this.PlayersArea.TransformToVisual(mCardParking);
			Point ptAtParking = transformParking.Transform(panelPoint);
			Rect rParking = new Rect(new Point(0, 0), new Point(mCardParking.Width, mCardParking.Height));
			if (Ext.Contains(rParking, ptAtParking, radius))
				return true;

			return false;
		}

		public void GarbageReset(GarbageCan.State state)
		{
			mGarbageCan.state = state;
		}

		/// <summary>
		/// No method in this class sets ClosedConfirmed, so this reports a state that the can
		/// reaches by itself.
		/// </summary>
		public bool GarbageIsConfirmed
		{
			get
			{
				return mGarbageCan.state == GarbageCan.State.ClosedConfirmed;
			}
		}

		/// <summary>
		/// Updates the spacer and then the can state to match the parking after the removal.
		/// </summary>
		public void RemoveImage( int iID )
		{
			mCardParking.RemoveImage(iID);
			UpdateSpacer();
			UpdateGarbageState();
		}

		public bool DiscardedItem( int iSelectedItem )
		{
			return mCardParking.ContainsCard(iSelectedItem);
		}
		public List<int> GetDiscarded()
		{
			return mCardParking.GetDiscardedIds();
		}

		public void ClearParking()
		{
			mCardParking.Clear();
		}

		/// <summary>
		/// The fade-out's Completed handler then sets the final opacity to zero and hides the area.
		/// </summary>
		public void Hide()
		{

			m_fadeOut.Begin();


		}

		/// <summary>
		/// The storyboard starts before the base Opacity is set to 0, and while it runs the
		/// animated value overrides that base. Visible is needed because a finished fade-out leaves
		/// the area Hidden.
		/// </summary>
		public void Show()
		{
			m_fadeIn.Begin();
			mPlayerArea.Opacity = 0;
			mPlayerArea.Visibility = System.Windows.Visibility.Visible;
		}

		public void SetNumOfTries( int NumOfTries )
		{
			mLifesLeft.Reset(NumOfTries);
		}
	
		public void LifeLost()
		{
			mLifesLeft.LifeLost();
		}

		public void LifeBack()
		{
			mLifesLeft.LifeWon();
		}

		/// <summary>
		/// Regrows the spacer to PanelSpacerSize after a delay of CardSweepTime seconds, without
		/// consulting the parking's column count.
		/// </summary>
		public void SweepCards()
		{
			mCardParking.SweepCards();
			if (HasSpacer)
				ResizeSpacer(Params.sParams.PanelSpacerSize, Params.sParams.CardSweepTime);
		}

		/// <summary>
		/// Maps the point into the well element's local space and accepts it within radius beyond
		/// each edge. For example, with a width of 100 and a radius of 10, any X from -10 to 110
		/// passes, so the zone is a square with sharp corners.
		/// </summary>
		public bool IsAtWell(Point panelPoint, double radius)
		{
			GeneralTransform transform = this.PlayersArea.TransformToVisual(mLocker.Element);
			Point ptAtWell = transform.Transform(panelPoint);

			if (ptAtWell.X < -radius)
				return false;
			if (ptAtWell.Y < -radius)
				return false;
			if (ptAtWell.X > mLocker.Element.Width + radius)
				return false;
			if (ptAtWell.Y > mLocker.Element.Height + radius)
				return false;
			return true;
		}

		public void OpenWell()
		{
			mLocker.SetBackground(Ext.BrushFromBitmap(Well.DropZoneResource));
		}

		/// <summary>
		/// When RequireImageConfirm is set, the can stays open but disabled until an ImageConfirmed
		/// event runs UpdateGarbageState.
		/// </summary>
		public void AddOthersCard(ImageCard card)
		{
			Parking.AddOthersCard(card);
			UpdateSpacer();
			if (Params.sParams.RequireImageConfirm)
				mGarbageCan.state = GarbageCan.State.OpenDisabled;
		}

		/// <summary>
		/// Leaves the can open but disabled if a card is still waiting for confirmation; otherwise
		/// it opens the can.
		/// </summary>
		public void AddOwnCard(ImageCard card)
		{
			Parking.AddOwnCard(card);
			UpdateSpacer();
			if ( mGarbageCan.state != GarbageCan.State.OpenDisabled)
				mGarbageCan.state = GarbageCan.State.OpenEnabled;
		}

		/// <summary>
		/// The spacer shrinks as the parking gains columns. With a PanelSpacerSize of 200, zero
		/// columns gives 200, one column gives 100, and two or more give MinimumSpacerSize.
		/// </summary>
		public void UpdateSpacer()
		{
			if (HasSpacer)
			{
				switch (mCardParking.ColumnsCount)
				{
					case 0:
						ResizeSpacer(Params.sParams.PanelSpacerSize, 0);
						break;
					case 1:
						ResizeSpacer(Params.sParams.PanelSpacerSize / 2, 0);
						break;
					default:
						ResizeSpacer(Params.sParams.MinimumSpacerSize, 0);
						break;
				}
			}
		}

		/// <summary>
		/// Changes of 1 unit or less are skipped, so repeated calls do not restart the animation.
		/// Otherwise the new target replaces any running resize, and delay is in seconds.
		/// </summary>
		private void ResizeSpacer( double newWidth, double delay )
		{
			if (Math.Abs(mSpacer.Width - newWidth) > 1)
			{
				mSpacerAnimation.BeginTime = TimeSpan.FromSeconds(delay);
				mSpacerAnimation.To = newWidth;
				mSpacerResize.Begin();
			}
		}

		/// <summary>
		/// Only blocks hit testing; the next SetState call turns it back on.
		/// </summary>
		public void Disable()
		{
			mMainPanel.IsHitTestVisible = false;
		}

        /// <summary>
        /// Passes the question on to the lives control.
        /// </summary>
        public bool HasAllLifes()
        {
            return mLifesLeft.HasAllLifes();
        }

	}
}
