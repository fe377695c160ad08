/*
 * Supplies the fixed test grid, which runs from 1000 to 1018 nm in 10 points spaced 2 apart, and
 * builds Serie and Spectra objects and plain arrays on it. MakeSpectra sends series through
 * Serie2spc so the tests use the same input path as real spectra. The static constructor sets the
 * invariant culture on the current thread.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;

namespace Alligator.Tests
{
    /// <summary>Builds series and spectra on a small grid for the tests.</summary>
    internal static class TestData
    {
        /// <summary>
        /// The step is (1018 − 1000)/(10 − 1) = 2 nm.
        /// </summary>
        public const float Sw = 1000, Ew = 1018;
        public const int Nw = 10;

        static TestData()
        {
            // This applies only to the thread that first touches the class.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public static Serie MakeSerie(float[][] spectra, float[][] labs, params string[] constituents)
        {
            // Ew comes from the first spectrum's length at 2 nm steps, so 10 points end at 1018
            // and longer arrays stretch the range.
            var serie = new Serie { Name = "serie", Description = "test series", Nw = spectra[0].Length, Sw = Sw, Ew = Sw + 2 * (spectra[0].Length - 1), xUnit = "nm", yUnit = "log(1/R)" };
            for (int c = 0; c < constituents.Length; c++)
                serie.constituents.Add(new Constituent(c, constituents[c], "%", true, false));
            for (int i = 0; i < spectra.Length; i++)
                serie.samples.Add(new Sample { Name = "S" + (i + 1), Id = "id" + (i + 1), Spect = spectra[i], Lab = labs == null ? new float[0] : labs[i] });
            return serie;
        }

        /// <summary>Spectra as the instrument hands them in: through Serie2spc.</summary>
        public static Spectra MakeSpectra(params float[][] spectra)
        {
            return Alligator.Serie2spc(MakeSerie(spectra, null));
        }

        /// <summary>A smooth spectrum on the test grid with the given offset and slope.</summary>
        public static float[] Spectrum(float offset, float slope, int nw = Nw)
        {
            var s = new float[nw];
            // With offset 0 and slope 0, point 9 is 0.81.
            for (int i = 0; i < nw; i++) s[i] = offset + slope * i + 0.01f * i * i;
            return s;
        }

        public static double[] Points(float[] spectrum)
        {
            var d = new double[spectrum.Length];
            // Copies the floats into doubles, as the PCA mean vector needs.
            for (int i = 0; i < d.Length; i++) d[i] = spectrum[i];
            return d;
        }
    }
}
