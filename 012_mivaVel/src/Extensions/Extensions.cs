namespace mivaVel.Extensions
{
    using System;
    using System.IO;
    using System.Xml.Linq;
    using System.Linq;

    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Animation;
    using System.Timers;

    using mivaVel.Table.Utilities;

    /// <summary>
    /// Class that holds custom extension methods.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// A key-frame value with its time in milliseconds. The time can be shifted in place, but
        /// the value cannot be changed.
        /// </summary>
        public class KeyFramePair
        {
            private double fValue;
            private double fTimeMs;
            public double Value { get { return fValue; } }
            public double TimeMS { get { return fTimeMs; } }

            public KeyFramePair(double val, double timeMS)
            {
                fValue = val;
                fTimeMs = timeMS;
            }
            public KeyFramePair(KeyFramePair source)
            {
                fValue = source.Value;
                fTimeMs = source.TimeMS;
            }

            public void ShiftTime(double shift)
            {
                fTimeMs += shift;
            }
        }

        public static Brush BuildGradientBrush(Color color1, Color color2, double angle)
        {
            return new LinearGradientBrush(color1, color2, angle);
        }

        public static Transform IdentityTransform()
        {
            return Transform.Identity;
        }

        public static BitmapImage ToBitmapImage(this Uri uri)
        {
            // Outside unit tests, the Uri constructor starts asynchronous loading of the image.
            if (Utilities.IsUnitTestRunning)
            {
                //If we are unit testing, we need to return a BitmapImage whose
                //UriSource is null and whose decode sizes are not set.  Otherwise,
                //we will spin up an asynchronous thread which will cause our test
                //to return before we can verify that everything inside them went
                //as expected.
                return new BitmapImage();
            }
            else
            {
                return new BitmapImage(uri);
            }
        }

        public static void SetSource(this BitmapImage bitmapImage, byte[] streamSource)
        {
            bitmapImage.SetSource(new MemoryStream(streamSource));
        }

        /// <summary>
        /// Gets the framework element's width, no matter when the framework element's size is determined.  However,
        /// measurements of the size of the framework element are not guaranteed to be accurate, especially for UserControls.
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <returns>The maximum of the ActualWidth and DesiredSize of the framework element.</returns>
        public static double GetProbableWidth(this FrameworkElement frameworkElement)
        {
            // Measuring with infinite space asks for the element's natural size. ActualWidth is
            // still zero before the first layout pass, so the larger of the two values is used.
            frameworkElement.Measure(new Size(Double.PositiveInfinity,
                                               Double.PositiveInfinity));

            return Math.Max(frameworkElement.ActualWidth,
                            frameworkElement.DesiredSize.Width);
        }

        /// <summary>
        /// Gets the framework element's height, no matter when the framework element's size is determined.  However,
        /// measurements of the size of the framework element are not guaranteed to be accurate, especially for UserControls.
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <returns>The maximum of the ActualHeight and DesiredSize of the framework element.</returns>
        public static double GetProbableHeight(this FrameworkElement frameworkElement)
        {
            frameworkElement.Measure(new Size(Double.PositiveInfinity,
                                               Double.PositiveInfinity));

            return Math.Max(frameworkElement.ActualHeight,
                            frameworkElement.DesiredSize.Height);
        }

        /// <summary>
        /// Builds a bounding rect based on the probable width and height of this FrameworkElement.
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <returns>A Rect with the same width and height as the probable width and height of the framework element.  
        /// The Rect always has a top left corner at (0, 0).</returns>
        public static Rect GetBoundingRect(this FrameworkElement frameworkElement)
        {
            return new Rect(new Point(0,
                                      0),
                            new Size(frameworkElement.GetProbableWidth(),
                                     frameworkElement.GetProbableHeight()));
        }

        public static double NextDouble(this Random random, double range)
        {
            // Returns a value in [0, range); a negative range gives a value in (range, 0].
            return random.NextDouble() * range;
        }

        /// <summary>
        /// Builds an image brush with the required image as its source.
        /// </summary>
        /// <param name="bmp">Content of the image that the brush will wrap.</param>
        /// <returns>Brush based on the specified image.</returns>
        public static Brush BrushFromBitmap(this byte[] bmp)
        {
            BitmapImage bmpImage = new BitmapImage();
            bmpImage.SetSource(bmp);

            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = bmpImage;

            return imageBrush;
        }

        /// <summary>
        /// Builds an image brush with the required image as its source.
        /// </summary>
        /// <param name="uri">URI of the image that the brush will wrap.</param>
        /// <returns>Brush based on the specified image.</returns>
        public static Brush BrushFromBitmap(this Uri uri)
        {
            BitmapImage bmp = new BitmapImage(uri);

            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = bmp;

            return imageBrush;
        }

        /// <summary>
        /// Create an image brush from a bitmap image source.
        /// </summary>
        /// <param name="bmpImage"></param>
        /// <returns>Brush based on the specified image.</returns>
        public static Brush BrushFromBitmap(this ImageSource bmpImage)
        {
            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = bmpImage;

            return imageBrush;
        }

        /// <summary>
        /// Builds an image brush with the required uri as its source and stretches it to fill.
        /// </summary>
        /// <param name="uri">URI of the image that the ImageBrush will wrap.</param>
        /// <returns>ImageBrush with source set to the uri an which stretches to fill its container.</returns>
        public static ImageBrush CreateImageBrush(this Uri uri)
        {
            BitmapImage bmp = new BitmapImage(uri);

            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = bmp;
            imageBrush.Stretch = Stretch.Fill;

            return imageBrush;
        }

        /// <summary>
        /// T decides the interpolation type, for example linear or discrete. Times are taken as
        /// offsets from the start of the animation.
        /// </summary>
        public static void BuildFrames<T>(this DoubleKeyFrameCollection frames, KeyFramePair[] keys) where T : DoubleKeyFrame, new()
        {
            foreach (KeyFramePair p in keys)
            {
                T k = new T();
                k.Value = p.Value;
                k.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(p.TimeMS));
                frames.Add(k);
            }
        }

        /// <summary>
        /// This method will take a sequence of key frame pairs, and if one or more of the times are negative, will
        /// timewarp the sequence so the final sequence begins at time 0, interpolates to the smallest positive time, continues
        /// forward to the length of the sequence, then closes back at time 0.
        /// </summary>
        /// <param name="keys">sequence of key frame pairs to interpolate</param>
        /// <returns>An interpolated sequence with timewarp applied.</returns>
        public static KeyFramePair[] TimeWarp(KeyFramePair[] keys)
        {
            // keys must be sorted by time and non-empty; if the first time is not negative, the
            // same array is returned unchanged.
            if (keys[0].TimeMS >= 0)
            {
                return keys;
            }
            double fLen = keys.Last().TimeMS - keys.First().TimeMS;
            KeyFramePair[] outseq = new KeyFramePair[keys.Length + 1];
            int indnonneg = -1;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i].TimeMS >= 0)
                {
                    indnonneg = i;
                    break;
                }
            }
            if (-1 == indnonneg)
            {
                // Null when every time is negative, so callers must check for it.
                return null;
            }

            //grab the interpolated value.
            double valueDelta = keys[indnonneg].Value - keys[indnonneg - 1].Value;
            double timeDelta = keys[indnonneg].TimeMS - keys[indnonneg - 1].TimeMS;
            // This works because keys[indnonneg - 1] is negative and keys[indnonneg] is not.
            // Example: keys (-100, 0) and (100, 10) give a length of 200 and a ratio of 1 -
            // 100/200 = 0.5, so the value at time 0 is 5.
            double dRatio = 1 - ((keys[indnonneg].TimeMS) / (timeDelta));
            double intVal = keys[indnonneg - 1].Value + (valueDelta * dRatio);

            outseq[0] = new KeyFramePair(intVal, 0);
            int indCounter = 1;

            //add the remaining positive values.
            for (int i = indnonneg; i < keys.Length - 1; i++)
            {
                outseq[indCounter] = new KeyFramePair(keys[i]);
                indCounter++;
            }

            //add the remaining negative values.
            for (int i = 0; i < indnonneg; i++)
            {
                // Negative keys are moved forward by the full length so they play after the
                // positive part.
                outseq[indCounter] = new KeyFramePair(keys[i].Value, keys[i].TimeMS + fLen);
                indCounter++;
            }

            //Add the final value.
            outseq[outseq.Length - 1] = new KeyFramePair(outseq[0].Value, fLen);

            return outseq;
        }

        public static Storyboard BuildFadeInStoryboard(this double timeS, DependencyObject target, EventHandler completed)
        {
            Storyboard storyboard = new Storyboard();

            DoubleAnimation fadeAnim = new DoubleAnimation();
            fadeAnim.From = 0;
            fadeAnim.To = 1;
            fadeAnim.Duration = new Duration(TimeSpan.FromSeconds(timeS));
            Storyboard.SetTarget(fadeAnim, target);
            Storyboard.SetTargetProperty(fadeAnim, new PropertyPath("Opacity"));

            storyboard.Children.Add(fadeAnim);
            // completed must not be null, because its Invoke method is bound here.
            storyboard.Completed += new EventHandler(completed.Invoke);

            return storyboard;
        }

        public static Storyboard BuildFadeOutStoryboard(this double timeS, DependencyObject target, EventHandler completed)
        {
            Storyboard storyboard = new Storyboard();
            DoubleAnimation fadeAnim = new DoubleAnimation();
            fadeAnim.From = 1;
            fadeAnim.To = 0;
            fadeAnim.Duration = new Duration(TimeSpan.FromSeconds(timeS));
            Storyboard.SetTarget(fadeAnim, target);
            Storyboard.SetTargetProperty(fadeAnim, new PropertyPath("Opacity"));
            storyboard.Children.Add(fadeAnim);
            storyboard.Completed += new EventHandler(completed.Invoke);

            return storyboard;
        }

        public static double Rad2Deg(this double fAngleRadian)
        {
            return fAngleRadian * 180 / Math.PI;
        }

        public static double Deg2Rad(double fAngleDegree)
        {
            return fAngleDegree * Math.PI / 180;
        }

        /// <summary>
        /// Treats the rect as grown by radius on every side; a negative radius shrinks it.
        /// </summary>
        public static bool Contains(this Rect rect, Point point, double radius)
        {
            if (point.X < rect.Left - radius)
                return false;
            if (point.X > rect.Right + radius)
                return false;
            if (point.Y < rect.Top - radius)
                return false;
            if (point.Y > rect.Bottom + radius)
                return false;
            return true;
        }
        /// <summary>
        /// point is in the element's own coordinates, with (0,0) at its top-left corner.
        /// </summary>
        public static bool Contains(this FrameworkElement element, Point point, double radius)
        {
            if (point.X < -radius)
                return false;
            if (point.Y < -radius)
                return false;
            if (point.X > element.ActualWidth + radius)
                return false;
            if (point.Y > element.ActualHeight + radius)
                return false;
            return true;
        }
        public static double Length(this Point point)
        {
            return Math.Sqrt(point.X * point.X + point.Y * point.Y);
        }
        public static Point Normalize(this Point point, double epsilon)
        {
            double l = Length(point);
            // Vectors shorter than epsilon become (0,0) to avoid dividing by a near-zero length.
            if (l < epsilon)
                return new Point(0, 0);
            return new Point(point.X / l, point.Y / l);
        }
        public static double Distance(this Point point, Point other)
        {
            Point displacement = new Point(point.X - other.X, point.Y - other.Y);
            return Length(displacement);
        }


        /// <summary>
        /// placement is a fraction of masterSize; for example Left 0.25 on a width of 800 puts the
        /// element at x = 200. It only affects position when the parent is a Canvas.
        /// </summary>
        public static void Place(this FrameworkElement element, Rect placement, Size masterSize)
        {
            Canvas.SetLeft(element, masterSize.Width * placement.Left);
            Canvas.SetTop(element, masterSize.Height * placement.Top);
            element.Width = masterSize.Width * placement.Width;
            element.Height = masterSize.Height * placement.Height;
        }

        public static double AngleBetween(Point line1, Point line2)
        {
            // A zero-length vector normalizes to (0,0), which makes the dot product 0 and the
            // returned angle π/2.
            Point vector1 = Normalize(line1, 0.001);
            Point vector2 = Normalize(line2, 0.001);

            double dotproduct = vector1.X * vector2.X + vector1.Y * vector2.Y;
            // Result in radians within [0, π]. Rounding can push the dot product just outside [-1,
            // 1], so it is clamped to that range before Acos.
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, dotproduct)));
        }

        public static bool SetBackground(this Control control, Uri uri)
        {
            try
            {
                // BitmapImage throws here when the Uri cannot be resolved, and that is reported as
                // false.
                control.Background = BrushFromBitmap(uri);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static bool ContainsRTLChars(this string s)
        {
            System.Text.RegularExpressions.Regex rtlRegEx = new System.Text.RegularExpressions.Regex(
                @"\p{IsArabic}|\p{IsHebrew}|\p{IsSyriac}|\p{IsThaana}");

            // Match.Empty is the shared instance returned when there is no match, so this is true
            // when at least one character from these scripts appears.
            return (rtlRegEx.Match(s) != System.Text.RegularExpressions.Match.Empty);


        }
    }
}
