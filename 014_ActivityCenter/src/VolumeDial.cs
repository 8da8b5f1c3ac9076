using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using mivaVel;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Resources;

namespace ActivityCenter
{
    public partial class VolumeDial : UserControl
    {
        #region Fields

        /// <summary>
        /// Number of tick marks around the dial; a full dial lights all 33 of them.
        /// </summary>
        private const int MaxNumIndicators = 33;
        /// <summary>
        /// Rotation of the first tick in degrees; tick i sits at i * 10 + this, so the ticks span
        /// -164 to 156 degrees.
        /// </summary>
        private const double OffsetRotation = -164;
        /// <summary>
        /// Added to the knob's rotation to turn it into a dial angle, where 0 means no ticks lit; a
        /// knob rotation of -170 maps to -360, which normalizes to 0.
        /// </summary>
        private const double OffsetAngle = -190;
        /// <summary>
        /// Dial angle that maps to full scale; angles up to MaxAngle + 6 are still accepted.
        /// </summary>
        private const double MaxAngle = 330;

        private mivaVel.Controls.DraggableImage m_dialKnob;
        private Ellipse m_backgroundEllipse = new Ellipse();
        private Ellipse m_outerDialEllipse = new Ellipse();
        private Ellipse m_innerDialEllipse = new Ellipse();
        private Rectangle m_dialRectangle = new Rectangle();
        /// <summary>
        /// Holds only what the Value setter was given; touch moves report through ValueChanged and
        /// leave this unchanged.
        /// </summary>
        private double m_dValue;
        private bool m_bMute = false;
        /// <summary>
        /// Centre of the mute button in this control's coordinates; a touch released within 20
        /// units of it counts as a mute click.
        /// </summary>
        private Point m_muteHitPoint = new Point(87, 134);
        private Grid m_dialGrid = new Grid();
        /// <summary>
        /// Last knob rotation that mapped into the valid range; the knob snaps back to it when it
        /// is turned past either end.
        /// </summary>
        private double m_dPrevValidAngle = -1;
        /// <summary>
        /// Number of ticks currently lit, stored as a double; the starting -1 makes the first valid
        /// update always repaint and raise ValueChanged.
        /// </summary>
        private double m_iPrevNumIndicators = -1;
        private List<Path> m_indicators = new List<Path>();

        //added for the new volume dial where the indicators dim out when muted
        private Color m_volumeTrackColor = new Color();
        /// <summary>
        /// The ellipse swaps between these two brushes when Mute changes.
        /// </summary>
        private ImageBrush m_unmutedBackgroundBrush = new ImageBrush();
        private ImageBrush m_mutedBackgroundBrush = new ImageBrush();


        #endregion

        #region RoutedEvents

        /// <summary>
        /// Direct routing, so only handlers attached to this control receive these events.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Direct, typeof(RoutedPropertyChangedEventHandler<double>), typeof(VolumeDial));
        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }
        public static readonly RoutedEvent ValueChangeGestureCompletedEvent = EventManager.RegisterRoutedEvent("ValueChangeGestureCompleted", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(VolumeDial));
        public event RoutedEventHandler ValueChangeGestureCompleted
        {
            add { this.AddHandler(ValueChangeGestureCompletedEvent, value); }
            remove { this.RemoveHandler(ValueChangeGestureCompletedEvent, value); }
        }
        public static readonly RoutedEvent MuteClickedEvent = EventManager.RegisterRoutedEvent("MuteClicked", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(VolumeDial));
        public event RoutedEventHandler MuteClicked
        {
            add { this.AddHandler(MuteClickedEvent, value); }
            remove { this.RemoveHandler(MuteClickedEvent, value); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Builds the knob's visuals, the ring of tick marks and the background brushes; the dial
        /// starts unmuted with no ticks lit.
        /// </summary>
        public VolumeDial()
        {
            InitializeComponent();

            m_iconLabel.Text = StringLibrary.Volume;
            m_backgroundEllipse.Fill = Brushes.Gray;
            m_backgroundEllipse.Width = 120;
            m_backgroundEllipse.Height = 120;
            m_outerDialEllipse.Fill = Brushes.LightGray;
            m_outerDialEllipse.Margin = new Thickness(20);
            m_innerDialEllipse.Fill = Brushes.DarkGray;
            m_innerDialEllipse.Margin = new Thickness(35);
            m_dialRectangle.Width = 8;
            m_dialRectangle.Height = 15;
            m_dialRectangle.RadiusX = 3;
            m_dialRectangle.RadiusY = 3;
            m_dialRectangle.VerticalAlignment = VerticalAlignment.Top;
            m_dialRectangle.Margin = new Thickness(22);
            m_dialRectangle.Fill = Brushes.DarkGray;
            // These three shapes form the knob's face; as the knob's Child they rotate together
            // with it.
            m_dialGrid.Children.Add(m_outerDialEllipse);
            m_dialGrid.Children.Add(m_dialRectangle);
            m_dialGrid.Children.Add(m_innerDialEllipse);

			mask.ImageSource = new BitmapImage(ImageLibrary.Controls.RoundImageButton.Mask);


            BitmapImage dialKnobImg = new BitmapImage(ActivityCenter.Resources.ImageLibrary.TeacherButtons.Volume.Knob);
			ImageBrush dialKnobImgBrush = new ImageBrush();
			dialKnobImgBrush.ImageSource = dialKnobImg;
            // The knob is sized to the background ellipse and starts at -170, the rotation that
            // maps to a dial angle of 0.
            m_dialKnob = new DraggableImage(new Point(0, 0), new Size(m_backgroundEllipse.Width, m_backgroundEllipse.Height), -170, dialKnobImg, false, 1, 1);
            // Only rotation around the centre stays enabled, so touch input can turn the knob but
            // not move, scale or flick it.
            m_dialKnob.IsRSTEnabled = false;
            m_dialKnob.IsRNTEnabled = false;
            m_dialKnob.IsTranslateEnabled = false;
            m_dialKnob.IsScaleEnabled = false;
            m_dialKnob.IsRotateAroundCenterEnabled = true;
            m_dialKnob.IsFlickEnabled = false;
            m_dialKnob.Child = m_dialGrid;
            // Matches the starting rotation passed to the knob, so a turn past either end before
            // any valid move snaps back to the zero position.
            m_dPrevValidAngle = -170;
            m_dialKnob.TouchUp += new TouchContactEventHandler(OnDialTouchUp);
            m_dialKnob.TouchMove += new TouchContactEventHandler(OnDialTouchMove);


            // Children are added background first, then ticks, then the knob, so the knob is drawn
            // above the ticks.
            MainGrid.Children.Add(m_backgroundEllipse);
            for (int i = 0; i < MaxNumIndicators; i++)
            {
                Path p = new Path();
                PathGeometry pg = new PathGeometry();
                PathFigure pf = new PathFigure();
                PolyLineSegment pls = new PolyLineSegment();

                // A closed quadrilateral 7 wide and 15 tall, narrowing from its top edge to its
                // bottom edge.
                pf.StartPoint = new Point(0, 0);
                pf.IsClosed = true;
                pf.IsFilled = true;
                pls.Points.Add(new Point(1, 15));
                pls.Points.Add(new Point(6, 15));
                pls.Points.Add(new Point(7, 0));
                pf.Segments.Add(pls);
                pg.Figures.Add(pf);
                p.Data = pg;
                p.Fill = Brushes.White;

                TransformGroup tg = new TransformGroup();
                // Each tick is moved to the top centre of MainGrid, then rotated about the grid's
                // centre; TransformGroup applies its children in the order they were added.
                RotateTransform rt = new RotateTransform(i * 10 + OffsetRotation, MainGrid.Width / 2, MainGrid.Height / 2);
                TranslateTransform tt = new TranslateTransform(MainGrid.Width / 2, 3);
                tg.Children.Add(tt);
                tg.Children.Add(rt);
                p.RenderTransform = tg;
                
                m_indicators.Add(p);
                MainGrid.Children.Add(p);
            }
            MainGrid.Children.Add(m_dialKnob);

            //color used for the dim indicators
            m_volumeTrackColor.R = (byte)202;
            // Translucent tint (alpha 180) used to fill ticks that are not lit.
            m_volumeTrackColor.G = (byte)158;
            m_volumeTrackColor.B = (byte)202;
            m_volumeTrackColor.A = (byte)180;

            //background images
            BitmapImage unmutedBackgroundImage = new BitmapImage( ActivityCenter.Resources.ImageLibrary.TeacherButtons.Volume.NormalBackground);
            m_unmutedBackgroundBrush.ImageSource = unmutedBackgroundImage;
            BitmapImage mutedBackgroundImage = new BitmapImage( ActivityCenter.Resources.ImageLibrary.TeacherButtons.Volume.MutedBackground);
            m_mutedBackgroundBrush.ImageSource = mutedBackgroundImage;

            //set initial background 
            m_backgroundEllipse.Fill = m_unmutedBackgroundBrush;
        }

        #endregion

        #region Getters/Setters

        public string Text
        {
            get
            {
                return m_iconLabel.Text;
            }
            set
            {
                m_iconLabel.Text = value;
            }
        }
        #endregion

        #region DerivedEvents

        /// <summary>
        /// Straight-line distance between two points, used for the mute hit test.
        /// </summary>
        private double GetDistance(Point pt1, Point pt2)
        {
            return Math.Sqrt((pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y));
        }

        /// <summary>
        /// Maps the knob's rotation to a dial angle, lights that many ticks and raises ValueChanged
        /// with tick-count fractions. For example, a rotation of 0 gives 0 - 190 = -190, plus 360 =
        /// 170, and (170 / 330) * 33 truncates to 17 ticks, so the new value is 17/33.
        /// </summary>
        private void OnDialTouchMove(object sender, TouchContactEventArgs e)
        {
            double dAngle = m_dialKnob.RotateTransform.Angle + OffsetAngle;

            // Keeps only the fractional part of a full turn, with its sign kept; -550 becomes -190
            // here and 170 after the next step.
            if (Math.Abs(dAngle) > 360)
                dAngle = (dAngle / 360 - (int)(dAngle / 360)) * 360;

            if (dAngle < 0)
                dAngle += 360;

            // A band of 6 degrees past MaxAngle still counts, and (336 / 330) * 33 truncates to
            // 33, so a small overshoot reads as full volume.
            if (dAngle >= 0 && dAngle <= MaxAngle + 6)
            {
                int iNumIndicators = (int)((dAngle / MaxAngle) * MaxNumIndicators);
                // Repaints and raises the event only when the lit count changes, not on every
                // touch move.
                if (iNumIndicators != m_iPrevNumIndicators)
                {
                    for (int i = 0; i < m_indicators.Count; i++)
                    {
                        if (i < iNumIndicators)
                            m_indicators[i].Fill = Brushes.White;
                        else //added for dim indicators
                            m_indicators[i].Fill = new SolidColorBrush(m_volumeTrackColor);
                    }
                    // Records the raw knob rotation, not the dial angle, because this is what gets
                    // written back to the knob.
                    m_dPrevValidAngle = m_dialKnob.RotateTransform.Angle;
                    double oldValue = (double)m_iPrevNumIndicators / MaxNumIndicators;
                    m_iPrevNumIndicators = iNumIndicators;
                    double dNewValue = (double)iNumIndicators / MaxNumIndicators;
            
                    RoutedPropertyChangedEventArgs<double> newEventArgs = new RoutedPropertyChangedEventArgs<double>(oldValue, dNewValue, ValueChangedEvent);
                    RaiseEvent(newEventArgs);
                }
            }
            else
            {
                // Out of range, for example a dial angle between 336 and 360; the knob is put back
                // at its last valid rotation.
                m_dialKnob.RotateTransform.Angle = m_dPrevValidAngle;
            }
        }

        /// <summary>
        /// When a touch lifts and the knob has at most one captured contact, raises either
        /// MuteClicked or ValueChangeGestureCompleted.
        /// </summary>
        private void OnDialTouchUp(object sender, TouchContactEventArgs e)
        {
            if (m_dialKnob.CapturedTouchContacts.Count <= 1)
            {
                // PointFromScreen converts the touch's screen position into this control's
                // coordinates, where m_muteHitPoint is defined.
                double dDistance = GetDistance(this.PointFromScreen(e.TouchContact.Position), m_muteHitPoint);
                if (dDistance < 20)
                {
                    RoutedEventArgs newEventArgs = new RoutedEventArgs(MuteClickedEvent);
                    RaiseEvent(newEventArgs);
                }
                else
                {
                    RoutedEventArgs newEventArgs = new RoutedEventArgs(ValueChangeGestureCompletedEvent);
                    RaiseEvent(newEventArgs);
                }
            }
        }
        #endregion

        #region Getters/Setters

        /// <summary>
        /// Setting a new value recolors only the currently lit ticks, dark gray when muted and
        /// white when not, and swaps the background brush; the unlit tinted ticks stay as they are.
        /// </summary>
        public bool Mute
        {
            get
            {
                return m_bMute;
            }
            set
            {
                // Setting the same value again does nothing.
                if (m_bMute != value)
                {
                    m_bMute = value;
                    if (m_bMute)
                    {
                        for (int i = 0; i < m_indicators.Count; i++)
                        {
                            if (i < m_iPrevNumIndicators)
                                m_indicators[i].Fill = Brushes.DarkGray;
                        }
                        m_backgroundEllipse.Fill = m_mutedBackgroundBrush;
                    }
                    else
                    {
                        for (int i = 0; i < m_indicators.Count; i++)
                        {
                            if (i < m_iPrevNumIndicators)
                                m_indicators[i].Fill = Brushes.White;
                        }
                        m_backgroundEllipse.Fill = m_unmutedBackgroundBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Takes a fraction where 0 is empty and 1 is full, and turns the knob to match.
        /// </summary>
        public double Value
        {
            get
            {
                return m_dValue;
            }
            set
            {
                m_dValue = value;
                double dAngle = m_dValue * MaxAngle;
  
                // Knob rotation is the dial angle - 360 + 190; for 0.5 the angle is 165 and the
                // rotation is -5, which the touch handler maps back to 165.
                m_dialKnob.RotateTransform.Angle = dAngle - 360 - OffsetAngle;

                // Values above about 1.018 (336 / 330) or below 0 leave the ticks unchanged and
                // put the knob back at its last valid rotation, though m_dValue keeps the value
                // given.
                if (dAngle >= 0 && dAngle <= MaxAngle + 6)
                {
                    // Rounds up, while the touch handler truncates; 0.5 gives 16.5, which rounds
                    // up to 17 ticks.
                    int iNumIndicators = (int)Math.Ceiling((dAngle / MaxAngle) * MaxNumIndicators);
                    if (iNumIndicators != m_iPrevNumIndicators)
                    {
                        for (int i = 0; i < m_indicators.Count; i++)
                        {
                            if (i < iNumIndicators)
                                m_indicators[i].Fill = Brushes.White;
                            else //added for dim indicators
                                m_indicators[i].Fill = new SolidColorBrush(m_volumeTrackColor);
                        }
                        m_dPrevValidAngle = m_dialKnob.RotateTransform.Angle;
                        double oldValue = (double)m_iPrevNumIndicators / MaxNumIndicators;
                        m_iPrevNumIndicators = iNumIndicators;
                        double dNewValue = (double)iNumIndicators / MaxNumIndicators;
                        RoutedPropertyChangedEventArgs<double> newEventArgs = new RoutedPropertyChangedEventArgs<double>(oldValue, dNewValue, ValueChangedEvent);
                        RaiseEvent(newEventArgs);
                    }
                }
                else
                {
                    m_dialKnob.RotateTransform.Angle = m_dPrevValidAngle;
                }
            }
        }

        /// <summary>
        /// Resets the label to the localized volume string, replacing any value set through Text.
        /// </summary>
        public void ApplyTranslation()
        {
            m_iconLabel.Text = StringLibrary.Volume;
        }

        #endregion
    }
}
