namespace mivaVel.Extensions
{
	using System;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Shapes;
	using System.Windows.Interop;
	
	using Drawing = System.Drawing;
	using Forms = System.Windows.Forms;

	/// <summary>
	/// Additional functionality that uses WPF namespaces.
	/// </summary>
	public static class ExtensionsWPF
	{
		/// <summary>
		/// Sampling step in device-independent units for the hit-test grid in Intersects; with 32,
		/// a 320 by 320 overlap is probed at 10 by 10 = 100 points.
		/// </summary>
		private const int DefaultIntersectPixelAccuracy = 32;

		/// <summary>
		/// Loads bitmap from a stream.
		/// </summary>
		/// <param name="bitmapImage"></param>
		/// <param name="streamSource"></param>
		public static void SetSource(this BitmapImage bitmapImage, System.IO.Stream streamSource)
		{
			bitmapImage.BeginInit();
			bitmapImage.StreamSource = streamSource;
			bitmapImage.EndInit();
		}

		/// <summary>
		/// Shared by every SetSource overload that writes a temporary file, so each call gets a new
		/// name (Media0, Media1, ...) and never overwrites a file a MediaElement may still be
		/// playing. It is not thread-synchronised.
		/// </summary>
		private static int m_mediaElementFileIndex = 0;

		/// <summary>
		/// Loads the media from a byte array (MP3)
		/// </summary>
		/// <param name="mediaElement"></param>
		/// <param name="streamSource"></param>
		public static void SetSource(this MediaElement mediaElement, byte[] streamSource)
		{
			// The byte array is assumed to hold MP3 data; the suffix is what lets the player pick
			// a decoder from the file name.
			SetSource(mediaElement, streamSource, ".mp3");
		}

		public static void SetSource(this MediaElement mediaElement, Uri uri, string fileSuffix)
		{
			// The resource is copied to a real file because MediaElement plays from a Uri on disk
			// rather than from a stream. TEMP must be set, or the path starts with the bare
			// backslash.
			string sFileName = Environment.GetEnvironmentVariable("TEMP") + @"\Media" + m_mediaElementFileIndex++ + fileSuffix;

			var binaryData = new byte[1024];
			using (var outputStream = new FileStream(sFileName, FileMode.Create))
			{
				var resourceStream = Application.GetResourceStream(uri).Stream;
				int bytesRead = 0;

				do
				{
					// The loop ends on the first read shorter than the buffer, so a stream that
					// returns a short read before its end leaves the file truncated.
					bytesRead = resourceStream.Read(binaryData, 0, 1024);

					if (bytesRead > 0)
						outputStream.Write(binaryData, 0, bytesRead);

				}
				while (bytesRead == 1024);
			}

			mediaElement.Source = new Uri(sFileName,
			                              UriKind.Absolute);
		}

		public static void SetSource(this MediaElement mediaElement, byte[] streamSource, string fileSuffix)
		{
			// Same naming scheme as the Uri overload; the counter increments even if the write
			// below throws.
			string sFileName = Environment.GetEnvironmentVariable("TEMP") + @"\Media" + m_mediaElementFileIndex++ + fileSuffix;

			FileStream stream = new FileStream(sFileName, FileMode.Create);
			stream.Write(streamSource, 0, streamSource.Length);
			stream.Close();

			mediaElement.Source = new Uri(sFileName,
			                              UriKind.Absolute);
		}

		/// <summary>
		/// Convenience method to set the playback state of the underlying WPF MediaPlayer by setting
		/// LoadedBehavior to Manual or Play.
		/// </summary>
		/// <param name="mediaElement"></param>
		/// <param name="manualPlayback"></param>
		public static void SetManualPlayback(this MediaElement mediaElement, bool manualPlayback)
		{
			if (manualPlayback)
			{
				mediaElement.LoadedBehavior = MediaState.Manual;
			}
			else
			{
				mediaElement.LoadedBehavior = MediaState.Play;
			}
		}

		/// <summary>
		/// Observes bounding rect of the framework element in order to take the bitmap of the element.  
		/// </summary>
		/// <param name="frameworkElement">Framework element which observed bitmap would be taken.</param>
		/// <returns>Capture of the framework element.</returns>
		public static BitmapSource GetBitmap(this FrameworkElement frameworkElement)
		{
			// Measure then Arrange at the probable size gives the element a layout even when it
			// has never been shown, which RenderTargetBitmap needs to draw anything.
			Size size = new Size(frameworkElement.GetProbableWidth(),
								 frameworkElement.GetProbableHeight());

			frameworkElement.Measure(size);
			frameworkElement.Arrange(new Rect(size));

			// 96 DPI keeps one pixel per device-independent unit; the size is truncated, so a
			// width of 99.7 yields a 99-pixel-wide bitmap.
			RenderTargetBitmap bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Default);
			bitmap.Render(frameworkElement);

			return bitmap;
		}

        /// <summary>
        /// Observes requested size and positions the element within the boundries of size. Designed for avatar creation.
        /// </summary>
        /// <param name="frameworkElement">Framework element which observed bitmap would be taken.</param>
        /// <param name="width">Width of the observed avatar.</param>
        /// <param name="height">Height of the observed avatar.</param>
        /// <returns>Capture of the framework element.</returns>
        public static BitmapSource GetBitmap(this FrameworkElement frameworkElement, int width, int height)
        {
            Size size = new Size(width, height);

            // The element is laid out at exactly the requested size, so content that wants more
            // room is clipped rather than scaled.
            frameworkElement.Measure(size);
            frameworkElement.Arrange(new Rect(size));

            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            bitmap.Render(frameworkElement);

            return bitmap;
        }

        /// <summary>
        /// Same as the other overloaded <see cref="GetBitmap"/> method except
        /// that this one wraps the framework element in a Grid and renders
        /// the Grid in the Pbgra32 pixel format.
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static BitmapSource GetBitmap(this FrameworkElement frameworkElement, int width, int height, Transform transform)
        {
            Size size = new Size(width, height);

            frameworkElement.RenderTransform = transform;
            frameworkElement.Measure(size);
            frameworkElement.Arrange(new Rect(size));

            // Create a parent grid to wrap the element.
            Grid parentGrid = new Grid();
            // Adding to the Grid throws if the element already has a logical or visual parent. The
            // transform argument is applied as the element's RenderTransform above.
            parentGrid.Children.Add(frameworkElement);

            // Pbgra32 keeps the alpha channel, so transparent areas stay transparent in the
            // capture.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(parentGrid);
            parentGrid.Children.Remove(frameworkElement);

            return bitmap;
        }

		/// <summary>
		/// Use it when an ImageBrush would not introduce a seam into the UIElement.
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="obj"></param>
		/// <param name="size"></param>
		public static void SetFill(this Rectangle rect, Object obj, Size size)
		{
			// The image is drawn into an off-screen canvas of the target size and captured as a
			// single bitmap, so the final brush holds one flat image of exactly that size.
			Canvas canvas = new Canvas();

			ImageBrush imageBrush = new ImageBrush();

			BitmapImage bitmapImage = new BitmapImage();
			// obj must be a byte array of encoded image data; any other type throws
			// InvalidCastException.
			bitmapImage.SetSource((byte[])obj);

			imageBrush.ImageSource = bitmapImage;

			canvas.Width = size.Width;
			canvas.Height = size.Height;

			Rectangle rect2 = new Rectangle();
			rect2.Fill = imageBrush;
			rect2.Width = canvas.Width;
			rect2.Height = canvas.Height;

			canvas.Children.Add(rect2);

			ImageBrush imageBrush2 = new ImageBrush();
			imageBrush2.ImageSource = canvas.GetBitmap((int)size.Width, (int)size.Height);

			rect.Fill = imageBrush2;

			rect.Width = size.Width;
			rect.Height = size.Height;
		}

		/// <summary>
		/// Checks whether thisFrameworkElement intersects with otherFrameworkElement. 
		/// </summary>
		/// <param name="thisFrameworkElement">Framework element which observes whether it intersects otherFrameworkElement.</param>
		/// <param name="otherFrameworkElement">Framework element which is checked to see whether it intersects with thisFrameworkElement.</param>
		/// <returns>True if thisFrameworkElement intersects otherFrameworkElement, false otherwise..</returns>
		public static bool Intersects(this FrameworkElement thisFrameworkElement, FrameworkElement otherFrameworkElement)
		{
			return thisFrameworkElement.Intersects(otherFrameworkElement, 0);
		}

		/// <summary>
		/// Checks whether thisFrameworkElement intersects with otherFrameworkElement. 
		/// </summary>
		/// <param name="thisFrameworkElement">Framework element which observes whether it intersects otherFrameworkElement.</param>
		/// <param name="otherFrameworkElement">Framework element which is checked to see whether it intersects with thisFrameworkElement.</param>
		/// <param name="areaRatio">Ratio damned to intersect between painted and transparent areas inside the intersection area..</param>
		/// <returns>True if thisFrameworkElement intersects otherFrameworkElement, false otherwise..</returns>
		public static bool Intersects(this FrameworkElement thisFrameworkElement, FrameworkElement otherFrameworkElement, double areaRatio)
		{
			return thisFrameworkElement.Intersects(otherFrameworkElement, areaRatio, DefaultIntersectPixelAccuracy);
		}

		/// <summary>
		/// Checks whether thisFrameworkElement intersects with otherFrameworkElement. 
		/// </summary>
		/// <param name="thisFrameworkElement">Framework element which observes whether it intersects otherFrameworkElement.</param>
		/// <param name="otherFrameworkElement">Framework element which is checked to see whether it intersects with thisFrameworkElement.</param>
		/// <param name="areaRatio">Ratio damned to intersect between painted and transparent areas inside the intersection area.</param>
		/// <param name="pixelAccuracy">The length required to be considered for a coordinate on the screen.</param>
		/// <returns>true if thisFrameworkElement intersects otherFrameworkElement, false otherwise..</returns>
		public static bool Intersects(this FrameworkElement thisFrameworkElement, FrameworkElement otherFrameworkElement,
			double areaRatio, int pixelAccuracy)
		{
			// Only siblings can be compared: both elements must share the same UIElement parent,
			// otherwise the result is false without any hit testing.
			UIElement container = thisFrameworkElement.Parent as UIElement;
			UIElement secondContainer = otherFrameworkElement.Parent as UIElement;

			if (null == container || null == secondContainer)
			{
				return false;
			}

			if (container != secondContainer)
			{
				return false;
			}

			GeneralTransform transformThisToParent = thisFrameworkElement.TransformToVisual(container);
			GeneralTransform transformOtherToParent = otherFrameworkElement.TransformToVisual(secondContainer);

			// Bounding rects start at (0,0) in each element's own space and are mapped into the
			// shared parent's coordinates.
			Rect thisRect = transformThisToParent.TransformBounds(thisFrameworkElement.GetBoundingRect());
			Rect otherRect = transformOtherToParent.TransformBounds(otherFrameworkElement.GetBoundingRect());

			Rect testRect = thisRect;
			testRect.Intersect(otherRect);

			// Rect.Intersect turns the rect into Rect.Empty when the two do not overlap, which
			// short-circuits the pixel sampling.
			if (Rect.Empty == testRect)
			{
				return false;
			}

			// Only the intersection is sampled, so no point outside the overlap is probed against
			// the other element.
			Rect boundingRect = testRect;

			int collisionPixelCount = 0;
			Point point = new Point();
			for (int xIndex = (int)boundingRect.X; xIndex < (int)(boundingRect.X + boundingRect.Width); xIndex += pixelAccuracy)
			{
				for (int yIndex = (int)boundingRect.Y; yIndex < (int)(boundingRect.Y + boundingRect.Height); yIndex += pixelAccuracy)
				{
					point.X = xIndex;
					point.Y = yIndex;
					// Each grid point is moved from parent space into the other element's space
					// before hit testing it.
					point = container.TranslatePoint(point, otherFrameworkElement);
					HitTestResult result = VisualTreeHelper.HitTest(otherFrameworkElement, point);

					if (null != result)
					{
						// An areaRatio of 0 means any single painted sample is enough, so the scan
						// stops at the first hit.
						if (0 == areaRatio)
						{
							return true;
						}
						else
						{
							++collisionPixelCount;
						}
					}
				}
			}

			if (0 != areaRatio)
			{
				// Each hit stands for a pixelAccuracy by pixelAccuracy square. For example, 20
				// hits at accuracy 32 cover 20 × 1024 = 20480 units; against a 200 by 200
				// intersection (40000) that is a ratio of 0.512.
				double intersectionArea = boundingRect.Width * boundingRect.Height;

				if ((collisionPixelCount * pixelAccuracy * pixelAccuracy) / intersectionArea >= areaRatio)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks whether <paramref name="point"/> intersects with <paramref name="thisFrameworkElement"/>
		/// </summary>
		/// <param name="thisFrameworkElement">Framework element which observes whether it intersects <paramref name="point"/>.</param>
		/// <param name="root">Root visual element.</param>
		/// <param name="point">Point to check intersection.</param>
		/// <returns>True if thisFrameworkElement intersects <paramref name="point"/>, false otherwise.</returns>
		public static bool IntersectsPoint(this FrameworkElement thisFrameworkElement, FrameworkElement root, Point point)
		{
			// point is given in root's coordinates and is translated into this element's space for
			// the hit test.
			HitTestResult hitTestResult = VisualTreeHelper.HitTest(thisFrameworkElement, root.TranslatePoint(point, thisFrameworkElement));

			return null != hitTestResult;
		}

		/// <summary>
		/// GetHbitmap creates a GDI handle that the garbage collector never frees, so it has to be
		/// released explicitly.
		/// </summary>
		[DllImport("gdi32")]
		private static extern int DeleteObject(IntPtr o);

		/// <summary>
		/// Converts a GDI+ bitmap into a BitmapImage.
		/// </summary>
		/// <param name="bitmap"></param>
		/// <returns>BitmapImage</returns>
		public static BitmapImage BuildBitmapImage(this System.Drawing.Bitmap bitmap)
		{
			BitmapImage bitmapImage = new BitmapImage();
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// Saving as PNG keeps the alpha channel through the conversion.
				bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);

				bitmapImage.BeginInit();
				// The data is copied into a second stream, and with OnLoad the image decodes at
				// EndInit, so the using block can dispose the first stream safely.
				bitmapImage.StreamSource = new MemoryStream(memoryStream.ToArray());
				bitmapImage.CreateOptions = BitmapCreateOptions.None;
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.EndInit();
			}
			return bitmapImage;
		}

		/// <summary>
		/// Converts a GDI+ bitmap into a BitmapSource.
		/// </summary>
		/// <param name="bitmap"></param>
		/// <returns>BitmapSource</returns>
		public static BitmapSource BuildBitmapSource(this System.Drawing.Bitmap bitmap)
		{
			IntPtr ptr = bitmap.GetHbitmap();

			BitmapSource bitmapSource = null;

			try
			{
				bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
			}

			finally
			{
				// This runs in finally so the GDI handle is released even when the conversion
				// throws; otherwise every call would leak a handle.
				DeleteObject(ptr);
			}

			return bitmapSource;
		}

		/// <summary>
		/// Save the bitmap with the given encoder in a given file name.
		/// </summary>
		/// <param name="bitmap"></param>
		/// <param name="file"></param>
		/// <param name="encoder"></param>
		public static void SaveAsPNG(this BitmapSource bitmap, string file, BitmapEncoder encoder)
		{
			// Adds a frame to the encoder that was passed in. Since WPF encoders can only be saved
			// once, a new encoder is needed for each call.
			encoder.Frames.Add(BitmapFrame.Create(bitmap));

			using (FileStream stream = new FileStream(file, FileMode.Create))
			{
				encoder.Save(stream);
			}
		}

		/// <summary>
		/// Resize the bitmap to a given size.  If width and height are different from initial
		/// bitmap, Render method in the encoder will distort the final bitmap.
		/// </summary>
		/// <param name="bitmap"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns>RenderTargetBitmap</returns>
		public static RenderTargetBitmap Resize(this BitmapSource bitmap, int width, int height)
		{
			RenderTargetBitmap targetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
			Rect rect = new Rect(0, 0, width, height);

			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext dc = drawingVisual.RenderOpen())
			{
				// The source is stretched to the full target rect, so the aspect ratio is not
				// preserved.
				dc.DrawImage(bitmap, rect);
			}

			targetBitmap.Render(drawingVisual);

			return targetBitmap;
		}
	}
}
