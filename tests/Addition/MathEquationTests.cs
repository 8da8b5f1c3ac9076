using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Addition;
using Xunit;

namespace Tests.Addition
{
    public class MathEquationTests
    {
        private static DenominationModel Model(int value, int count)
        {
            DenominationModel model = new DenominationModel();
            Assert.True(model.Deserialize(new XElement("Denomination", new XAttribute("count", count), value)));
            return model;
        }

        [Fact]
        public void AnswerCanBeMadeFromThePieces()
        {
            List<DenominationModel> pieces = new List<DenominationModel> { Model(25, 2), Model(100, 1) };
            // Sums of any subset of 25, 25, 100.
            int[] reachable = { 25, 50, 100, 125, 150 };
            bool sawAddition = false, sawSubtraction = false;
            for (int i = 0; i < 200; ++i)
            {
                MathEquation equation = MathEquation.GetRandomEquation(pieces);
                Assert.Contains(equation.Answer, reachable);
                if (equation.MathOperator == MathOperator.Addition)
                {
                    sawAddition = true;
                    Assert.InRange(equation.LeftOperand, 1, equation.Answer);
                    Assert.Equal(equation.Answer, equation.LeftOperand + equation.RightOperand);
                }
                else
                {
                    sawSubtraction = true;
                    Assert.Equal(MathOperator.Subtraction, equation.MathOperator);
                    Assert.InRange(equation.LeftOperand, equation.Answer, 3 * 150 / 2);
                    Assert.Equal(equation.Answer, equation.LeftOperand - equation.RightOperand);
                }
            }
            Assert.True(sawAddition && sawSubtraction);
        }

        [Fact]
        public void NoPiecesGiveZeroPlusZero()
        {
            MathEquation equation = MathEquation.GetRandomEquation(new List<DenominationModel>());
            Assert.Equal("0 + 0 = 0", equation.ToString("I", true));
        }

        [Fact]
        public void FingersAnswerStaysBetweenOneAndTheMaximum()
        {
            for (int i = 0; i < 200; ++i)
            {
                Assert.InRange(MathEquation.GetRandomEquation(10).Answer, 1, 10);
            }
        }

        [Fact]
        public void CurrencyFormatShowsHundredths()
        {
            MathEquation equation = new MathEquation();
            equation.MathOperator = MathOperator.Subtraction;
            equation.LeftOperand = 250;
            equation.RightOperand = 25;
            Assert.Equal("$2.50 - $0.25 = $2.25", equation.ToString("C", new CultureInfo("en-US"), true));
            Assert.Equal("250 - 25", equation.ToString("I", false));
        }
    }
}
