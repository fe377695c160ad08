/*
 * Tests the prediction engine by building MLR, PCA and PLS models, converting them with the
 * Alligator conversion methods, and checking results, distances and return codes against values
 * worked out by hand. Spectra come from Curved, a nonlinear shape on the TestData grid, so a test
 * can apply a scale, offset, slope or cosine interferent and show that a pretreatment cancels it.
 * Predict wraps the plain predict call and needs a zero return before it reads results. Batch
 * checks call PrepareSTD before calculateMLR or calculatePCA. They then read l_erg or l_H, which
 * are indexed by spectrum first and model second.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace Alligator.Tests
{
    public class PredictionTests
    {
        /// <summary>
        /// The base shape is 1 + 0.1·i + 0.05·i² + 0.3·sin(i); for example, i = 2 gives about
        /// 1.673. Scale multiplies only this shape; offset, slope·i and extra·cos(i) are added
        /// after it, so Curved(0, 0, 0, 1) is just cos(i).
        /// </summary>
        static float[] Curved(float scale = 1, float offset = 0, float slope = 0, float extra = 0)
        {
            var s = new float[TestData.Nw];
            for (int i = 0; i < s.Length; i++)
                s[i] = scale * (float)(1 + 0.1 * i + 0.05 * i * i + 0.3 * Math.Sin(i)) + offset + slope * i + extra * (float)Math.Cos(i);
            return s;
        }

        /// <summary>
        /// Uses the same grid and units the models are built on, so a nonzero code means a real
        /// failure; it returns only the first model's value.
        /// </summary>
        static float Predict(PredictionNew p, float[] s, int type = 1)
        {
            Assert.Equal(0, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", type));
            return p.results[0];
        }

        [Fact]
        public void MlrPredictsFromItsTermsForOneSpectrumAndASet()
        {
            var model = new MLRModel { Name = "Fat", Nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew, Mean = 4, B0 = 1.5f, Slope_adjustment = 1, Bias_adjustment = 0.2, Der = new int[5] };
            // With 1000 nm in steps of 2, Wl 1004 is index 2, the point Dp 3 names; expected reads
            // s[2] for it.
            model.terms.Add(new MLRTerm { Dp = 3, Wl = 1004, B = 2, Mean = 1, Sd = 0.5f });
            // Sd 0 keeps this term out of gHs: the check on gHs[0] uses only the first term's
            // squared z-score, (s[2] − 1)² / 0.5², divided by the two terms.
            model.terms.Add(new MLRTerm { Dp = 8, Wl = 1014, B = -1, Mean = 2, Sd = 0 });
            // LogValue makes the model raise 10 to its linear sum before the adjustments, so
            // results[1] is 2·10^(0.2 + 0.5·(s[2] − 1)) + 0.5.
            var logModel = new MLRModel { Name = "Ash", Nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew, Mean = 0, B0 = 0.2f, Slope_adjustment = 2, Bias_adjustment = 0.5, LogValue = true, Der = new int[5] };
            logModel.terms.Add(new MLRTerm { Dp = 3, Wl = 1004, B = 0.5f, Mean = 1, Sd = 0.5f });
            PredictionNew p = Alligator.MLRModels2nmdl(new ObservableCollection<MLRModel> { model, logModel });
            float[] s1 = Curved(), s2 = Curved(1.2f);
            // The sum is intercept, plus each B·(point − term mean), plus the 0.2 bias, with slope
            // 1; the model-level Mean of 4 does not enter it.
            Func<float[], float> expected = s => 1.5f + (s[2] - 1) * 2 - (s[7] - 2) + 0.2f;

            // For s1, s[2] ≈ 1.673 and s[7] ≈ 4.347, so the expected value is 1.5 + 1.346 − 2.347
            // + 0.2 ≈ 0.699.
            Assert.Equal(expected(s1), Predict(p, s1, 2), 4);
            Assert.Equal((s1[2] - 1) * (s1[2] - 1) / 0.25f / 2, p.gHs[0], 4);
            Assert.Equal(2 * Math.Pow(10, 0.2 + (s1[2] - 1) * 0.5) + 0.5, p.results[1], 3);

            p.PrepareSTD();
            Assert.Equal(0, p.calculateMLR(TestData.MakeSpectra(s1, s2)));
            // This reads the second spectrum and the first model, which shows that the batch order
            // follows the MakeSpectra arguments.
            Assert.Equal(expected(s2), p.l_erg[1][0][0], 4);
        }

        [Fact]
        public void PcaDistanceGrowsWithTheDistanceFromTheModel()
        {
            // XSd and Oi are left all zero and XMean is the unshifted curve, so a shifted Curved
            // spectrum differs from the mean by a uniform offset.
            var model = new PCAModel { Name = "Grain", Nw = TestData.Nw, Eqa_nw = TestData.Nw, Sw = TestData.Sw, Ew = TestData.Ew, Rf = 1, Der = new int[5],
                                       XMean = TestData.Points(Curved()), XSd = new double[TestData.Nw], Oi = new byte[TestData.Nw] };
            for (int f = 0; f < 2; f++)
            {
                var weights = new double[TestData.Nw];
                // Factor 0 is uniform. Factor 1 is +1 on the first five points and −1 on the last
                // five, so a uniform offset has zero score on it.
                for (int k = 0; k < weights.Length; k++) weights[k] = f == 0 ? 1 / Math.Sqrt(TestData.Nw) : (k < 5 ? 1 : -1) / Math.Sqrt(TestData.Nw);
                model.factors.Add(new PCAFactor { Eigenvalue = 0.5, Weights = weights, Selected = f == 1 });
            }
            PredictionNew p = Alligator.PCAModel2nmdl(model);

            p.predict(Curved(1, 0.1f), TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 6);
            float near = p.gHs[0];
            p.predict(Curved(1, 0.5f), TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 6);
            // An offset of 0.1 scores 0.1·√10 on the uniform factor; its square, 0.1, over the
            // eigenvalue 0.5 gives 0.2, written here as 0.01·10/0.5.
            Assert.Equal(0.01 * 10 / 0.5, near, 4);
            Assert.True(p.gHs[0] > near);

            p.PrepareSTD();
            Assert.Equal(0, p.calculatePCA(TestData.MakeSpectra(Curved(1, 0.1f), Curved(1, 0.5f))));
            Assert.Equal(near, p.l_H[0][0][0], 4);
            // An offset of 0.5 gives 0.25·10/0.5 = 5, which matches the growth checked on single
            // predictions.
            Assert.Equal(0.25 * 10 / 0.5, p.l_H[1][0][0], 4);

            // With a transfer model on the model's grid, a wider spectrum is trimmed to the grid, then standardized.
            model.Mn = "M1";
            PredictionNew q = Alligator.PCAModel2nmdl(model);
            // Each point becomes 1.1·x + 0.1 on exactly the model's grid.
            Alligator.TModel2Nmdl(Transfer(TestData.Sw, TestData.Ew, TestData.Nw), q, 0);
            float[] wide = new float[TestData.Nw + 2];
            Array.Copy(Curved(1, 0.1f), 0, wide, 1, TestData.Nw);
            // This end point is far from the curve, and the last added point stays 0, so any
            // untrimmed point would change the distance.
            wide[0] = 5;
            Assert.Equal(0, q.predict(Curved(1, 0.1f), TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "S7", "S7 to M1", 6));
            float standardized = q.gHs[0];
            Assert.Equal(0, q.predict(wide, TestData.Nw + 2, TestData.Sw - 2, TestData.Ew + 2, "nm", "log(1/R)", "S7", "S7 to M1", 6));
            Assert.Equal(standardized, q.gHs[0], 4);
        }

        /// <summary>A PLS model whose second factor weights inner points only, with the given pretreatment.</summary>
        static PredictionNew Pretreated(int scatter, int[] der)
        {
            PLSModel m = PlsTests.MakePlsModel("Protein");
            // Only the inner points 2, 4 and 6 carry weight, so pretreatments that leave their end
            // points unfilled do not affect the prediction.
            m.factors[1].B = new float[] { 0, 0, 1, 0, -2, 0, 3, 0, 0, 0 };
            m.Scatter = scatter;
            m.Der = der;
            m.Mscmean = Curved();
            // The EMSC interferent is cos(i), the same term that Curved adds through extra.
            m.Emscmean = Curved(0, 0, 0, 1);
            return Alligator.Models2nmdl(new ObservableCollection<PLSModel> { m });
        }

        [Theory]
        [InlineData(2, "scale")]          // SNV: divided by the standard deviation
        [InlineData(102, "offset")]       // SNV, centred
        [InlineData(1, "scale")]          // SNV, then detrend
        [InlineData(3, "baseline")]       // detrend
        [InlineData(4, "msc")]            // MSC on the model's mean spectrum
        [InlineData(4, "small")]          // MSC of a spectrum that varies by small amounts
        [InlineData(5, "emsc")]           // EMSC on the model's mean spectrum and its interferent
        public void ScatterCorrectionMakesThePredictionBlindToWhatItCorrects(int scatter, string change)
        {
            PredictionNew p = Pretreated(scatter, new int[5]);
            // "small" is 0.01·curve + 1, an exact linear function of the MSC mean. "emsc" is
            // 1.5·curve + 0.2 + 0.4·cos(i), which the mean and the interferent span.
            float[] changed = change == "scale" ? Curved(2) : change == "offset" ? Curved(1.5f, 0.7f) : change == "baseline" ? Curved(1, 0.3f, 0.05f)
                            : change == "msc" ? Curved(2, 0.3f) : change == "small" ? Curved(0.01f, 1) : Curved(1.5f, 0.2f, 0, 0.4f);

            float reference = Predict(p, Curved());
            Assert.Equal(reference, Predict(p, changed), 3);
            // Without scatter correction the two spectra must predict differently, which shows the
            // equality above comes from the correction.
            Assert.NotEqual(Predict(Pretreated(0, new int[5]), Curved()), Predict(Pretreated(0, new int[5]), changed), 3);
        }

        [Theory]
        [InlineData(1, 1, 2, 1, 1)]       // gap derivative
        [InlineData(2, 1, 1, 1, 0)]       // Norris derivative
        [InlineData(3, 1, 2, 2, 2)]       // Savitzky-Golay first derivative
        public void DerivativesMakeThePredictionBlindToAnOffset(int method, int order, int gap, int window, int polynomial)
        {
            // The array fills Der in the order method, order, gap, window, polynomial.
            PredictionNew p = Pretreated(0, new[] { method, order, gap, window, polynomial });

            float reference = Predict(p, Curved());
            // An offset of 0.7 on every point must leave the prediction unchanged to three
            // decimals after the derivative.
            Assert.Equal(reference, Predict(p, Curved(1, 0.7f)), 3);
            Assert.NotEqual(3 * 2 - 10 + 0.5f, reference, 3);
        }

        [Fact]
        public void PretreatmentFiltersGiveExactValuesUpToTheirUnfilledEnds()
        {
            var p = new PredictionNew();
            Func<int, Func<int, float>, float[]> series = (n, f) => { var x = new float[n]; for (int i = 0; i < n; i++) x[i] = f(i); return x; };
            // Rounding to three decimals lets float noise pass exact array equality.
            Func<float[], float[]> rounded = v => v.Select(a => (float)Math.Round(a, 3)).ToArray();

            // Continuum removal: the hull runs straight from each end down to the point below the chord.
            float[] cr = p.cr(new float[] { 4, 4, 4, 1, 4, 4, 4 }, 7);
            Assert.Equal(rounded(new[] { 0, 1 / 3f, 1, 0, 1, 1 / 3f, 0 }), rounded(cr));

            // Norris third and fourth differences of a 3-point mean, on a cubic and a quartic: 6 / 3^3 and 24 / 4.
            float[] third = p.NRableit(series(12, i => i * i * i), 3, 1, 1, 12);
            // For this call, postoffset is 4.
            Assert.Equal(4, p.postoffset);
            // The third difference is filled from index 1 to index 7, and index 0 and index 8 stay
            // 0.
            Assert.Equal(rounded(new[] { 0f, 6 / 27f, 6 / 27f, 0 }), rounded(new[] { third[0], third[1], third[7], third[8] }));
            float[] fourth = p.NRableit(series(12, i => i * i * i * i), 4, 1, 1, 12);
            // Only indices 5 and 6 of the fourth difference are filled; indices 4 and 7 are still
            // 0.
            Assert.Equal(new[] { 0f, 6, 6, 0 }, rounded(new[] { fourth[4], fourth[5], fourth[6], fourth[7] }));

            // Savitzky-Golay first derivative of a quadratic, with two points on the left and one on the right.
            float[] sg = p.SG(series(10, i => i * i), 1, 2, 1, 2, 10);
            // The derivative of i² is 2i, so indices 2, 5 and 8 give 4, 10 and 16 exactly.
            Assert.Equal(new[] { 4f, 10, 16 }, rounded(new[] { sg[2], sg[5], sg[8] }));

            // A convolution with an even number of coefficients leaves out the last one.
            float[] x = series(8, i => i * i);
            // The coefficients are passed as a comma-separated string.
            Assert.Equal(p.Convolution(x, "1,2,1", 8), p.Convolution(x, "1,2,1,0", 8));
        }

        [Fact]
        public void TransferModelStandardizesSpectraOfItsSourceInstrument()
        {
            PLSModel m = PlsTests.MakePlsModel("Protein");
            m.Mn = "M1";
            PredictionNew p = Alligator.Models2nmdl(new ObservableCollection<PLSModel> { m });
            Assert.Equal("S7 to M1", Alligator.TModel2Nmdl(Transfer(TestData.Sw, TestData.Ew, TestData.Nw), p, 0));
            float[] s = Curved(), standardized = Curved(1.1f, 0.1f);

            // Source S7 with the transfer model gives the same result as the model applied
            // directly to 1.1·s + 0.1.
            Assert.Equal(0, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "S7", "S7 to M1", 1));
            Assert.Equal(PlsTests.Expected(standardized, 1), p.results[0], 3);

            // The model's own instrument, with an empty transfer name, predicts the raw spectrum.
            Assert.Equal(0, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "M1", "", 1));
            Assert.Equal(PlsTests.Expected(s, 1), p.results[0], 3);
            // Code −11 means source S7 without a transfer; −13 means source S8 does not match the
            // transfer's source.
            Assert.Equal(-11, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "S7", "", 1));
            Assert.Equal(-13, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "S8", "S7 to M1", 1));
            p.mns = "M2";
            // After the model instrument is changed to M2, the transfer to M1 no longer fits, and
            // the result is −12.
            Assert.Equal(-12, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "S7", "S7 to M1", 1));

            // A transfer grid wider than the spectrum is refused, also for an equivalent unit name; one that is
            // coarser than the model cannot standardize the spectrum, and the prediction fails.
            Alligator.TModel2Nmdl(Transfer(TestData.Sw - 2, TestData.Ew + 2, TestData.Nw + 2), p, 0);
            Assert.Equal(-1, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "S7", "S7 to M1", 1));
            Assert.Equal(-1, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "absorbance", "S7", "S7 to M1", 1));
            // Five points over the same range is coarser than the 10-point model grid.
            Alligator.TModel2Nmdl(Transfer(TestData.Sw, TestData.Ew, 5), p, 0);
            Assert.Equal(-201, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", "S7", "S7 to M1", 1));
        }

        /// <summary>A transfer model from instrument S7 to M1 on nw points from sw to ew: 1.1 x + 0.1.</summary>
        static TModel Transfer(float sw, float ew, int nw)
        {
            // Sq is left all zero, and Ns is 2.
            var t = new TModel { Name = "S7 to M1", Sn = "S7", Mn = "M1", Nw = nw, Sw = sw, Ew = ew, Ns = 2,
                                 Bias = new double[nw], Slope = new double[nw], Sq = new double[nw] };
            for (int k = 0; k < nw; k++) { t.Bias[k] = 0.1; t.Slope[k] = 1.1; }
            return t;
        }

        [Fact]
        public void PredictRejectsBadInputAndSpectraThatDoNotFitTheModel()
        {
            PredictionNew p = Alligator.Models2nmdl(new ObservableCollection<PLSModel> { PlsTests.MakePlsModel("Protein") });
            float[] s = Curved();

            // The asserted codes are: −101 for zero points, −102 for a range of 1000 to 1000.5,
            // −103 for types 0 and 7, and −104 for 11 points over a 10-element array.
            Assert.Equal(-101, p.predict(s, 0, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));
            Assert.Equal(-102, p.predict(s, TestData.Nw, 1000, 1000.5f, "nm", "log(1/R)", 1));
            Assert.Equal(-103, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 0));
            Assert.Equal(-104, p.predict(s, 11, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));
            Assert.Equal(-10, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "cm-1", "log(1/R)", 1));
            Assert.Equal(-11, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "reflectance", 1));
            // "absorbance" is accepted like "log(1/R)", while "cm-1" and "reflectance" are
            // refused.
            Assert.Equal(0, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "absorbance", 1));
            // A grid starting at 1004, or one with only 5 points, does not fit the model and
            // returns −2.
            Assert.Equal(-2, p.predict(s, TestData.Nw, 1004, 1022, "nm", "log(1/R)", 1));
            Assert.Equal(-2, p.predict(s, 5, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));
            Assert.Equal(-103, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 7));

            // A factor beyond the model's, and an MSC without its reference spectrum, fail the prediction.
            p.factor[0] = 5;
            Assert.Equal(-1, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));
            PredictionNew msc = Pretreated(4, new int[5]);
            msc.mscmean[0] = null;
            Assert.Equal(-201, msc.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 1));
        }
    }
}
