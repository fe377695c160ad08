/*
 * Checks PLS prediction with a hand-built two-factor model whose scores and results can be worked
 * out by hand. MakePlsModel sets unit weight and loading vectors and a mean spectrum of 1, so each
 * score is a spectrum point less 1. Expected gives the adjusted result for either factor. The test
 * compares single predictions, gH and batch results, and how the model's version string changes
 * the second factor's score.
 */
using System.Collections.ObjectModel;
using Xunit;

namespace Alligator.Tests
{
    public class PlsTests
    {
        /// <summary>
        /// Regression rows for factors 0 and 1 differ only at point 1, so the two factors' results
        /// differ by that point's value.
        /// </summary>
        internal static readonly float[][] B = { new float[] { 1, 0, 0, 0, 0, 0, 0, 0, 0, 2 }, new float[] { 1, 1, 0, 0, 0, 0, 0, 0, 0, 2 } };

        /// <summary>A two-factor PLS model on the test grid; factor k predicts B0 + B[k] · spectrum.</summary>
        internal static PLSModel MakePlsModel(string name)
        {
            var m = new PLSModel
            {
                Name = name, Unit = "%", Nw = TestData.Nw, Eqa_nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew,
                Factor = 2, Mean = 10, Slope_adjustment = 2, Bias_adjustment = 0.5, xUnit = "nm", yUnit = "log(1/R)",
                XMean = new double[TestData.Nw], Oi = new byte[TestData.Nw], Der = new int[5], key = "",
            };
            // With XMean 1 at every point, the centred spectrum is s - 1; Oi is 1 at every point.
            for (int x = 0; x < TestData.Nw; x++) { m.Oi[x] = 1; m.XMean[x] = 1; }
            for (int f = 0; f < 2; f++)
            {
                // Both factors have B0 3 and PLSSS 4. Factor f's weight and loading are 1 at point
                // f only, so its score is the centred value at point f.
                var factor = new PLSFactor { B0 = 3, B = B[f], PLSSS = 4, Scores = new double[] { -1, 0, 1 } };
                factor.Weights = new double[TestData.Nw];
                factor.Loadings = new double[TestData.Nw];
                factor.Weights[f] = 1;
                factor.Loadings[f] = 1;
                m.factors.Add(factor);
            }
            return m;
        }

        /// <summary>
        /// Applies the slope about the mean, then the bias: with y = 13, 13 * 2 - 10 * 1 + 0.5 =
        /// 16.5.
        /// </summary>
        internal static float Expected(float[] spectrum, int factor, float slope = 2, float bias = 0.5f, float mean = 10)
        {
            float y = 3;
            for (int x = 0; x < spectrum.Length; x++) y += B[factor][x] * spectrum[x];
            return y * slope - mean * (slope - 1) + bias;
        }

        [Fact]
        public void PlsPredictsOneSpectrumAndASetAtTheChosenFactor()
        {
            PredictionNew p = Alligator.Models2nmdl(new ObservableCollection<PLSModel> { MakePlsModel("Protein") });
            float[] s1 = TestData.Spectrum(1, 0.1f), s2 = TestData.Spectrum(2, -0.1f);

            // The last argument picks factor 1, the second factor, for results[0].
            Assert.Equal(0, p.predict(s1, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));
            Assert.Equal(Expected(s1, 1), p.results[0], 3);
            Assert.Equal(2, p.scores[0].Length);
            Assert.Equal(s1[0] - 1, p.scores[0][0], 4);
            // H after two factors: (score0² + score1²) / PLSSS / 2.
            float h = ((s1[0] - 1) * (s1[0] - 1) + (s1[1] - 1) * (s1[1] - 1)) / 4 / 2;
            Assert.Equal(h, p.gHs[0], 4);

            p.PrepareSTD();
            Assert.Equal(0, p.calculate(TestData.MakeSpectra(s1, s2)));
            // The batch run fills l_erg[sample][constituent][factor] for both factors.
            Assert.Equal(Expected(s2, 0), p.l_erg[1][0][0], 3);
            Assert.Equal(Expected(s2, 1), p.l_erg[1][0][1], 3);

            // Models after 0.12.5.40 take each score from the spectrum less the earlier factors' parts.
            foreach (string version in new[] { "0.12.4.50", "0.12.5.41", "Alligator 1.4.2" })
            {
                PLSModel m = MakePlsModel("Protein");
                // Factor 0's loading now also covers point 1, so removing factor 0's part changes
                // point 1 by the first score.
                m.factors[0].Loadings[1] = 1;
                m.Alligator_version = version;
                PredictionNew q = Alligator.Models2nmdl(new ObservableCollection<PLSModel> { m });
                Assert.Equal(0, q.predict(s2, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));
                Assert.Equal(version == "0.12.4.50" ? s2[1] - 1 : s2[1] - 1 - (s2[0] - 1), q.scores[0][1], 4);
            }
        }
    }
}
