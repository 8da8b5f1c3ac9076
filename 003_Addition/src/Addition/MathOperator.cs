/*
 * Lists the operators an equation can use.
 */
namespace Addition
{
    public enum MathOperator
    {
        Addition,
        Subtraction,
        /// <summary>
        /// COUNT is not an operator; it is the exclusive bound for random selection.
        /// </summary>
        COUNT
    }
}
