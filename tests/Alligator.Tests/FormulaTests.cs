/*
 * Checks formulas at three levels: calculateCalc filling formula columns of a table, an equation
 * constituent computed during predict, and SY_Execute on its own for precedence, associativity and
 * malformed input.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Alligator.Tests
{
    public class FormulaTests
    {
        public FormulaTests()
        {
            // xUnit runs this constructor before each test. The evaluator parses numbers with the
            // current culture, so this fixes the dot as decimal point.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void CalculateCalcFillsFormulaColumnsFromEarlierColumns()
        {
            var p = new PredictionNew();
            var names = new List<string> { "A", "B", "C", "D", "E", "F", "G", "H" };
            // Each formula fills the column after the two data columns, in order. With A = 4 and B
            // = 100: 4 + 200 = 204, SQRT(4) = 2, LOG10(100) = 2, the true branch gives 40 and the
            // false branch gives B = 100.
            var formulas = new List<string> { "A + 2 * B", "SQRT(A)", "LOG10(B)", "if (A > 1) A * 10 else B", "if (A < 1) A * 10 else B", "A + Z" };
            float[][] rows = { new float[] { 4, 100, 0, 0, 0, 0, 0, 0 } };

            p.calculateCalc(names, formulas, 1, 8, rows);

            Assert.Equal(204f, rows[0][2], 3);
            Assert.Equal(2f, rows[0][3], 3);
            Assert.Equal(2f, rows[0][4], 3);
            Assert.Equal(40f, rows[0][5], 3);
            Assert.Equal(100f, rows[0][6], 3);
            // The last formula names Z, which is not a column, and the cell is expected to hold
            // 999.999.
            Assert.Equal(999.999f, rows[0][7], 3);
        }

        [Fact]
        public void EquationConstituentIsComputedFromTheConstituentsBeforeIt()
        {
            // Eqa_nw 0 with a formula in Description makes this constituent an equation over the
            // constituents listed before it.
            var equation = new PLSModel { Name = "Ratio", Eqa_nw = 0, Description = "Protein * 2 + 1", Nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew };
            PredictionNew p = Alligator.Models2nmdl(new ObservableCollection<PLSModel> { PlsTests.MakePlsModel("Protein"), equation });
            float[] s = TestData.Spectrum(1, 0.1f);

            Assert.Equal(0, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));

            Assert.Equal(PlsTests.Expected(s, 1), p.results[0], 3);
            Assert.Equal(PlsTests.Expected(s, 1) * 2 + 1, p.results[1], 3);
        }

        /// <summary>
        /// Examples: "2 + 3 * 4 ^ 2" gives 2 + 3 × 16 = 50, "3 r 27 * 2" gives 3 × 2 = 6, and "2 l
        /// 1" gives ln 1 = 0.
        /// </summary>
        [Theory]
        [InlineData("2 + 3 * 4 ^ 2", 50)]
        [InlineData("( 2 + 3 ) * 4", 20)]
        [InlineData("2 ^ 3 ^ 2", 512)]
        [InlineData("- 2 ^ 2", -4)]
        [InlineData("10 - 4 - 3", 3)]
        [InlineData("7 % 4", 3)]
        [InlineData("3 r 27 * 2", 6)]
        [InlineData("2 l 1", 0)]
        [InlineData("2 g 8", 3)]
        public void ShuntingYardKeepsPrecedenceAndAssociativity(string formula, double expected)
        {
            Assert.Equal(expected, new PredictionNew().SY_Execute(formula), 9);
        }

        [Theory]
        [InlineData("( 2 + 3")]
        [InlineData("2 + 3 )")]
        [InlineData("2 *")]
        [InlineData("A + 1")]
        public void ShuntingYardRejectsMalformedFormulas(string formula)
        {
            Assert.ThrowsAny<System.Exception>(() => new PredictionNew().SY_Execute(formula));
        }
    }
}
