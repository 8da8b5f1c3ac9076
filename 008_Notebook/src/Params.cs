/*
 * Holds the layout sizes and label colour for the activity chooser, reached through the static
 * sParams instance. It can write its current values as XML to default.xml under the Notebook
 * content directory.
 */
using System;
using System.Windows.Media;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using mivaVel.Table;

namespace Notebook
{
	public class Params
	{
		/// <summary>
		/// Shared instance that CircleActivityChooser reads for its sizes and colour.
		/// </summary>
		public static Params sParams;

		double kActivityChooserArrowWidth = 100.0;
		public double ActivityChooserArrowWidth
		{
			get { return kActivityChooserArrowWidth; }
			set { kActivityChooserArrowWidth = value; }
		}

		double kActivityChooserArrowHeight = 150.0;
		public double ActivityChooserArrowHeight
		{
			get { return kActivityChooserArrowHeight; }
			set { kActivityChooserArrowHeight = value; }
		}

		double kActivityChooserItemWidth = 150.0;
		public double ActivityChooserItemWidth
		{
			get { return kActivityChooserItemWidth; }
			set { kActivityChooserItemWidth = value; }
		}

		double kActivityChooserLabelSize = 15.0;
		public double ActivityChooserLabelSize
		{
			get { return kActivityChooserLabelSize; }
			set { kActivityChooserLabelSize = value; }
		}

		double kCircleActivityChooserSize = 500.0;
		public double CircleActivityChooserSize
		{
			get { return kCircleActivityChooserSize; }
			set { kCircleActivityChooserSize = value; }
		}

		/// <summary>
		/// Opaque white by default.
		/// </summary>
		Color kActivityChooserLabelColor = Color.FromArgb(255, 255, 255, 255);
		public Color ActivityChooserLabelColor
		{
			get { return kActivityChooserLabelColor; }
			set { kActivityChooserLabelColor = value; }
		}

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to handle this type.
		/// </summary>
		public Params()
		{
		}

		private static string GetParamsFileName()
		{
			return Path.Combine(TableManager.ContentDirectory, "Notebook", "default.xml");
		}

		/// <summary>
		/// Serializes the public read-write properties and overwrites any existing file. Any
		/// exception, such as a missing directory, is caught and discarded, so the caller gets no
		/// sign of failure.
		/// </summary>
		public void Write()
		{
			try
			{
				string szFilename = GetParamsFileName();
				XmlSerializer mySerializer = new XmlSerializer(typeof(Params));

				using (Stream stream = new FileStream(szFilename, FileMode.Create))
				{
					mySerializer.Serialize(stream, this);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
