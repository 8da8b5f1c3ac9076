/*
 * Upgrades a version 1.1 config.xml in a directory to version 1.2. The root audio attribute
 * becomes audioMode and audioContent attributes on the Instructions element, and every other kept
 * part is carried over unchanged. Deserialize fills the private fields that Serialize later reads,
 * so Deserialize must return true before Serialize is called. CheckVersion accepts only the exact
 * string "1.1" and does not look at the directory.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using mivaVel.ContentConverter;

namespace Converters
{
  /// <summary>
  /// Converter from version 1.1 to version 1.2.
  /// </summary>
  class Converter11To12 : IConverter
  {
    private const string CONFIG_XML = "config.xml";
    private const string TABLE_APPLICATION = "TableApplication";
    private const string APPLICATION_NAME = "Media";
    private const string NAME = "name";
    private const string VERSION = "version";
    private const string OLD_VERSION = "1.1";
    private const string NEW_VERSION = "1.2";
    private const string INSTRUCTIONS = "Instructions";
    private const string AUDIO = "audio";
    private const string AUDIO_MODE = "audioMode";
    private const string AUDIO_MODE_FILE = "file";
    private const string AUDIO_CONTENT = "audioContent";
    private const string BACKGROUND = "background";
    private const string ARRAY_OF_FILE_XML = "ArrayOfFileXML";
    private const string PRESENTATION = "Presentation";
    private const string MAX_SCALE = "MaxScale";
    private const string MIN_SCALE = "MinScale";

    // DOM
    private string m_Audio;
    private string m_Background;
    private string m_Instructions;
    private  XElement m_ArrayOfFileXML;
    private XElement m_Presenation;
    private XElement m_MaxScale;
    private XElement m_MinScale;

    /// <summary>
    /// Internal constructor.
    /// </summary>
    internal Converter11To12()
    {
    }

    /// <summary>
    /// Check version is valid
    /// </summary>
    /// <param name="dir">directory path</param>
    /// <param name="ver">version string</param>
    public bool CheckVersion(string dir, string ver)
    {
      if (ver == null || ver != OLD_VERSION)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Deserializing.
    /// </summary>
    /// <param name="dir">directory path</param>
    public bool Deserialize(string dir)
    {
      // Load from the config file.
      ///////////////////////////////////////////////////////////
      XDocument xmlDoc;
      try
      {
        // The path is built by plain concatenation, so dir must already end with a separator; a
        // missing or unparsable file returns false instead of throwing.
        xmlDoc = XDocument.Load(dir + CONFIG_XML);
      }
      catch (Exception)
      {
        return false;
      }
      var xmlRoot = xmlDoc.Element(TABLE_APPLICATION);
      if (xmlRoot == null)
      {
        return false;
      }

      // Read the Audio if applicable.
      var xmlAudio = xmlRoot.Attribute(AUDIO);
      // An empty audio value counts as absent and leaves m_Audio null, so Serialize then writes no
      // audio attributes.
      if (xmlAudio != null && xmlAudio.Value.Length > 0)
      {
        m_Audio = xmlAudio.Value;
      }

      // Read the Background if applicable.
      var xmlBackground = xmlRoot.Attribute(BACKGROUND);
      if (xmlBackground != null && xmlBackground.Value.Length > 0)
      {
        m_Background = xmlBackground.Value;
      }

      // Read Instructiosn if applicable.
      var xmlInstructions = xmlRoot.Element(INSTRUCTIONS);
      if (xmlInstructions != null && xmlInstructions.Value.Length > 0)
      {
        m_Instructions = xmlInstructions.Value;
      }

      // Read the file XML array list.
      m_ArrayOfFileXML = xmlRoot.Element(ARRAY_OF_FILE_XML);
      // The file list is the only required child; without it the conversion stops here and nothing
      // is written.
      if (m_ArrayOfFileXML == null)
      {
        return false;
      }

      // These three elements are optional and stay null when absent.
      m_Presenation = xmlRoot.Element(PRESENTATION);
      m_MaxScale = xmlRoot.Element(MAX_SCALE);
      m_MinScale = xmlRoot.Element(MIN_SCALE);
      return true;
    }

    /// <summary>
    /// Serializing
    /// </summary>
    /// <param name="dir">directory argh</param>
    public bool Serialize(string dir)
    {
      // Write XML to the config file
      /////////////////////////////////////////////////////////
      var xmlDoc = new XDocument();
      var xmlRoot = new XElement(TABLE_APPLICATION);
      xmlDoc.Add(xmlRoot);

      // Add Attribute for application name and version.
      var attrApp = new XAttribute(NAME, APPLICATION_NAME);
      xmlRoot.Add(attrApp);
      // The version is always written as 1.2. The root attributes are rebuilt from scratch, so
      // apart from background, any other root attribute of the old file is dropped.
      var attrVer = new XAttribute(VERSION, NEW_VERSION);
      xmlRoot.Add(attrVer);

      // Add Background if applicable.
      if (m_Background != null)
      {
        var attrBk = new XAttribute(BACKGROUND, m_Background);
        xmlRoot.Add(attrBk);
      }
      XElement xmlInstructions;
      if (m_Instructions != null)
      {
        xmlInstructions = new XElement(INSTRUCTIONS, m_Instructions);
      }
      else
      {
        // Instructions is always emitted, empty when the old file had none, so the audio
        // attributes below always have an element to attach to.
        xmlInstructions = new XElement(INSTRUCTIONS);
      }
      xmlRoot.Add(xmlInstructions);
      // For example, audio="a.wav" on the old root becomes <Instructions audioMode="file"
      // audioContent="a.wav"> in the new file.
      if (m_Audio != null)
      {
        var attrAudioMode = new XAttribute(AUDIO_MODE, AUDIO_MODE_FILE);
        xmlInstructions.Add(attrAudioMode);
        var attrAudioContent = new XAttribute(AUDIO_CONTENT, m_Audio);
        xmlInstructions.Add(attrAudioContent);
      }
      // Add importance lists
      xmlRoot.Add(m_ArrayOfFileXML);
      // Each optional element is written only if it was read, in the order Presentation, MaxScale,
      // MinScale.
      if (m_Presenation != null)
      {
        xmlRoot.Add(m_Presenation);
      }
      if (m_MaxScale != null)
      {
        xmlRoot.Add(m_MaxScale);
      }
      if (m_MinScale != null)
      {
        xmlRoot.Add(m_MinScale);
      }

      // Save the config file.
      try
      {
        // A save failure, such as an unwritable path, is reported as false.
        xmlDoc.Save(dir + CONFIG_XML);
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }
  }
}
