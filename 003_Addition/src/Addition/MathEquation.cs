/*
 * Models a one-step addition or subtraction question and generates random ones. One generator
 * derives the answer from a set of denominations, choosing each available unit with even odds,
 * then splits it into operands. The other picks operands under an answer cap. The operand setters
 * recompute Answer from the operator in effect, so the operator must be set before the operands.
 * ToString overloads print the equation as plain integers or, with "c", as currency amounts in
 * hundredths.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using mivaVel.Table;

namespace Addition
{
    public class MathEquation
    {
        // A denomination counts toward the answer when a random number is > 0.5
        private const double SELECTION_THRESHOLD = .5;

        /// <summary>
        /// Default values give Addition with all numbers zero, the result of either early return
        /// below.
        /// </summary>
        private MathOperator m_MathOperator;
        private int m_LeftOperand;
        private int m_RightOperand;
        private int m_Answer;

        /// <summary>
        /// Builds an equation whose answer is a random sum of the available denominations.
        /// </summary>
        public static MathEquation GetRandomEquation(List<DenominationModel> denominations)
        {
            MathEquation randomEquation = new MathEquation();

            // We can't generate a random equation if we don't have denominations to base it off of
            if (denominations.Count == 0)
            {
                return randomEquation;
            }

            // Total value
            int total = 0;
            // Total is the full value on hand, used only to cap the subtraction left operand.
            foreach (DenominationModel denomination in denominations)
            {
                total += denomination.Value * denomination.Count;
            }

            // Answer
            int answer = 0;
            // Every single unit is tried on its own: with Value 25 and Count 3 there are three
            // coin flips, so this denomination adds 0, 25, 50 or 75.
            foreach (DenominationModel denomination in denominations)
            {
                for (int i = 0; i < denomination.Count; ++i)
                {
                    // Does this denomination add to the answer?
                    if (TableManager.Random.NextDouble() > SELECTION_THRESHOLD)
                    {
                        answer += denomination.Value;
                    }
                }
            }

            // Nothing selected; use a single denomination's value
            if (answer == 0)
            {
                // When every flip fails, one denomination that has units left supplies the answer.
                List<DenominationModel> available = denominations.FindAll(d => d.Count > 0);
                if (available.Count == 0)
                {
                    return randomEquation;
                }
                answer = available[TableManager.Random.Next(available.Count)].Value;
            }

            // Next's upper bound is exclusive, so COUNT is never chosen. The operator is set first
            // because the operand setters below recompute Answer from it.
            randomEquation.MathOperator = (MathOperator)TableManager.Random.Next((int)MathOperator.COUNT);
            switch (randomEquation.MathOperator)
            {
                case MathOperator.Addition:
                    // With answer 7, left is 1 to 7 and right is 7 minus left, so right may be 0.
                    randomEquation.LeftOperand = TableManager.Random.Next(1, answer + 1);
                    randomEquation.RightOperand = answer - randomEquation.LeftOperand;
                    break;
                case MathOperator.Subtraction:
                    // Left ranges from answer to 3*total/2: with total 10 and answer 4, Next(12)
                    // gives 0 to 11, so left is 4 to 15 and right is 0 to 11.
                    randomEquation.LeftOperand = (TableManager.Random.Next((3 * total / 2) - answer + 1)) + answer;
                    randomEquation.RightOperand = randomEquation.LeftOperand - answer;
                    break;
            }

            return randomEquation;
        }

        /// <summary>
        /// Caps the answer at answerMaxValue, which should be at least 1; below zero Random.Next
        /// throws.
        /// </summary>
        public static MathEquation GetRandomEquation(int answerMaxValue)
        {
            MathEquation randomEquation = new MathEquation();

            randomEquation.MathOperator = (MathOperator)TableManager.Random.Next((int)MathOperator.COUNT);
            randomEquation.LeftOperand = TableManager.Random.Next(1, answerMaxValue + 1);

            switch (randomEquation.MathOperator)
            {
                case MathOperator.Addition:
                    // With max 10 and left 4, right is 0 to 6, so the sum is 4 to 10.
                    randomEquation.RightOperand = TableManager.Random.Next(answerMaxValue - randomEquation.LeftOperand + 1);
                    break;
                case MathOperator.Subtraction:
                    // Right is 0 to left-1, so the difference is 1 to left.
                    randomEquation.RightOperand = TableManager.Random.Next(randomEquation.m_LeftOperand);
                    break;
            }

            return randomEquation;
        }

        public override string ToString()
        {
            // Prints the enum name, not a symbol, as in "3 Addition 4 = 7".
            return m_LeftOperand + " " + m_MathOperator + " " + m_RightOperand + " = " + m_Answer;
        }

        public string ToString(string format)
        {
            // The shorter overloads pass the current thread's culture, with showAnswer true unless
            // given.
            return (this.ToString(format, Thread.CurrentThread.CurrentCulture, true));
        }

        public string ToString(bool showAnswer)
        {
            return (this.ToString("", Thread.CurrentThread.CurrentCulture, showAnswer));
        }

        public string ToString(string format, bool showAnswer)
        {
            return (this.ToString(format, Thread.CurrentThread.CurrentCulture, showAnswer));
        }

        public string ToString(string format, IFormatProvider culture, bool showAnswer)
        {
            string leftOperand = "";
            string rightOperand = "";
            string answer = "";
            // An operator outside Addition and Subtraction leaves the symbol empty.
            string operatorSymbol = "";

            switch (m_MathOperator)
            {
                case MathOperator.Addition:
                    operatorSymbol = "+";
                    break;
                case MathOperator.Subtraction:
                    operatorSymbol = "-";
                    break;
            }

            switch (format)
            {
                case "c":
                case "C":
                    // Values are taken as hundredths: 250 formatted with "C" under en-US gives
                    // "$2.50".
                    leftOperand = ((double)m_LeftOperand / 100.0).ToString(format, culture);
                    rightOperand = ((double)m_RightOperand / 100.0).ToString(format, culture);
                    answer = ((double)m_Answer / 100.0).ToString(format, culture);
                    break;
                default:
                    // Other format strings, and the culture, are ignored; the integers print as
                    // they are.
                    leftOperand = m_LeftOperand.ToString();
                    rightOperand = m_RightOperand.ToString();
                    answer = m_Answer.ToString();
                    break;
            }

            if (showAnswer)
            {
                return (leftOperand + " " + operatorSymbol + " " + rightOperand + " = " + answer);
            }
            else
            {
                return (leftOperand + " " + operatorSymbol + " " + rightOperand);
            }
        }

        /// <summary>
        /// Gets or sets this equation's math operator
        /// </summary>
        public MathOperator MathOperator
        {
            get { return m_MathOperator; }
            set { m_MathOperator = value; }
        }

        public int LeftOperand
        {
            get { return m_LeftOperand; }
            set
            {
                m_LeftOperand = value;
                // With Addition, setting left 3 then right 4 gives Answer 3, then 7; only the
                // second value is final.
                CalculateAnswer();
            }
        }

        public int RightOperand
        {
            get { return m_RightOperand; }
            set
            {
                m_RightOperand = value;
                CalculateAnswer();
            }
        }

        public int Answer
        {
            get { return m_Answer; }
        }

        /// <summary>
        /// Answer follows the operator at the time of the call; setting MathOperator later does not
        /// recompute it, and any other operator leaves it unchanged.
        /// </summary>
        private void CalculateAnswer()
        {
            switch (m_MathOperator)
            {
                case MathOperator.Addition:
                    m_Answer = m_LeftOperand + m_RightOperand;
                    break;
                case MathOperator.Subtraction:
                    m_Answer = m_LeftOperand - m_RightOperand;
                    break;
            }
        }
    }
}
