namespace mivaVel.Preview
{
    /// <summary>
    /// The interface of the preview page.
    /// </summary>
    public interface INavigable
    {
        /// <summary>
        /// Gets a value indicating whether next question is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if next question is supported.
        /// </value>
        bool IsNextQuestionSupported { get; }

        /// <summary>
        /// Gets a value indicating whether previous question is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if previous question is supported.
        /// </value>
        bool IsPrevQuestionSupported { get; }

        /// <summary>
        /// Go to next question.
        /// </summary>
        void NextQuestion();

        /// <summary>
        /// Go to previous question.
        /// </summary>
        void PrevQuestion();
    }
}
