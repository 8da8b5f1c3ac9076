using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using mivaVel.Extensions;
using mivaVel.Resources;
using mivaVel.Table;
using System.Threading;
using System.Diagnostics;

using System.Speech.Synthesis;
using mivaVel.TextToSpeech;

namespace mivaVel.Controls
{
	/// <summary>
	/// A user control that handles playing table effects on the screen.
	/// Table effects are animations that happen on the edges of the screen.
	/// </summary>
	public class TableEffectControl : UserControl
	{
		/// <summary>
		/// Length in milliseconds of the fade that ends every effect; the next queued effect starts
		/// only after it completes.
		/// </summary>
		const double FadeOutDuration = 2000;

		/// <summary>
		/// Raised once per effect, after it has been dequeued when its fade completes.
		/// </summary>
		public event TableEffectEventHandler TableEffectCompleted;
		/// <summary>
		/// Raised only when the queue has drained. PlayCompliment(Action) clears its subscribers
		/// whenever it is called with an empty queue.
		/// </summary>
		public event TableEffectEventHandler AllTableEffectsCompleted;

		/// <summary>
		/// Audio mode strings accepted by AudioMode; only "none" and "speak" are compared against
		/// in this class.
		/// </summary>
		const string kNone = "none";
		const string kSpeak = "speak";
		const string kSpell = "spell";
		const string kFile = "file";

		private EdgeDockPanel m_effectPanel = new EdgeDockPanel();
		private TextBlock m_leftTextBlock = new TextBlock();
		private TextBlock m_bottomTextBlock = new TextBlock();
		private TextBlock m_rightTextBlock = new TextBlock();
		private TextBlock m_topTextBlock = new TextBlock();

		private Storyboard m_effectStoryBoard = new Storyboard();
		private DoubleAnimation m_fadeOutAnimation = new DoubleAnimation();
		/// <summary>
		/// The effect at the head of the queue is the one currently showing. It stays queued until
		/// its fade completes, so a count of 1 after an enqueue means nothing else is playing.
		/// </summary>
		private Queue<TableEffect> m_effectQueue = new Queue<TableEffect>();
		/// <summary>
		/// Set once the fade storyboard has been started for the current effect. Timers and media
		/// callbacks check it so the storyboard is never started twice for one effect.
		/// </summary>
		private bool m_bIsPlayingEffect;
		private TextToSpeechHandler m_SpeechHandler;

		/// <summary>
		/// Constructor
		/// </summary>
		public TableEffectControl()
		{
			// Init our edge text blocks
			m_leftTextBlock.FontSize = 35;
			m_bottomTextBlock.FontSize = 35;
			m_rightTextBlock.FontSize = 35;
			m_topTextBlock.FontSize = 35;
			m_leftTextBlock.Padding = new Thickness(0, 0, 0, 5);
			m_topTextBlock.Padding = new Thickness(0, 0, 0, 5);
			m_rightTextBlock.Padding = new Thickness(0, 0, 0, 5);
			m_bottomTextBlock.Padding = new Thickness(0, 0, 0, 5);

			// Hack until comic sans fixed... squeeze text into smaller area.
			if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName != "en")
			{
				// Outside English the text shrinks to 65%, so 35 becomes 22.75, and the bottom
				// padding grows from 5 to 15.
				m_leftTextBlock.FontSize *= .65;
				m_bottomTextBlock.FontSize *= .65;
				m_rightTextBlock.FontSize *= .65;
				m_topTextBlock.FontSize *= .65;

				m_leftTextBlock.Padding = new Thickness(0, 0, 0, 15);
				m_bottomTextBlock.Padding = new Thickness(0, 0, 0, 15);
				m_rightTextBlock.Padding = new Thickness(0, 0, 0, 15);
				m_topTextBlock.Padding = new Thickness(0, 0, 0, 15);
			}

			// Add the blocks to our panel
			m_effectPanel.Children.Add(m_leftTextBlock);
			m_effectPanel.Children.Add(m_bottomTextBlock);
			m_effectPanel.Children.Add(m_rightTextBlock);
			m_effectPanel.Children.Add(m_topTextBlock);
			EdgeDockPanel.SetEdgeDock(m_leftTextBlock, EdgeDock.LeftEdge);
			EdgeDockPanel.SetEdgeDock(m_bottomTextBlock, EdgeDock.BottomEdge);
			EdgeDockPanel.SetEdgeDock(m_rightTextBlock, EdgeDock.RightEdge);
			EdgeDockPanel.SetEdgeDock(m_topTextBlock, EdgeDock.TopEdge);

			// Configure the fade out animation.
			m_fadeOutAnimation.From = 1.0;
			m_fadeOutAnimation.To = 0.0;
			m_fadeOutAnimation.Duration = TimeSpan.FromMilliseconds(FadeOutDuration);
			// Stop makes opacity fall back to its base value after the fade, and the Completed
			// handler sets that base value explicitly.
			m_fadeOutAnimation.FillBehavior = FillBehavior.Stop;

			// Configure our storyboard
			Storyboard.SetTarget(m_fadeOutAnimation, m_effectPanel);
			Storyboard.SetTargetProperty(m_fadeOutAnimation, new PropertyPath(EdgeDockPanel.OpacityProperty));
			m_effectStoryBoard.Children.Add(m_fadeOutAnimation);
			m_effectStoryBoard.Completed += new EventHandler(EffectStoryBoard_Completed);

			// Make the page border the content of this user control.
			this.Content = m_effectPanel;
			// The control ignores touches until an effect is showing, and again once the queue has
			// drained.
			this.IsHitTestVisible = false;

			m_SpeechHandler = new TextToSpeechHandler();
		}

        #region properties for use when creating effect
        string m_audioMode;
        /// <summary>
        /// Gets or sets the audio mode.
        /// Accepted values are "speak", "spell", "file", and "none".
        /// </summary>
        public string AudioMode
        {
            get { return m_audioMode; }
            set { m_audioMode = value; }
        }

        string m_audioContent;
        /// <summary>
        /// This is filled with the content of whatever string will be
        /// sent to the tts engine the next time an effect is processed.
        /// </summary>
        public string AudioContent
        {
            get { return m_audioContent; }
            set { m_audioContent = value; }
        }
        #endregion

		/// <summary>
		/// Gets whether or not the table effect is currently playing.
		/// </summary>
		public bool IsPlayingEffect
		{
			get { return m_bIsPlayingEffect; }
		}

        /// <summary>
        /// Plays an instruction with a text message above a sound in front of an image. 
        /// </summary>
        /// <param name="text">The text display.</param>
        /// <param name="sound">The sound to play.</param>
        /// <param name="image">The background image.</param>
        public void PlayInstruction(string text, MediaElement sound, BitmapImage image)
        {
            ImageBrush imageBrush = null;
            if (image != null)
            {
                imageBrush = new ImageBrush();
                imageBrush.ImageSource = image;
            }
            TableEffect instructionInfo = new TableEffect(TableEffectType.Instruction, text, sound, imageBrush);
            m_effectQueue.Enqueue(instructionInfo);
            // Starts playback only when this is the sole queued effect; otherwise the completion
            // handler plays it when its turn comes.
            if (1 == m_effectQueue.Count)
            {
                this.PlayEffect(instructionInfo);
            }
        }

        /// <summary>
        /// Plays an instruction with a text message above a sound.
		/// A random background image is selected and placed behind the sound.
        /// </summary>
        /// <param name="text">The text display.</param>
        /// <param name="sound">The sound to play.</param>
        public void PlayInstruction(string text, MediaElement sound)
        {
			// The image is always created here, so imageBrush is never null on this path.
			BitmapImage image = new BitmapImage(ImageLibrary.Borders.Random);
            ImageBrush imageBrush = null;
            if (image != null)
            {
                imageBrush = new ImageBrush();
                imageBrush.ImageSource = image;
            }
            TableEffect instructionInfo = new TableEffect(TableEffectType.Instruction, text, sound, imageBrush);
            m_effectQueue.Enqueue(instructionInfo);
            if (1 == m_effectQueue.Count)
            {
                this.PlayEffect(instructionInfo);
            }
        }

        /// <summary>
        /// Plays an instruction with a text message.
		/// A random background image is selected for the sound.
        /// </summary>
        /// <param name="text">The text message.</param>
        public void PlayInstruction(string text)
        {
			BitmapImage image = new BitmapImage(ImageLibrary.Borders.Random);
            ImageBrush imageBrush = null;
            if (image != null)
            {
                imageBrush = new ImageBrush();
                imageBrush.ImageSource = image;
            }
            TableEffect instructionInfo = new TableEffect(TableEffectType.Instruction, text, null, imageBrush);
            m_effectQueue.Enqueue(instructionInfo);
            if (1 == m_effectQueue.Count)
            {
                this.PlayEffect(instructionInfo);
            }
        }

        /// <summary>
        /// Plays an compliment with a text message and sound in front of an image.
        /// </summary>
        /// <param name="text">The text display.</param>
        /// <param name="sound">The sound to play.</param>
        /// <param name="image">The background image.</param>
        public void PlayCompliment(string text, MediaElement sound, BitmapImage image)
        {
            ImageBrush imageBrush = null;
            if (image != null)
            {
                imageBrush = new ImageBrush();
                imageBrush.ImageSource = image;
            }
            TableEffect effectInfo = new TableEffect(TableEffectType.Compliment, text, sound, imageBrush);
            m_effectQueue.Enqueue(effectInfo);
            if (1 == m_effectQueue.Count)
            {
                this.PlayEffect(effectInfo);
            }
        }

        /// <summary>
        /// Plays a compliment with a combination of text and sound.
        /// A random background image is selected and placed behind the sound.
        /// </summary>
        /// <param name="text">The text to compliment.</param>
        /// <param name="sound">The sound to play.</param>
        public void PlayCompliment(string text, MediaElement sound)
        {
			BitmapImage image = new BitmapImage(ImageLibrary.Borders.Random);
            ImageBrush imageBrush = null;
            if (image != null)
            {
                imageBrush = new ImageBrush();
                imageBrush.ImageSource = image;
            }
            TableEffect effectInfo = new TableEffect(TableEffectType.Compliment, text, sound, imageBrush);

            m_effectQueue.Enqueue(effectInfo);
            if (1 == m_effectQueue.Count)
            {
                this.PlayEffect(effectInfo);
            }
        }

        /// <summary>
        /// Plays a compliment with the given text.
        /// </summary>
        /// <param name="text">The text to compliment.</param>
        public void PlayCompliment(string text)
        {
            // Calls the two-argument overload, which picks a random border image.
            PlayCompliment(text, null);
        }

		/// <summary>
		/// Has a random string and sound play with table effects.
		/// Invokes the given action when the effects are complete.
		/// </summary>
		/// <param name="callback">The action to perform after the game.</param>
		public void PlayCompliment(Action callback)
		{
			// Select a random background for the effect.
			BitmapImage image = new BitmapImage(ImageLibrary.Borders.Random);
			ImageBrush imageBrush = null;
			if (image != null)
			{
				imageBrush = new ImageBrush();
				imageBrush.ImageSource = image;
			}

			// Get a random sound to play.
			MediaElement compliment = ResourceHelper.GetRandomCompliment();

			// Get the text of the sound if it has one.
			string text = "";
			FontFamily font = new FontFamily("Comic Sans MS");
			if (compliment != null && compliment.Tag != null)
			{
				text = compliment.Tag.ToString();
			}

			// With no caption, a row of Webdings glyphs is shown instead. PlayEffect skips speech
			// for that font.
			if (text == null || text == "")
			{
				text = "% % % % %";
				font = new FontFamily("Webdings");
			}

			// Create a table effect out of it.
			TableEffect effect = new TableEffect(TableEffectType.Compliment, text, compliment, imageBrush);
			effect.Font = font;

			// An empty queue means no earlier callback is still waiting, so stale handlers are
			// dropped before the new one is added.
			if (m_effectQueue.Count == 0)
			{
				AllTableEffectsCompleted = null;
			}

			if (callback != null)
			{
				// Handlers accumulate for every call made while effects are queued, and all of
				// them run together when the queue drains.
				AllTableEffectsCompleted += (s, e) =>
				{
					callback();
				};
			}

			// Queue the table effect.
			m_effectQueue.Enqueue(effect);

			// If it's the only effect in queue, play it.
			if (1 == m_effectQueue.Count)
			{
				this.PlayEffect(effect);
			}
		}

        /// <summary>
        /// Called when the effect's animation completes.
        /// </summary>
        /// <param name="sender">The object raising the message.</param>
        /// <param name="e">Event arguments.</param>
        private void EffectStoryBoard_Completed(object sender, EventArgs e)
        {
            // Don't let the panel go invisible.
            m_effectPanel.Opacity = (double)m_fadeOutAnimation.To;

            TableEffect completedEffect;
            // The head is dequeued only now, so an effect counts as queued for its whole display
            // time.
            if (m_effectQueue.Count > 0)
            {
                // Dequeue the completed effect.
                completedEffect = m_effectQueue.Dequeue();

                // Invoke the delegate if any.
                if (TableEffectCompleted != null)
                {
                    TableEffectCompleted(this, new TableEffectEventArgs(completedEffect));
                }

                // Play the next table effect.
                if (m_effectQueue.Count > 0)
                {
                    // Peek rather than Dequeue: the next effect must stay at the head until its
                    // own fade completes.
                    m_bIsPlayingEffect = false;
                    this.PlayEffect(m_effectQueue.Peek());
                }
                else
                {
                    IsHitTestVisible = false;
                    m_bIsPlayingEffect = false;

                    // Invoke the delegate if any.
                    if (AllTableEffectsCompleted != null)
                    {
                        AllTableEffectsCompleted(this, new TableEffectEventArgs(completedEffect));
                    }
                }
            }
        }

		private void PlayEffect(TableEffect effect)
		{
            // The text is captured here for speech, both for the immediate compliment call and for
            // the delayed instruction timer.
            m_audioContent = effect.Text;
            // Compliments are spoken right away when any audio mode other than "none" is set.
            // Webdings captions are never spoken.
            if (m_audioMode != null && m_audioMode != kNone
                && effect.Type == TableEffectType.Compliment && effect.Font.Source != "Webdings")
            {
                m_SpeechHandler.HandleAudio(this, true, kSpeak, m_audioContent, null);
            }

			// Create an animation for our panel effects
			if (effect.Sound == null || effect.Sound.Parent == null)
			{
				IsHitTestVisible = true;
				m_effectPanel.Opacity = (double)m_fadeOutAnimation.From;
				if (effect.Background != null)
				{
					m_effectPanel.Background = effect.Background;
				}
				if (effect.Text != null)
				{
					if (effect.Font != null)
					{
						m_leftTextBlock.FontFamily = effect.Font;
						m_bottomTextBlock.FontFamily = effect.Font;
						m_rightTextBlock.FontFamily = effect.Font;
						m_topTextBlock.FontFamily = effect.Font;
					}
					m_leftTextBlock.Text = effect.Text;
					m_bottomTextBlock.Text = effect.Text;
					m_rightTextBlock.Text = effect.Text;
					m_topTextBlock.Text = effect.Text;

                    // Spoken instructions start the fade out only once the speech has completed.
                    if(m_audioMode == kSpeak && effect.Type == TableEffectType.Instruction && m_SpeechHandler.IsEnabled)
                    {
				        m_effectPanel.Opacity = (double)m_fadeOutAnimation.From;
				        if (effect.Background != null)
				        {
					        m_effectPanel.Background = effect.Background;
				        }

                        // Speech starts after a one-second delay, and only if no fade has been
                        // started in the meantime.
                        DispatcherTimer soundLoadingTimer = new DispatcherTimer();
                        soundLoadingTimer.Interval = TimeSpan.FromMilliseconds(1000);
                        soundLoadingTimer.Tick += (sender, e) =>
                        {
                            soundLoadingTimer.Stop();
                            if (!m_bIsPlayingEffect && m_audioContent != null)
                            {
                                m_SpeechHandler.HandleAudio(this, true, m_audioMode, m_audioContent, m_SpeechHandler_SpeechCompleted);
                            }
                        };
                        soundLoadingTimer.Start();
                        return;
                    }

					string[] words = effect.Text.Split(' ');

					// Worked example: "put the red ones here" has 5 words and 21 characters,
					// giving numChars = 21 - 2 = 19. The fade then begins after 1000 * (5 + 0.95)
					// = 5950 ms.
					int numChars = effect.Text.Length - ((int)(words.Length / 2f));  // Subtract one character for every two spaces in the string.
                    m_effectStoryBoard.BeginTime = TimeSpan.FromMilliseconds(1000 * ((double)words.Length + (double)numChars * .05));
				}
				m_effectStoryBoard.Begin();
				m_bIsPlayingEffect = true;
			}
			else if (effect.Sound.NaturalDuration == Duration.Automatic || effect.Sound.NaturalDuration == TimeSpan.Zero)
			{
				IsHitTestVisible = true;
				m_effectPanel.Opacity = (double)m_fadeOutAnimation.From;
				if (effect.Background != null)
				{
					m_effectPanel.Background = effect.Background;
				}
				if (effect.Text != null)
				{
					if (effect.Font != null)
					{
						m_leftTextBlock.FontFamily = effect.Font;
						m_bottomTextBlock.FontFamily = effect.Font;
						m_rightTextBlock.FontFamily = effect.Font;
						m_topTextBlock.FontFamily = effect.Font;
					}
					m_leftTextBlock.Text = effect.Text;
					m_bottomTextBlock.Text = effect.Text;
					m_rightTextBlock.Text = effect.Text;
					m_topTextBlock.Text = effect.Text;
				}

				// This is a five-second fallback. If the media neither opens nor fails in that
				// time, the fade starts immediately so the queue cannot stall.
				DispatcherTimer soundLoadingTimer = new DispatcherTimer();
				soundLoadingTimer.Interval = TimeSpan.FromMilliseconds(5000);
				soundLoadingTimer.Tick += (sender, e) =>
				{
					soundLoadingTimer.Stop();
					if (!m_bIsPlayingEffect)
					{
						m_effectStoryBoard.BeginTime = TimeSpan.Zero;
						m_effectStoryBoard.Begin();
						m_bIsPlayingEffect = true;
					}
				};
				soundLoadingTimer.Start();

				// Sound hasn't been loaded yet... load it first then count its duration.
				effect.Sound.SetManualPlayback(true);
				effect.Sound.Position = TimeSpan.Zero;

				// Once the media opens, its length is known, and the fade is delayed until the
				// sound has finished playing.
				effect.Sound.MediaOpened += (sender, e) =>
				{
					soundLoadingTimer.Stop();
					effect.Sound.Play();

					// These handlers are added on every play, so they may also fire for later
					// effects that use the same MediaElement. The flag stops a second Begin for
					// the current one.
					if (!m_bIsPlayingEffect)
					{
						m_effectStoryBoard.BeginTime = effect.Sound.NaturalDuration.TimeSpan;
						m_effectStoryBoard.Begin();
						m_bIsPlayingEffect = true;
					}
				};
				// When the media fails, the fallback timer is cancelled and the fade starts at
				// once.
				effect.Sound.MediaFailed += (sender, e) =>
				{
					if (!m_bIsPlayingEffect)
					{
						soundLoadingTimer.Stop();
						m_effectStoryBoard.BeginTime = TimeSpan.Zero;
						m_effectStoryBoard.Begin();
						m_bIsPlayingEffect = true;
					}
				};
				effect.Sound.Play();
			}
			else
			{
				// Sound length is known.
				IsHitTestVisible = true;
				m_effectPanel.Opacity = (double)m_fadeOutAnimation.From;
				if (effect.Background != null)
				{
					m_effectPanel.Background = effect.Background;
				}
				if (effect.Text != null)
				{
					if (effect.Font != null)
					{
						m_leftTextBlock.FontFamily = effect.Font;
						m_bottomTextBlock.FontFamily = effect.Font;
						m_rightTextBlock.FontFamily = effect.Font;
						m_topTextBlock.FontFamily = effect.Font;
					}
					m_leftTextBlock.Text = effect.Text;
					m_bottomTextBlock.Text = effect.Text;
					m_rightTextBlock.Text = effect.Text;
					m_topTextBlock.Text = effect.Text;
				}

				// Sound has an original length. Play it when it is known. 
				effect.Sound.SetManualPlayback(true);
				effect.Sound.Position = TimeSpan.Zero;
				effect.Sound.Play();
				// The text stays fully visible for the sound's length, then fades out over
				// FadeOutDuration.
				m_effectStoryBoard.BeginTime = effect.Sound.NaturalDuration.TimeSpan;
				m_effectStoryBoard.Begin();
				m_bIsPlayingEffect = true;
			}
		}

        // Called when SAPI Speech Completes
        void m_SpeechHandler_SpeechCompleted(object sender, EventArgs e)
        {
            // The speech has already played, so the fade starts immediately.
            m_effectStoryBoard.BeginTime = TimeSpan.Zero;
			m_effectStoryBoard.Begin();
			m_bIsPlayingEffect = true;
        }
	}
}
