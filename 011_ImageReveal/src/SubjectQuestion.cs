namespace ImageReveal
{
    //Used to generate multiple questions per subject
    public class SubjectQuestion
    {
        /// <summary>
        /// One pair per question, so a subject can appear in several entries.
        /// </summary>
        public int subjectId { get; set; }
        public int questionId { get; set; }
    }
}
