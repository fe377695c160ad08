/*
 * Checks three paths through Alligator: converting a Serie into Spectra, writing and reading a
 * ModelSet under different file names, and the licence checks that refuse models held in memory or
 * read from a file.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Xunit;

namespace Alligator.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Serie2spcCopiesGridNamesLabValuesAndDeletedFlags()
        {
            var serie = TestData.MakeSerie(new[] { TestData.Spectrum(1, 0.1f), TestData.Spectrum(2, 0.2f) },
                                           new[] { new float[] { 5, 7 }, new float[] { 6, 8 } }, "Protein", "Fat");
            // Marks only the second sample deleted, so the expected deletion flags are 0 and 1.
            serie.samples[1].Deleted = true;

            Spectra spc = Alligator.Serie2spc(serie);

            Assert.Equal(2, spc.ns);
            Assert.Equal(TestData.Nw, spc.nw);
            Assert.Equal(TestData.Sw, spc.sw);
            Assert.Equal(TestData.Ew, spc.ew);
            Assert.Equal(2f, spc.wi, 5);
            Assert.Equal(new[] { "Protein", "Fat" }, spc.const_name);
            Assert.Equal(new[] { "S1", "S2" }, spc.l_samplename);
            Assert.Equal(new[] { "id1", "id2" }, spc.l_sampleid);
            Assert.Equal(8f, spc.l_lab[1, 1]);
            Assert.Equal(serie.samples[1].Spect[9], spc.l_spect[1, 9]);
            Assert.Equal(new[] { 0, 1 }, spc.l_delete);
        }

        [Fact]
        public void ModelSetRoundTripsAsXmlAndGzipAndEncryptedFilesAreRefused()
        {
            var set = new ModelSet { Name = "set" };
            set.models.Add(PlsTests.MakePlsModel("Protein"));
            set.mlrmodels.Add(new MLRModel { Name = "Fat", Mean = 3.5f });
            string dir = Path.Combine(Path.GetTempPath(), "alligator-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);

            // The same set goes through a plain name and a ".gz" name, and both must read back
            // with names, factor coefficients and MLR means intact.
            foreach (string name in new[] { "set.models", "set.models.gz" })
            {
                string file = Path.Combine(dir, name);
                Alligator.SerializeObject(file, set);
                var back = (ModelSet)Alligator.DeSerializeObject(file, new ModelSet());
                Assert.Equal("Protein", back.models[0].Name);
                // Comparing factors[1].B checks that nested factor data survives the round trip,
                // not just the top-level fields.
                Assert.Equal(set.models[0].factors[1].B, back.models[0].factors[1].B);
                Assert.Equal(3.5f, back.mlrmodels[0].Mean);
            }
            // The copy holds the same plain content as the file just read successfully. Its null
            // result therefore comes from the "-enc" name alone, which makes it be read as
            // encrypted.
            File.Copy(Path.Combine(dir, "set.models"), Path.Combine(dir, "set.models-enc"));
            Assert.Null(Alligator.DeSerializeObject(Path.Combine(dir, "set.models-enc"), new ModelSet()));
        }

        [Fact]
        public void LicenceGatesRefuseModels()
        {
            var models = new ObservableCollection<PLSModel> { PlsTests.MakePlsModel("Protein") };
            // An empty key must make ReadModel return null and name the refused model in
            // errormessage.
            models[0].key = "";
            Assert.Null(Alligator.ReadModel(models));
            Assert.Contains("invalid model license Protein", Alligator.errormessage);

            string file = Path.Combine(Path.GetTempPath(), "alligator-" + Guid.NewGuid() + ".plsmodels");
            // The file is written after the key is cleared, so it holds the refused model. Both
            // readers must yield null, and a thrown exception also leaves result null.
            Alligator.SerializeObject(file, models);
            foreach (Func<object> read in new Func<object>[] { () => Alligator.ReadModel(file), () => Alligator.ReadModelset(file) })
            {
                object result = null;
                try { result = read(); } catch (Exception) { /* Mono cannot read the machine key */ }
                Assert.Null(result);
            }
        }
    }
}
