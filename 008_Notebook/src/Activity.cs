/*
 * Builds an Activity from one XML element by reading the text of its File, Thumbnail and
 * DisplayName child elements; the values are read-only once the object is built.
 */
using System.Xml.Linq;
using System.Windows;

namespace Notebook
{
	public class Activity
	{
		private const string kFile = "File";
		private const string kThumbnail = "Thumbnail";
		private const string kDisplayName = "DisplayName";

		#region properties
		/// <value>
		/// The name of the file to load
		/// </value>
		private string m_file;
		public string File
		{
			get { return m_file; }
		}

		/// <value>
		/// The image shown as the button for the activity
		/// </value>
		private string m_thumbnail;
		public string Thumbnail
		{
			get { return m_thumbnail; }
		}

		private string m_displayName;
		public string DisplayName
		{
			get { return m_displayName; }
		}
		#endregion

		/// <summary>
		/// Returns null as soon as any of the three child elements is missing, so the caller gets
		/// either a fully filled Activity or nothing. An element that is present but empty yields
		/// an empty string.
		/// </summary>
		public static Activity Load(XElement activity)
		{
			Activity newActivity = new Activity();

			XElement xfile = activity.Element(kFile);
			if (xfile == null)
			{
				return null;
			}
			newActivity.m_file = xfile.Value;

			XElement xthumbnail = activity.Element(kThumbnail);
			if (xthumbnail == null)
			{
				return null;
			}
			newActivity.m_thumbnail = xthumbnail.Value;

			XElement displayName = activity.Element(kDisplayName);
			if (displayName == null)
			{
				return null;
			}
			newActivity.m_displayName = displayName.Value;

			return newActivity;
		}
	}
}
