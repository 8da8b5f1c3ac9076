using ActivityCenter.DialogDomain;
using mivaVel.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace ActivityCenter.DialogUI
{
	//The WarningPopup class handles how the warning popup control is
	//displayed depending on the rendering window size
	public partial class WarningPopup : UserControl
	{
		public enum Position { Left, Right };

		public event RoutedEventHandler CloseButtonClicked;

		//The var that tracks the location to render
		private Position m_renderLocation;

		//The content model used to fill out the control
		private IconDialogContentModel m_model;

		//Getters and Setters for the class attributes
		public Position RenderLocation { get => m_renderLocation; set => m_renderLocation = value; }
		public String Title { get => title.Text; }
		/// <summary>
		/// Throws if no icon has been loaded yet, because the source is null until LoadContent
		/// runs.
		/// </summary>
		public Uri Icon { get => (icon.Source as BitmapImage).UriSource; }
		public String Message { get => desc.Text; }

		//Function to initialize the warningPopup control
		public WarningPopup()
		{
			InitializeComponent();
			this.Loaded += WarningPopup_Loaded;
		}

		/* MEMBER FUNCTION : WarningPopup_Loaded()
		 DESCRIPTION : this function resizes the popup if there is more text than there is space for.
		 i.e. larger fonts and such for accessibility
		 PARAMETERS : N/A
		 RETURNS : N/A
		*/
		private void WarningPopup_Loaded(object sender, RoutedEventArgs e)
		{
			// ActualHeight exceeds the fixed Height only when the wrapped message needs more room,
			// so a positive difference is the overflow to add to the popup, border and text block
			// alike.
			double descDifference = desc.ActualHeight - desc.Height;
			if (descDifference > 0)
			{
				Height += descDifference;
				popupBorder.Height += descDifference;
				desc.Height += descDifference;
			}

			// Assumes RenderTransform is still the TransformGroup declared in the XAML; replacing
			// it with a single transform makes group null here.
			TransformGroup group = RenderTransform as TransformGroup;
			foreach (Transform x in group.Children)
			{
				if (x is TranslateTransform)
				{
					var translateTransform = x as TranslateTransform;
					if(RenderLocation == Position.Left)
					{
						// A left-placed popup is shifted up by the growth so it extends upward
						// rather than downward; a negative difference also moves it down.
						translateTransform.Y -= descDifference;
					}
				}
				// Right-placed popups are turned 180 degrees about their centre, computed after
				// the resize above so the pivot matches the grown height.
				if (x is RotateTransform && RenderLocation == Position.Right)
				{
					(x as RotateTransform).CenterX = Width / 2;
					(x as RotateTransform).CenterY = Height / 2;
					(x as RotateTransform).Angle = 180;
				}
			}
		}

		/* MEMBER FUNCTION : LoadContent()
		 DESCRIPTION : loads the content data from an IconDialogContentModel.
		 PARAMETERS : model - the IconDialogContentModel object to use to fill out the control
		 RETURNS : N/A
		*/
		public void LoadContent(IconDialogContentModel model)
		{
			if (model == null)
				return;
			//Store the data model
			m_model = model;

			//reset the resource assembler to allow finding of in code resources
			Application.ResourceAssembly = Assembly.GetExecutingAssembly();

			var iconSource = new BitmapImage(model.Icon);
			// Offsets are how much larger the real bitmap is than the 32 pixel slot; a 48 pixel
			// icon pushes the title right and the message down by 16.
			Double xOffset = iconSource.PixelWidth - icon.Width;
			Double yOffset = iconSource.PixelHeight - icon.Height;

			icon.Width = iconSource.PixelWidth;
			icon.Height = iconSource.PixelHeight;
			icon.Source = iconSource;

			Canvas.SetLeft(title, Canvas.GetLeft(title) + xOffset);
			Canvas.SetTop(desc, Canvas.GetTop(desc) + yOffset);

			title.Text = model.Title;
			desc.Text = model.Message;

			// Only an exact empty string hides the button; a null ButtonText would also show it
			// with empty content.
			if(model.ButtonText != String.Empty)
			{
				button.Visibility = Visibility.Visible;
				button.Content = model.ButtonText;
				// Handlers are added, not replaced, so loading content twice on one popup attaches
				// the click handler twice.
				if (model.ButtonClicked != null)
					button.Click += model.ButtonClicked;
			}
		}

		/* MEMBER FUNCTION : closeButton_MouseLeftButtonUp)_
		 DESCRIPTION : A Click event handler for the close button, it triggers
		 the CloseButtonClicked event.
		 PARAMETERS : 
			sender - required for event handling
			e - required for event handling
		 RETURNS : N/A
		*/
		protected void closeButton_MouseLeftButtonUp(object sender, RoutedEventArgs e)
		{
			// Trigger the CloseButtonClicked event
			if (this.CloseButtonClicked != null)
				this.CloseButtonClicked(this, new RoutedEventArgs());
		}

		/* MEMBER FUNCTION : Clone()
		 DESCRIPTION :		Creates a clone of this Popup
		 PARAMETERS :		N/A
		 RETURNS :			A new WarningPopup to display
		*/
		public WarningPopup Clone()
		{
			WarningPopup newPopup = new WarningPopup();
			// The clone is built from the stored model, so a popup that never received content
			// yields an empty clone.
			newPopup.LoadContent(this.m_model);
			return newPopup;
		}
	}
}
