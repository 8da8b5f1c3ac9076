using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using mivaVel.Table;
using mivaVel.Extensions;

namespace mivaVel.Resources
{
  /// <summary>
  /// A collection of methods useful when working with images.
  /// </summary>
  public sealed class ResourceHelper
  {
    /// <summary>
    /// Compliment sound keys are expected to be of the form sound_message_Compliment.
    /// This is the expected suffix in this scenario.
    /// </summary>
    private const string ComplimentSoundSuffix = "_Compliment";

    /// <summary>
    /// Compliment sound keys are expected to be of the form sound_message_ICompliment.
    /// This is the expected suffix in this scenario.
    /// </summary>
    private const string IComplimentSoundSuffix = "_ICompliment";

    /// <summary>
    /// The resource framework used to access the resources.
    /// </summary>
    private static ResourceFrameworkBase m_framework;

    /// <summary>
    /// A container for all sounds to be played in the current presentation.
    /// </summary>
    private static Canvas m_soundContainer = new Canvas();

    /// <summary>
    /// Initializes the resource framework.
    /// </summary>
    static ResourceHelper()
    {
      // Define which resource framework we wish to use
      // Currently only WPF is supported
      m_framework = new ResourceFrameworkWPF();
    }

    /// <summary>
    /// The default bitmap to use in place of unsupported or missing content.
    /// </summary>
    private static BitmapImage m_unsupportedContentImage = null;

    /// <summary>
    /// The default bitmap to use in place of unsupported or missing content.
    /// </summary>
    public static BitmapImage UnsupportedContentImage
    {
      // Built on first read and then cached, so every caller shares the same BitmapImage instance.
      get
      {
        if (m_unsupportedContentImage == null)
        {
          m_unsupportedContentImage = new BitmapImage(ImageLibrary.AccessBlocked);
        }
        return m_unsupportedContentImage;
      }
    }

    /// <summary>
    /// Uses the framework to retrieve the fully qualified resource path for the image requested.
    /// </summary>
    /// <param name="resourcePath">The path to the resource, relative to the 'shared' folder in the Tabletop Components library's Resources folder.</param>
    /// <returns>A URI object for the requested resource image</returns>
    public static Uri GetSharedResourceUri(string resourcePath)
    {
      // Resolution is delegated to the framework chosen in the static constructor, so the URI form
      // depends on that framework.
      return m_framework.GetSharedResourceUri(resourcePath);
    }

    /// <summary>
    /// Uses the framework to retrieve the fully qualified resource path for the image requested.
    /// </summary>
    /// <param name="resourcePath">The path to the resource, relative to the calling assembly's Resources folder.</param>
    /// <returns>A URI object for the requested resource image</returns>
    public static Uri GetLocalResourceUri(string resourcePath)
    {
      return m_framework.GetLocalResourceUri(resourcePath);
    }

    /// <summary>
    /// Uses the framework to retrieve the fully qualified resource path for the image requested.
    /// </summary>
    /// <param name="assembly">The name of the assembly that contains the resource.</param>
    /// <param name="resourcePath">The path to the resource, relative to the calling assembly's Resources folder.</param>
    /// <returns>A URI object for the requested resource image</returns>
    public static Uri GetAssemblyResourceUri(string assembly, string resourcePath)
    {
      return m_framework.GetAssemblyResourceUri(assembly, resourcePath);
    }

    /// <summary>
    /// Initializes the static resources used by various behaviours.
    /// </summary>
    /// <param name="layoutRoot">The container where sound resources are added as children for playback.</param>
    public static void InitializeResources(Panel layoutRoot)
    {
      // Initialize our sound container
      m_soundContainer.IsHitTestVisible = false;
      // The container stays collapsed and ignores hit tests, so its sound elements never take part
      // in layout or touch input.
      m_soundContainer.Visibility = Visibility.Collapsed;
      // A null root is allowed: the keys are still loaded, but registered sounds then sit in a
      // container that is not in the visual tree.
      if(layoutRoot != null)
        layoutRoot.Children.Add(m_soundContainer);

      // Now initialize the sound resources
      ResourceSet soundResources = SoundLibrary.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
      string key;

      // Calling this more than once adds every key again, which leaves duplicates in the lists and
      // raises their odds of being picked.
      foreach (System.Collections.DictionaryEntry pair in soundResources)
      {
        key = pair.Key.ToString();

        // Keys are matched with Contains, not EndsWith, so the suffix may sit anywhere in a key.
        // The "_Compliment" test runs first, so a key holding both suffixes is only counted as an
        // English compliment.
        if (key.Contains(ComplimentSoundSuffix) == true)
        {
          m_enComplimentKeys.Add(key);
          m_allComplimentKeys.Add(key);
        }
        else if (key.Contains(IComplimentSoundSuffix) == true)
        {
          m_iComplimentKeys.Add(key);
          m_allComplimentKeys.Add(key);
        }
      }
    }

    /// <summary>
    /// Add the sound to the sounds container for playback.
    /// </summary>
    /// <param name="sound">The sound to register in the sound container.</param>
    public static void RegisterSound(MediaElement sound)
    {
      // Skips elements that already have a parent, because WPF allows an element only one logical
      // parent and Add would throw.
      if (sound.Parent == null && m_soundContainer != null && !m_soundContainer.Children.Contains(sound))
      {
        m_soundContainer.Children.Add(sound);
        // A sound that has played out leaves the container, so played sounds don't pile up in it.
        sound.MediaEnded += (sender, e) => m_soundContainer.Children.Remove(sound);
      }
    }

    /// <summary>
    /// A keyword list of all compliment sounds.
    /// </summary>
    private static List<string> m_enComplimentKeys = new List<string>();

    /// <summary>
    /// A keyword list of all compliment grand mommy sounds.
    /// </summary>
    private static List<string> m_iComplimentKeys = new List<string>();

    /// <summary>
    /// A list of all compliment sounds.
    /// </summary>
    private static List<string> m_allComplimentKeys = new List<string>();

    /// <summary>
    /// Returns a random complimenting sound.
    /// </summary>
    /// <returns>The complimenting sound that was selected.</returns>
    public static MediaElement GetRandomCompliment()
    {
      // Returns null until InitializeResources has filled the list, and also when no key holds
      // a compliment suffix.
      if (m_allComplimentKeys.Count <= 0)
      {
        return null;
      }

      // Both kinds are sampled: "_Compliment" sounds get their caption below, "_ICompliment"
      // sounds play without one.
      string key = m_allComplimentKeys[TableManager.Random.Next(m_allComplimentKeys.Count)];

      MediaElement sound = new MediaElement();
      sound.SetManualPlayback(true);
      // The resource is looked up with SoundLibrary.Culture, while the keys were gathered with the
      // invariant culture.
      sound.SetSource((byte[])SoundLibrary.ResourceManager.GetObject(key, SoundLibrary.Culture));

      // Check if this is a compliment sound
      if (key.Contains(ComplimentSoundSuffix))
      {
        // Example: "Good_Job_Compliment" keeps "Good_Job", and the tag becomes "Good Job". A key
        // that holds "_ICompliment" does not contain "_Compliment", so its tag stays unset.
        string player = key.Remove(key.LastIndexOf(ComplimentSoundSuffix));
        sound.Tag = player.Replace('_', ' ');
      }

      // The new element has no parent, so it is added to the shared container until it has played.
      RegisterSound(sound);

      return sound;
    }

    /// <summary>
    /// Loads an image from resources using the registered load handler.
    /// Expect to use a framework-dependent handler within the rendering assembly.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="handler"></param>
    public static void LoadImageFromResources(Uri uri, EventHandler handler)
    {
      m_framework.LoadImageFromResource(uri, handler);
    }
  }
}
