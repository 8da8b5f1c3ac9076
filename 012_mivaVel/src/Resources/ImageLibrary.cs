/*
 * Builds URIs for the shared image resources, with nested classes mirroring the folders under
 * Images. Each nested class has a private GetResourceUri that adds its folder name and passes the
 * path up a level. For example, RoundImageButton.Mask becomes
 * ResourceHelper.GetSharedResourceUri("Images/Controls/RoundImageButton/colour_mask.png").
 * Properties compute their URI on each get. Borders.Array and Count are the exception: they are
 * set once, during the static initialization of Borders.
 */
using System;

namespace mivaVel.Resources
{
	public class ImageLibrary : ImageLibraryBase
	{
		private static Uri GetResourceUri(string resourcePath)
		{
			return ResourceHelper.GetSharedResourceUri("Images/" + resourcePath);
		}

		public static Uri CornerCloseButton
		{
			get { return GetResourceUri("corner_close_button.png"); }
		}

		public static Uri AccessBlocked
		{
			get { return GetResourceUri("access_blocked.png"); }
		}

		public class Input
		{
			private static Uri GetResourceUri(string resourcePath)
			{
				// Qualified with ImageLibrary because an unqualified call here would bind to this
				// method itself and recurse without end.
				return ImageLibrary.GetResourceUri("Input/" + resourcePath);
			}

			public static Uri Cursor1
			{
				get { return GetResourceUri("Cursor1.cur"); }
			}
		}

		public class Borders
		{
			private static Uri GetResourceUri(string resourcePath)
			{
				return ImageLibrary.GetResourceUri("Borders/" + resourcePath);
			}

			public static Uri Random
			{
				get
				{
					// Next(Count) yields 0 to Count-1, so with the eleven declared entries any
					// border from Blue to Yellow can be chosen.
					int randomInt = Table.TableManager.Random.Next(Count);
					return Array[randomInt];
				}
			}

			public static Uri Blue
			{
				get { return GetResourceUri("Blue_Border.png"); }
			}

			public static Uri Golden
			{
				get { return GetResourceUri("Goldenrod_Border.png"); }
			}

			public static Uri Green
			{
				get { return GetResourceUri("Green_Border.png"); }
			}

			public static Uri LightBlue
			{
				get { return GetResourceUri("Light_Blue_Border.png"); }
			}

			public static Uri LightGreen
			{
				get { return GetResourceUri("Light_Green_Border.png"); }
			}

			public static Uri Orange
			{
				get { return GetResourceUri("Orange_Border.png"); }
			}

			public static Uri Brown
			{
				get { return GetResourceUri("Sandy_Brown_Border.png"); }
			}

			public static Uri Seafoam
			{
				get { return GetResourceUri("Seafoam_Border.png"); }
			}

			public static Uri Turquoise
			{
				get { return GetResourceUri("Turquoise_Border.png"); }
			}

			public static Uri Violet
			{
				get { return GetResourceUri("Violet_Border.png"); }
			}

			public static Uri Yellow
			{
				get { return GetResourceUri("Yellow_Border.png"); }
			}

			/// <summary>
			/// These are fields, not properties: they are filled once, in declaration order, and
			/// stay public and writable.
			/// </summary>
			public static Uri[] Array = new Uri[] { Blue, Golden, Green, LightBlue, LightGreen, Orange, Brown, Seafoam, Turquoise, Violet, Yellow };
			/// <summary>
			/// Count must stay after Array, because static initializers run in text order; placed
			/// above Array it would read a null Array and fail type initialization.
			/// </summary>
			public static int Count = Array.Length;
		}

		public class Controls
		{
			private static Uri GetResourceUri(string resourcePath)
			{
				return ImageLibrary.GetResourceUri("Controls/" + resourcePath);
			}

			public class RoundImageButton
			{
				private static Uri GetResourceUri(string resourcePath)
				{
					// Qualifying with Controls builds paths under
					// Images/Controls/RoundImageButton, because the unqualified name would mean
					// this method.
					return ImageLibrary.Controls.GetResourceUri("RoundImageButton/" + resourcePath);
				}

				public static Uri Mask
				{
					get { return GetResourceUri("colour_mask.png"); }
				}

				public static Uri MaskDown
				{
					get { return GetResourceUri("colour_mask_down.png"); }
				}

				public static Uri GlassOverlay
				{
					get { return GetResourceUri("glass_overlay.png"); }
				}

				public static Uri GlassOverlayDown
				{
					get { return GetResourceUri("glass_overlay_down.png"); }
				}

				public static Uri OuterGlow
				{
					get { return GetResourceUri("outer_glow.png"); }
				}

				public static Uri OuterGlowDown
				{
					get { return GetResourceUri("outer_glow_down.png"); }
				}
			}

			public class Toolbar
			{
				private static Uri GetResourceUri(string resourcePath)
				{
					// Chained the same way, so Toolbar files resolve under
					// Images/Controls/Toolbar.
					return ImageLibrary.Controls.GetResourceUri("Toolbar/" + resourcePath);
				}

				public static Uri Background
				{
					get { return GetResourceUri("toolbar_background.png"); }
				}

				public static Uri Cap
				{
					get { return GetResourceUri("toolbar_cap.png"); }
				}

				public static Uri FullscreenIcon
				{
					get { return GetResourceUri("toolbar_fullscreen.png"); }
				}

				public static Uri NormalIcon
				{
					get { return GetResourceUri("toolbar_normal_screen.png"); }
				}

				public static Uri LeftArrow
				{
					get { return GetResourceUri("toolbar_left_arrow.png"); }
				}

				public static Uri RightArrow
				{
					get { return GetResourceUri("toolbar_right_arrow.png"); }
				}
			}
		}

		public class Backgrounds
		{
			private static Uri GetResourceUri(string resourcePath)
			{
				return ImageLibrary.GetResourceUri("Backgrounds/" + resourcePath);
			}

			public static Uri Green
			{
				get
				{
					// IsStandardAspectRatio comes from ImageLibraryBase and is checked on every
					// get; it picks the 4x3 file when true and the 16x9 file otherwise.
					if (IsStandardAspectRatio())
						return GetResourceUri("green_4x3.png");
					return GetResourceUri("green_16x9.png");
				}
			}
		}

		public class Preview
		{
			private static Uri GetResourceUri(string resourcePath)
			{
				// Preview icons resolve under Images/Preview.
				return ImageLibrary.GetResourceUri("Preview/" + resourcePath);
			}

			public static Uri StretchIcon230i
			{
				get { return GetResourceUri("230_stretch_off.png"); }
			}

			public static Uri ScaleIcon230i
			{
				get { return GetResourceUri("230_scale_off.png"); }
			}

			public static Uri StretchIcon442i
			{
				get { return GetResourceUri("442_stretch_off.png"); }
			}

			public static Uri ScaleIcon442i
			{
				get { return GetResourceUri("442_scale_off.png"); }
			}
		}
	}
}
