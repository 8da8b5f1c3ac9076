using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


using System.Windows.Media.Animation;

using mivaVel.Content;

namespace AdditionPlus
{
	/// <summary>
	/// Holds the activity's settings and its questions, and steps through them with a cursor.
	/// Loading is asynchronous; Loaded fires once the config and every question have finished.
	/// </summary>
	public class AdditionPlusActivity
	{
		#region XML keys

		private const string kAudioMode = "audioMode";

        private const string kAudioContent = "audioContent";

		private const string kNone = "none";

		private const string kSpeak = "speak";

		private const string kSpell = "spell";

        private const string kFile = "file";
		
		#endregion


		public event ContentEventHandler Loaded;

		/// <summary>
		/// Creates a new AdditionPlusActivity instance.
		/// </summary>
		public AdditionPlusActivity()
		{
		}

		#region Private Members

		private List<AdditionPlusQuestion> m_questions = new List<AdditionPlusQuestion>();

		/// <summary>
		/// Starts at -1 so Question is null until NextQuestion is first called; the first call
		/// moves to index 0.
		/// </summary>
		private int m_iCurrentQuestionIndex = -1;
		
		private string m_sApplicationName;
		
		private string m_sVersion;
		
		private string m_sInstruction;

		private int m_iQuestionsToLoad, m_iQuestionsLoaded;

		private mivaVel.Overlay.AudioMode m_instructionAudioMode;

		private string m_instructionAudioContent;
		
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the name of the current application.
		/// </summary>
		public string ApplicationName
		{
			get { return m_sApplicationName; }
		}

		/// <summary>
		/// Gets the version number of the current application.
		/// </summary>
		public string Version
		{
			get { return m_sVersion; }
		}

		/// <summary>
		/// Gets the instruction to be spoken before the game starts.
		/// </summary>
		public string Instruction
		{
			get { return m_sInstruction; }
        }

        /// <summary>
        /// Gets the current question. 
        /// </summary>
        public AdditionPlusQuestion Question
        {
            get
            {
                if (m_iCurrentQuestionIndex >= 0 && m_iCurrentQuestionIndex < m_questions.Count)
                {
                    return m_questions[m_iCurrentQuestionIndex];
                }

                return null;
            }
		}

		/// <summary>
		/// Get the audio mode to use with the Instruction.
		/// </summary>
		public mivaVel.Overlay.AudioMode InstructionAudioMode
		{
			get { return m_instructionAudioMode; }
		}

		/// <summary>
		/// Gets the content of the Instruction (i.e. words to speak or word to spell).
		/// </summary>
		public string InstructionAudioContent
		{
			get { return m_instructionAudioContent; }
		}

        /// <summary>
        /// Gets the number of questions in the activity.
        /// </summary>
        public int QuestionsCount
        {
            get { return m_questions.Count; }
        }

		#endregion

		#region Public Methods

        /// <summary>
        /// Increments the current question index and returns the next question.
        /// </summary>
        /// <returns>The next AdditionPlusQuestion.</returns>
        public AdditionPlusQuestion NextQuestion()
        {
            // Can move one step past the last question, so Question returns null at the end; a
            // PreviousQuestion call from there returns to the last question.
            if (m_iCurrentQuestionIndex < m_questions.Count)
            {
                m_iCurrentQuestionIndex++;
            }

            return Question;
        }

        /// <summary>
        /// Decrements the current question index and returns the prevoius question.
        /// </summary>
        /// <returns>The previous AdditionPlusQuestion.</returns>
        public AdditionPlusQuestion PreviousQuestion()
        {
            // Never goes below 0, so once a question has been shown, going back can't return to
            // the "no question" state.
            if (m_iCurrentQuestionIndex > 0)
            {
                m_iCurrentQuestionIndex--;
            }

            return Question;
        }

		/// <summary>
		/// Loads all the questions for this activity. Sets the current question to the first question. 
		/// </summary>
		/// <returns>True if question were loaded.</returns>		
		public bool LoadConfig()
		{		
            ContentManager cmConfig = new ContentManager();            
            cmConfig.Loaded += new ContentEventHandler(Config_Loaded);
            cmConfig.LoadXml("config.xml");
			
			// Always returns true; load success or failure is only reported through the Loaded
			// event.
			return true;
		}

        /// <summary>
        /// Callback for load config
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Config_Loaded(object sender, ContentEventArgs e)
        {
			/* Check for load error */
			if(e.Cancelled || e.Error != null)
			{
				if(Loaded != null)
				{
					// Failures are reported as an error with a bare Exception, so listeners can
					// only tell that loading failed, not why.
					Loaded(this, new ContentEventArgs(new Exception()));
				}
				return;
			}
			
            XDocument xdConfig = e.Content as XDocument;
			
			/* Verify xml config file was loaded */
			if(xdConfig == null)
			{
				if(Loaded != null)
				{
					Loaded(this, new ContentEventArgs(new Exception()));
				}
				return;
			}
			
            XElement xeActivity = xdConfig.Element("TableApplication");
			
			/* Verify xml config file has valid format */
			if (xeActivity == null ) {
			    if(Loaded != null) {
			        Loaded(this, new ContentEventArgs(new Exception()));
                }
                return;
			}
			
			/* Gets application name and version */
            if (xeActivity.Attribute("name") != null)
            {
                m_sApplicationName = xeActivity.Attribute("name").Value;
            }

            if (xeActivity.Attribute("version") != null)
            {
                m_sVersion = xeActivity.Attribute("version").Value;
            }
			
			/* Determines the instruction audiofile */
            ContentManager Manager = new ContentManager();
            string sAudioPath = Manager.GetContentFolderForApp();
			
			/* Sets the audio to play intro.mp3 or intro.wav, if exists */
            if (System.IO.File.Exists(sAudioPath + "intro.mp3")) {
                m_instructionAudioContent = "intro.mp3";
                m_instructionAudioMode = mivaVel.Overlay.AudioMode.File;
            } else if (System.IO.File.Exists(sAudioPath + "intro.wav")) {
                m_instructionAudioContent = "intro.wav";
                m_instructionAudioMode = mivaVel.Overlay.AudioMode.File;
            }
			
			/* Overrides audio with the audio attribute */
	        if (xeActivity.Attribute("audio") != null)
            {
                // Takes priority over intro.mp3 or intro.wav and always sets File mode, whatever
                // the file on disk.
                m_instructionAudioContent = xeActivity.Attribute("audio").Value;
    	        m_instructionAudioMode = mivaVel.Overlay.AudioMode.File;
            }
			
			/* Finds Instructions tag. Verifies audio mode */
            XElement xeInstructions = xeActivity.Element("Instructions");

            if (xeInstructions != null)
            {
                m_sInstruction = xeInstructions.Value;

                if (xeInstructions.Attribute(kAudioMode) != null)
                {
                    string sAudioMode = xeInstructions.Attribute(kAudioMode).Value;
                    
					// Case-insensitive parse; a value that is not an AudioMode name throws here,
					// inside the load callback, before any question is read.
					m_instructionAudioMode = (mivaVel.Overlay.AudioMode)Enum.Parse(typeof(mivaVel.Overlay.AudioMode), sAudioMode, true);

                    if (m_instructionAudioMode == mivaVel.Overlay.AudioMode.Speak)
                    {
                        // In Speak mode the instruction text itself is spoken unless audioContent
                        // below replaces it.
                        m_instructionAudioContent = m_sInstruction;
                    }

					/* Overrides content with the audioContent attribute */
					if (xeInstructions.Attribute(kAudioContent) != null) {
                        // Only read when audioMode is present; without audioMode this attribute is
                        // ignored.
                        m_instructionAudioContent = xeInstructions.Attribute(kAudioContent).Value;
					}
                }
            }
			
			/* Gets all AddPlusQuestion tags */
            List<XElement> listQuestions = new List<XElement>(xdConfig.Descendants("AddPlusQuestion"));

            // The count is set before any question loads, so the completion check in
            // AdditionPlusQuestion_Loaded compares against the full total.
            m_iQuestionsToLoad = listQuestions.Count;
            m_iQuestionsLoaded = 0;
				
			
			/* Creates AdditionPlusQuestion */
            foreach (XElement xeEntry in listQuestions)
            {
	   			AdditionPlusQuestion question = new AdditionPlusQuestion();
                // Added in document order before loading, so the question order is fixed no matter
                // which load finishes first.
                m_questions.Add(question);

                question.Loaded += new ContentEventHandler(AdditionPlusQuestion_Loaded);
                question.LoadConfig(xeEntry);
            }
        }

        /// <summary>
        /// Callback for load config for AdditionPlusQuestion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AdditionPlusQuestion_Loaded(object sender, ContentEventArgs e)
        {
            if (sender is AdditionPlusQuestion == false)
            {
                return;
            }
            // Errors from a question are still counted as loaded. With zero questions this
            // callback never runs, so Loaded is never raised.
            m_iQuestionsLoaded++;

            // Equality test, so Loaded fires exactly once, when the last question reports back.
            if (m_iQuestionsToLoad == m_iQuestionsLoaded)
            {
                /*everything loaded*/
                if (Loaded != null)
                {
                    Loaded(this, new ContentEventArgs());
                }
            }
        }
		
		#endregion
    }
}
