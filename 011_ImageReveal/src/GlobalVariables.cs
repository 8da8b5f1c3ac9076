/*
 * Static state shared across the app's windows and controls: the correct answer, response counts,
 * each player's answers, game length and the selected subject.
 */
using mivaVel.Overlay;

namespace ImageReveal
{
    class GlobalVariables
    {
        public static int correctAnswer;
        public static int numberOfResponses = 0;
        public static int playersAnswers = 0;
        /// <summary>
        /// Holds four entries, indexed 0 to 3.
        /// </summary>
        public static int[] playerRespond = new int[4];
        public static int GameLength = 1;
        public static int endlessCounter = 0;
        public static int selectedSubject;
        public static AudioMode[] audioModes;
        public static string[] audioContents;
    }
}
