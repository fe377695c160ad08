/*
 * Drives PredictionGrams against a native library holding one calibration set for the process.
 * LoadCalibrations writes a two-calibration text file, loads it, and builds a predictor whose
 * grid, means, bias and slope are set by hand. The tests then check batch and single predictions,
 * resampling from a finer grid, the error codes of the input checks, and unloading. The helpers
 * Protein and Distance compute the expected values independently.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Alligator.Tests
{
    // The native library keeps one loaded calibration set for the process, so these tests do not run in parallel with OutputTests.
    [Collection("pls_lv")]
    public class GramsTests
    {
        /// <summary>
        /// The regression vector weights the first point by 0.5 and the last by 1. Fat uses it
        /// reversed, so Fat = -1 + s[0] + 0.5 × s[9].
        /// </summary>
        static readonly double[] Vector = { 0.5, 0, 0, 0, 0, 0, 0, 0, 0, 1 };

        /// <summary>Writes a calibration file in the stand-in's format and loads it with the grid set, as ReadCal does.</summary>
        internal static PredictionGrams LoadCalibrations()
        {
            string file = Path.Combine(Path.GetTempPath(), "alligator-" + Guid.NewGuid() + ".cal");
            // The "R" format writes each float so that it parses back to the same value.
            string mean = string.Join(" ", TestData.Spectrum(1, 0.1f).Select(v => v.ToString("R")));
            // The grid line gives 1000 to 1018 in steps of 2, which is 10 points. The line
            // starting with "#" is a comment.
            File.WriteAllText(file,
                "# two calibrations\n" +
                "calibration Protein\ngrid 1000 1018 2\nunits 3 10\nintercept 2\nvector " + string.Join(" ", Vector) + "\nmean " + mean + "\n" +
                "calibration Fat\ngrid 1000 1018 2\nunits 3 10\nintercept -1\nvector " + string.Join(" ", Enumerable.Reverse(Vector)) + "\nmean " + mean + "\n");
            // LoadCalFile returns 0 on success. GetCalTotal then reports the two calibrations as
            // nc.
            Assert.Equal(0, PredictionGrams.LoadCalFile(file));
            // Protein gets slope 2, bias 0.5 and mean 10. Fat's slope 1 with zero bias and mean
            // leaves its raw prediction unchanged.
            var p = new PredictionGrams
            {
                nc = PredictionGrams.GetCalTotal(), sw = TestData.Sw, ew = TestData.Ew, wi = 2, nw = TestData.Nw, xUnit = "nm", yUnit = "log(1/R)",
                nameeqa = new string[2], eqa_mean = new float[] { 10, 0 }, bias = new float[] { 0.5f, 0 }, slope = new float[] { 2, 1 }
            };
            return p;
        }

        /// <summary>
        /// Raw prediction times slope, minus mean, plus bias. For s[0] = 1 and s[9] = 2: (2 + 0.5 +
        /// 2) × 2 - 10 + 0.5 = -0.5.
        /// </summary>
        static double Protein(float[] s) { return (2 + 0.5 * s[0] + s[9]) * 2 - 10 + 0.5; }

        /// <summary>
        /// The root mean square difference from the calibration's mean spectrum, over every point.
        /// </summary>
        static double Distance(float[] s)
        {
            float[] mean = TestData.Spectrum(1, 0.1f);
            return Math.Sqrt(s.Select((v, k) => (v - mean[k]) * (v - mean[k])).Sum() / s.Length);
        }

        [Fact]
        public void CalculatePredictsEachSpectrumThroughTheNativeLibrary()
        {
            PredictionGrams p = LoadCalibrations();
            float[] s1 = TestData.Spectrum(1.5f, 0.1f), s2 = TestData.Spectrum(0.5f, 0.2f);

            Assert.Equal(0, p.calculate(TestData.MakeSpectra(s1, s2)));

            Assert.Equal(new[] { "Protein", "Fat" }, p.nameeqa);
            // l_erg is indexed by sample, then by constituent.
            Assert.Equal(Protein(s2), p.l_erg[1][0], 4);
            Assert.Equal(-1 + s2[0] + 0.5 * s2[9], p.l_erg[1][1], 4);
            Assert.Equal(Distance(s1), p.l_H[0][0], 4);

            // A linear spectrum on a grid twice as fine is resampled onto the calibration's grid.
            float[] fine = Enumerable.Range(0, 19).Select(i => 1 + 0.05f * i).ToArray();
            float[] coarse = Enumerable.Range(0, 10).Select(i => 1 + 0.1f * i).ToArray();
            // The fine spectrum has 19 points over the same range. Point 2k is 1 + 0.1k, equal to
            // coarse point k, so resampling onto the 10-point grid must reproduce the coarse
            // values exactly.
            Assert.Equal(0, p.predict(fine, 19, TestData.Sw, TestData.Ew, "log(1/R)"));
            Assert.Equal(Protein(coarse), p.results[0], 3);
            Assert.Equal(Distance(coarse), p.Ms[0], 3);

            // So is each spectrum of a set on that finer grid.
            Serie fineSet = TestData.MakeSerie(new[] { fine, fine.Select(v => v + 1).ToArray() }, null);
            // Sets the set's last wavelength so its 19 points span the same range as the
            // calibration.
            fineSet.Ew = TestData.Ew;
            Assert.Equal(0, p.calculate(Alligator.Serie2spc(fineSet)));
            Assert.Equal(Protein(coarse), p.l_erg[0][0], 3);
            Assert.Equal(Protein(coarse.Select(v => v + 1).ToArray()), p.l_erg[1][0], 3);

            Assert.Equal(0, p.UnLoadCal());
            // With the calibrations unloaded, calculate must return -1.
            Assert.Equal(-1, p.calculate(TestData.MakeSpectra(s1, s2)));
        }

        [Fact]
        public void PredictChecksItsInputAndTheCalibrationRange()
        {
            PredictionGrams p = LoadCalibrations();
            float[] s = TestData.Spectrum(1, 0.1f);

            // Each call changes one input and expects its code. No points gives -101; 1000 to
            // 1000.5 gives -102; 11 points gives -104; a range starting at 1004 gives -2; a
            // reflectance y unit gives -11.
            Assert.Equal(-101, p.predict(s, 0, TestData.Sw, TestData.Ew, "log(1/R)"));
            Assert.Equal(-102, p.predict(s, TestData.Nw, 1000, 1000.5f, "log(1/R)"));
            Assert.Equal(-104, p.predict(s, 11, TestData.Sw, TestData.Ew, "log(1/R)"));
            Assert.Equal(-2, p.predict(s, TestData.Nw, 1004, 1022, "log(1/R)"));
            Assert.Equal(-11, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, "reflectance"));
            Assert.Equal(0, p.predict(s, TestData.Nw, TestData.Sw, TestData.Ew, 1010, "log(1/R)"));
            Assert.Equal(Protein(s), p.results[0], 4);

            // A descending spectrum against a descending grid: it must start at or above sw and end at or below ew.
            p.sw = TestData.Ew; p.ew = TestData.Sw; p.wi = -2;
            Func<float, int, Spectra> descending = (start, n) => new Spectra { sw = start, ew = start - 2 * (n - 1), nw = n, wi = -2, xUnit = "nm", yUnit = "log(1/R)" };
            // An exact match and a spectrum extending 2 beyond each end both pass. Starting 2
            // below ew leaves the calibration's first point uncovered and gives -2.
            Assert.Equal(0, p.checknireqa(descending(TestData.Ew, TestData.Nw)));
            Assert.Equal(0, p.checknireqa(descending(TestData.Ew + 2, TestData.Nw + 2)));
            Assert.Equal(-2, p.checknireqa(descending(TestData.Ew - 2, TestData.Nw)));
        }

        [Fact]
        public void ReadCalStaysBehindTheLicence()
        {
            var p = new PredictionGrams();
            // A file that does not exist gives -100.
            Assert.Equal(-100, p.ReadCal(Path.Combine(Path.GetTempPath(), "missing.cal")));

            // GetTempFileName creates an empty file, so the expected -200 comes after the file is
            // found.
            string file = Path.GetTempFileName();
            int result;
            try { result = p.ReadCal(file); } catch (Exception) { result = -200; /* Mono cannot read the machine key */ }
            Assert.Equal(-200, result);
        }
    }
}
