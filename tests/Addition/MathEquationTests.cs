extern alias AdditionApp;
using System.Collections.Generic;
using System.Globalization;
using AdditionApp::Addition;
using Xunit;

namespace Tests.Addition
{
    // GetRandomEquation draws from mivaVel's TableManager.Random, whose class holds WPF fields and
    // does not load under Mono: only the paths before the first draw and the equation itself run here.
    public class MathEquationTests
    {
        [Fact]
        public void NoPiecesGiveZeroPlusZero()
        {
            MathEquation equation = MathEquation.GetRandomEquation(new List<DenominationModel>());
            Assert.Equal("0 + 0 = 0", equation.ToString("I", true));
        }

        [Fact]
        public void OperandsGiveTheAnswerAndCurrencyShowsHundredths()
        {
            MathEquation equation = new MathEquation();
            equation.MathOperator = MathOperator.Subtraction;
            equation.LeftOperand = 250;
            equation.RightOperand = 25;
            Assert.Equal("$2.50 - $0.25 = $2.25", equation.ToString("C", new CultureInfo("en-US"), true));
            Assert.Equal("250 - 25", equation.ToString("I", false));

            equation.MathOperator = MathOperator.Addition;
            equation.RightOperand = 30;
            Assert.Equal(280, equation.Answer);
        }
    }
}
