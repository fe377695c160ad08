using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using Xunit;

namespace Alligator.Tests
{
    public class LocalTests
    {
        const int LibrarySize = 16;

        static float[] LibrarySpectrum(int m)
        {
            var s = new float[TestData.Nw];
            double b = Math.Sin(m * 1.3), c = Math.Cos(m * 0.7);
            for (int i = 0; i < s.Length; i++) s[i] = (float)(1 + 0.2 * b * i + c * Math.Exp(-(i - 5) * (i - 5) / 4.0) + 0.01 * m);
            return s;
        }

        /// <summary>The mean of library spectra 3 and 9: an unknown that lies between two library samples.</summary>
        static float[] Between()
        {
            float[] between = new float[TestData.Nw];
            for (int i = 0; i < between.Length; i++) between[i] = (LibrarySpectrum(3)[i] + LibrarySpectrum(9)[i]) / 2;
            return between;
        }

        static float LabValue(int m) { return (float)(10 + 2 * Math.Sin(m * 1.3) + 3 * Math.Cos(m * 0.7)); }

        /// <summary>
        /// Writes the library where the LOCAL model names it (its Source, below the model file's folder,
        /// which is the root here) and converts the model.
        /// </summary>
        static PredictionNew MakeLocal(int outlierPasses, int badSample, string logdir = null, string subtype = "PLS")
        {
            LOCALModel model = LocalModel("Starch", WriteSerie("library", LibrarySpectrum, m => LabValue(m) + (m == badSample ? 8f : 0f), "Starch"), subtype);
            model.OutlierPasses = outlierPasses;
            return Convert(logdir, model);
        }

        /// <summary>Writes a series of LibrarySize spectra in a new folder and gives its path as a model names it (backslashes, from the root).</summary>
        static string WriteSerie(string name, Func<int, float[]> spectrum, Func<int, float> lab, params string[] constituents)
        {
            var spectra = new float[LibrarySize][];
            var labs = new float[LibrarySize][];
            for (int m = 0; m < LibrarySize; m++) { spectra[m] = spectrum(m); labs[m] = constituents.Select(c => lab(m)).ToArray(); }
            string dir = Path.Combine(Path.GetTempPath(), "alligator-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            Alligator.SerializeObject(Path.Combine(dir, name + ".spectra"), TestData.MakeSerie(spectra, labs, constituents));
            return (dir + "/" + name).TrimStart('/').Replace('/', '\\');
        }

        static LOCALModel LocalModel(string name, string library, string subtype = "PLS")
        {
            var model = new LOCALModel
            {
                Name = name, Source = library, Database = library, Nw = TestData.Nw, Eqa_nw = TestData.Nw,
                Sw = TestData.Sw, Ew = TestData.Ew, Rf = 1, Mean = 10, Slope_adjustment = 1, Bias_adjustment = 0,
                SelectionRule = 1, TOutlier = 1.5, HOutlier = 100, FStartFactor = 1, FStopFactor = 3, SubType = subtype, Der = new int[5]
            };
            model.submodels.Add(new LOCALSubmodel { Selected = true, NoSamples = 10, Startfactor = 3, Stopfactor = 3 });
            return model;
        }

        static PredictionNew Convert(string logdir, params LOCALModel[] models)
        {
            Alligator.localoutput = logdir != null;
            Alligator.log_dir = logdir ?? "";
            PredictionNew p = Alligator.LOCALModels2nmdl(new ObservableCollection<LOCALModel>(models));
            Alligator.localoutput = false;
            Assert.True(p != null, Alligator.errormessage);
            p.PrepareSTD();
            return p;
        }

        static void Run(PredictionNew p, Spectra unknowns)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            Assert.Equal(0, p.calculateLOCAL(unknowns));
            for (int t = 0; t < 600 && p.running; t++) Thread.Sleep(100);
            Assert.False(p.running);
        }

        [Fact]
        public void LocalPredictsEachUnknownFromItsNearestLibrarySamples()
        {
            PredictionNew p = MakeLocal(0, -1);
            float[] between = Between();

            Run(p, TestData.MakeSpectra(LibrarySpectrum(4), between));

            Assert.Equal(LabValue(4), p.l_erg[0][0][0], 1);
            Assert.Equal((LabValue(3) + LabValue(9)) / 2, p.l_erg[1][0][0], 0);
            Assert.StartsWith("S", p.l_Neighbor[0][0][0]);
            Assert.NotEqual("S5", p.l_Neighbor[0][0][0]);
            Assert.True(p.l_H[0][0][0] > 0 && p.l_nH[0][0][0] >= 0);

            p.running = false;
            Assert.Equal(0, p.predict(LibrarySpectrum(4), TestData.Nw, TestData.Sw, TestData.Ew, "nm", "log(1/R)", 3));
            for (int t = 0; t < 600 && p.running; t++) Thread.Sleep(100);
            Assert.Equal(LabValue(4), p.l_erg[0][0][0], 1);

            // Modified PLS scales each residual column by its standard deviation for the weights.
            PredictionNew modified = MakeLocal(0, -1, null, "mPLS");
            Run(modified, TestData.MakeSpectra(LibrarySpectrum(4), between));
            Assert.Equal(LabValue(4), modified.l_erg[0][0][0], 1);

            // With one factor, gH and nH come from factor 0.
            PredictionNew one = MakeLocal(0, -1);
            one.StartFactor[0] = one.StopFactor[0] = 1;
            Run(one, TestData.MakeSpectra(between));
            Assert.True(one.l_H[0][0][0] > 0 && one.l_nH[0][0][0] > 0 && one.l_nH[0][0][0] < 1000);

            // Asked for more neighbours than the library has samples with lab values: all of them are taken.
            PredictionNew all = MakeLocal(0, -1);
            all.NoSamples[0] = LibrarySize + 4;
            Run(all, TestData.MakeSpectra(LibrarySpectrum(4)));
            Assert.Equal(LabValue(4), all.l_erg[0][0][0], 1);

            // A Savitzky-Golay derivative that leaves more points unfilled at the start than at the end.
            PredictionNew derived = MakeLocal(0, -1);
            int[] sg = { 3, 1, 2, 1, 2 };
            for (int d = 0; d < sg.Length; d++) derived.der[0, d] = sg[d];
            Run(derived, TestData.MakeSpectra(LibrarySpectrum(4)));
            Assert.Equal(LabValue(4), derived.l_erg[0][0][0], 1);
        }

        [Fact]
        public void EachConstituentTakesItsOwnLibraryPointsAndRepeatSeries()
        {
            // A library marked as pretreated and reduced is used as it stands. With no pretreatment and every
            // point kept, it selects as the plain library, here one without a description, does, also in a
            // range that starts inside the grid.
            string library = WriteSerie("library", LibrarySpectrum, LabValue, "Starch");
            PredictionNew plain = Convert(null, LocalModel("Starch", library)), reduced = Convert(null, LocalModel("Starch", library));
            plain.l_db[0].fileinfo = null;
            reduced.l_db[0].fileinfo = "pretreated+reduced: -1";
            float[] between = Between();
            foreach (PredictionNew q in new[] { plain, reduced })
            {
                q.range[0] = new float[] { 1008, 1008, 1008, TestData.Ew, TestData.Ew, TestData.Ew };
                Run(q, TestData.MakeSpectra(between));
            }
            Assert.Equal(plain.l_Neighbor[0][0][0], reduced.l_Neighbor[0][0][0]);
            Assert.Equal(plain.l_erg[0][0][0], reduced.l_erg[0][0][0], 4);

            // A constituent without a repeat series after one with a series fits without it.
            string both = WriteSerie("library", LibrarySpectrum, LabValue, "Starch", "Protein");
            string repeats = WriteSerie("repeats", LibrarySpectrum, m => 0, "Starch");
            LOCALModel starch = LocalModel("Starch", both), protein = LocalModel("Protein", both);
            starch.RepeatSet = repeats;
            starch.RFactor = 1;
            starch.submodels[0].NoSamples = 12;
            PredictionNew p = Convert(null, starch, protein);
            Run(p, TestData.MakeSpectra(LibrarySpectrum(4)));
            Assert.Equal(LabValue(4), p.l_erg[0][1][0], 1);
        }

        [Fact]
        public void OutlierPassesDropAFarOffLibrarySampleAndTheWorkbookListsIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alligator-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            PredictionNew p = MakeLocal(2, 5, dir);

            Run(p, TestData.MakeSpectra(LibrarySpectrum(4), LibrarySpectrum(7)));

            Assert.Equal(LabValue(4), p.l_erg[0][0][0], 1);
            string[] files = Directory.GetFiles(dir, "*LOCAL_detailed_output_*.xlsx");
            Assert.Single(files);
            using (var book = new XLWorkbook(files[0]))
            {
                // The sheet of the first constituent: the first unknown's outliers are listed below their
                // heading, after the ten selected samples.
                var sheet = book.Worksheet(2);
                Assert.Equal("Outlier samples:", sheet.Cell(26, 1).GetString());
                Assert.Equal("S6", sheet.Cell(27, 1).GetString());
            }
        }
    }
}
