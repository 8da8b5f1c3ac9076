/*
 * Loads table parameters and builds the table display. LoadParams starts deserializing
 * "default.xml" into Params, and loadParams_Loaded finishes the setup: it falls back to embedded
 * default XML when no Params arrives, builds the background canvas and a circle activity chooser,
 * and hands both to the game engine before it loads its config. Resizing the root canvas rescales
 * the background and passes a recovery value to the chooser.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using Notebook.Controls;
using Notebook.Resources;
using mivaVel.Content;
using mivaVel.Table;
using mivaVel.Table.Utilities;

namespace Notebook
{
	/// <summary>
	/// Interaction logic for TableControl.xaml
	/// </summary>
	public partial class TableControl : UserControl
	{
		private ActivityChooserBase mActivityChooser;

		private Canvas mTableLayoutRoot = new Canvas();

		private Canvas mBackground = null;

		private GameEngine theEngine = new GameEngine();

		/// <summary>
		/// Points to the most recently constructed instance.
		/// </summary>
		public static TableControl current = null;

		public TableControl()
			: base()
		{
			this.InitializeComponent();

			current = this;

			// The root canvas only becomes this control's Content in loadParams_Loaded, where the
			// background and chooser this handler uses are also created.
			mTableLayoutRoot.SizeChanged += this.mTableLayoutRoot_SizeChanged;
		}

		public void LoadParams()
		{
			mivaVel.Content.ContentManager contentManager = new mivaVel.Content.ContentManager();
			contentManager.Loaded += loadParams_Loaded;
			contentManager.Deserialize(typeof(Params), "default.xml");

			TableManager.BuildLocalizedStrings();
		}

		private void mTableLayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Fits the engine's background dimension into the new size using the table-wide
			// stretch or scale setting.
			ScalingHelper sh = new ScalingHelper(this.theEngine.BackgroundDimension, new Point(e.NewSize.Width, e.NewSize.Height), TableManager.StretchOrScale);
			ScaleTransform transform = new ScaleTransform();
			transform.ScaleX = sh.Scaling.X;
			transform.ScaleY = sh.Scaling.Y;
			this.mBackground.RenderTransform = transform;
			Canvas.SetLeft(this.mBackground, sh.Offset.X);
			Canvas.SetTop(this.mBackground, sh.Offset.Y);

			this.mActivityChooser.SetRecovery(sh.Recovery);
		}

		private void loadParams_Loaded(object sender, ContentEventArgs e)
		{
			this.Content = this.mTableLayoutRoot;
			Params.sParams = e.Content as Params;
			// The cast gives null when the loaded content is missing or is not a Params.
			if (Params.sParams == null)
			{
				this.LoadParamsFromResources();
			}
			this.InitializeComponent();

			// background
			this.mBackground = new Canvas();
			this.mTableLayoutRoot.Children.Add(mBackground);

			// activity chooser
			this.mActivityChooser = new CircleActivityChooser(true);
			this.mActivityChooser.Hide();

			this.theEngine.SetMainControl(this);

			this.theEngine.ConnectAll(this.mBackground, this.mActivityChooser);

			this.theEngine.LoadConfig();
		}

		private void LoadParamsFromResources()
		{
			using (Stream ms = new MemoryStream(Parameters.DefaultXml))
			{
				System.Xml.Serialization.XmlSerializer formatter = new System.Xml.Serialization.XmlSerializer(typeof(Params));
				Params.sParams = (Params)formatter.Deserialize(ms);
			}
		}
	}
}
