using System;

namespace Converters.Models.Version11To12
{
    /// <summary>
    /// Enum to represent the question's anchor directions.
    /// </summary>
    public enum QuestionAnswerAnchor
    {
        Top,
        Left,
        Right,
        Bottom
    }

    /// <summary>
    /// Enum to represent the convergence rules.
    /// </summary>
    public enum Rules
    {
        MajorityRules,
        AllMustAgree,
        FirstWins
    }
}
