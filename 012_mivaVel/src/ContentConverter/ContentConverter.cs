/*
 * Runs a chain of content converters over a content directory, starting from the version read from
 * its config.xml. Run walks the list recursively until a converter accepts the version. Each
 * converter from that one back to the first then deserializes and serializes the directory, in
 * that order. Any failure, or no converter accepting the version, yields false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace mivaVel.ContentConverter
{
	public static class ContentConverter
	{
		#region Constants

		private const string CONFIG_XML = "config.xml";
		private const string TABLE_APPLICATION = "TableApplication";
		private const string VERSION = "version";

		#endregion

		#region Public API

		public static bool Convert(List<IConverter> converters)
		{
			// The folder name is the text of Application.Current.ToString() before its last dot,
			// with a trailing backslash.
			string dir = Table.TableManager.ContentDirectory + Application.Current.ToString().Substring(0, Application.Current.ToString().LastIndexOf('.')) + "\\";
			return Convert(converters, dir);
		}

		public static bool Convert(List<IConverter> converters, string dir)
		{
			string version = GetVersion(dir);
			return Run(converters, 0, dir, version);
		}

		#endregion

		#region Private Methods

		private static bool Run(List<IConverter> converters, int index, string dir, string ver)
		{
			if (index >= converters.Count)
				return false;

			if (!converters[index].CheckVersion(dir, ver))
			{
				// Example: with three converters where only index 1 accepts, converter 1 runs
				// first, then converter 0; converter 2 never runs.
				if (!Run(converters, index + 1, dir, ver))
					return false;
			}

			if (!converters[index].Deserialize(dir))
				return false;

			if (!converters[index].Serialize(dir))
				return false;

			return true;
		}

		private static string GetVersion(string dir)
		{
			string version = null;
			// A missing file, root element or attribute, or any read error gives null, which is
			// passed on to CheckVersion.
			try
			{
				if (File.Exists(dir + CONFIG_XML))
				{
					XDocument document;
					XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
					using (XmlReader reader = XmlReader.Create(dir + CONFIG_XML, settings))
						document = XDocument.Load(reader);

					XElement root = document.Element(TABLE_APPLICATION);
					if (root != null)
					{
						XAttribute attribute = root.Attribute(VERSION);
						if (attribute != null)
							version = attribute.Value;
					}
				}
			}
			catch (System.Exception) { }

			return version;
		}

		#endregion
	}
}
