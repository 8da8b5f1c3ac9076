using System.Windows.Controls;
using System.Windows.Media;

namespace mivaVel.Table
{
	/// <summary>
	/// Encapsulates an effect representing a "response" to a user interaction.
	/// </summary>
	public sealed class TableEffect
    {
		private TableEffectType m_type;			// the type of effect
		private MediaElement m_sound;	// any sound associated with this effect
		private Brush m_background;			// the background image
        /// <summary>
        /// A new effect gets this font even when the four-argument constructor is used, because
        /// that constructor does not set it.
        /// </summary>
        private FontFamily m_font = new System.Windows.Media.FontFamily("Comic Sans MS");  // the font
		/// <summary>
		/// This starts as an empty string, but the constructor and the Text setter can store null.
		/// </summary>
		private string m_sText = "";			// any text associated with this effect

		/// <summary>
		/// Initializes a new instance of the <see cref="TableEffect"/> class.
		/// </summary>
		public TableEffect()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TableEffect"/> class.
		/// </summary>
		/// <param name="type">Type of effect</param>
		/// <param name="text">Text to display</param>
		/// <param name="sound">Sound to play</param>
		/// <param name="background">Background</param>
		public TableEffect(TableEffectType type, string text, MediaElement sound, Brush background)
		{
			// The arguments are stored as given, with no null checks. The sound and background
			// objects are shared with the caller rather than cloned.
			m_type = type;
			m_sText = text;
			m_sound = sound;
			m_background = background;
		}

        /// <summary>
        /// Gets or sets the type of effect.
        /// </summary>
        /// <value>The type of effect.</value>
        public TableEffectType Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        public FontFamily Font
        {
            get
            {
                return m_font;
            }
            set
            {
                m_font = value;
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return m_sText;
            }
            set
            {
                m_sText = value;
            }
        }

        /// <summary>
        /// Gets or sets the sound.
        /// </summary>
        /// <value>The sound.</value>
        public MediaElement Sound
        {
            get
            {
                return m_sound;
            }
            set
            {
                m_sound = value;
            }
        }

        /// <summary>
        /// Gets or sets the background.
        /// </summary>
        /// <value>The background.</value>
        public Brush Background
        {
            get
            {
                return m_background;
            }
            set
            {
                m_background = value;
            }
        }
    }
}
