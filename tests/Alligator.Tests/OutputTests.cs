/*
 * Checks how PredictionGrams results are written out: CSV rows from writeLIMS, formatted rows or
 * name-value lines from createOutput, a label file for a printer path, and a receipt printed
 * through a print queue. Each test first runs Predicted, which loads calibrations and predicts and
 * calculates one fixed sample, so l_erg and l_H hold its values. Product supplies the constituent
 * names and units. Expected strings are built from the same l_erg and l_H values with the number
 * formats each output uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Alligator.Tests
{
    /// <summary>
    /// xUnit runs the tests of one named collection one after another, so these do not overlap
    /// other tests in the pls_lv collection.
    /// </summary>
    [Collection("pls_lv")]
    public class OutputTests
    {
        static readonly float[] Sample = TestData.Spectrum(1.5f, 0.1f);

        static PredictionGrams Predicted()
        {
            // Both calls must return 0; calculate fills l_erg[0] and l_H[0] for the one sample,
            // and the expected strings read them.
            PredictionGrams p = GramsTests.LoadCalibrations();
            Assert.Equal(0, p.predict(Sample, TestData.Nw, TestData.Sw, TestData.Ew, "log(1/R)"));
            Assert.Equal(0, p.calculate(TestData.MakeSpectra(Sample)));
            return p;
        }

        static CalModel Product()
        {
            // The expected outputs show Protein with two decimals and "%", and Fat with one
            // decimal and "g/kg".
            var file = new ModelFile("grain.cal", "", "", "G1", false, "", new List<Const>
            {
                new Const("p", "Protein", 0, 1, "%", 2, true, 1, 0, 0, 0, 0),
                new Const("f", "Fat", 0, 1, "g/kg", 1, false, 2, 0, 0, 0, 0)
            });
            return new CalModel { Name = "Grain", ModelFiles = new List<ModelFile> { file } };
        }

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alligator-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void WriteLimsAppendsRowsWithOneHeaderOrOneFilePerSample()
        {
            PredictionGrams p = Predicted();
            string dir = NewFolder();
            string file = Path.Combine(dir, "lims");

            // With no format or product, ".csv" is added to the path and each call appends a row,
            // with a header written on the first call only: two calls give three lines.
            Assert.Equal(0, p.writeLIMS(file, "wheat 1", "", null, null));
            Assert.Equal(0, p.writeLIMS(file, "wheat 2", "", null, null));

            string[] lines = File.ReadAllLines(file + ".csv");
            Assert.Equal(3, lines.Length);
            Assert.Equal("Sample name,Protein,gH,Fat,gH", lines[0]);
            // The default row gives each value with three decimals and each gH with two.
            Assert.Equal("wheat 2," + p.l_erg[0][0].ToString("F3") + "," + p.l_H[0][0].ToString("F2") + "," + p.l_erg[0][1].ToString("F3") + "," + p.l_H[0][1].ToString("F2"), lines[2]);

            // Fileformat 1 writes a new file for this sample instead of appending. Single fails
            // unless exactly one file in the folder has a name starting with 2.
            var format = new OutputFormat { Fileformat = 1, Separator = ";", Orientation = 0, Sequence = "Sample - Sample name;Prediction - Constituent 1..n" };
            Assert.Equal(0, p.writeLIMS(dir.Replace('/', '\\') + "\\lims", "wheat 3", "", format, Product()));
            string perSample = Directory.GetFiles(dir, "2*.csv").Single();
            Assert.Equal(new[] { "Sample name;Protein;Fat", "wheat 3;" + p.l_erg[0][0].ToString("F2") + " %;" + p.l_erg[0][1].ToString("F1") + " g/kg" },
                         File.ReadAllLines(perSample));
        }

        [Fact]
        public void CreateOutputBuildsRowsAndNameValuePairs()
        {
            PredictionGrams p = Predicted();
            var format = new OutputFormat { Separator = ",", Orientation = 0, Sequence = "Sample - Sample name;User defined field 1;Product - Product code;Prediction - Constituent, gH, nH 1..n" };

            // The text after "///" reads "Lot: 7", which becomes the column Lot with the value 7;
            // the nH columns stay empty.
            string row = p.createOutput("wheat", "harvest///Lot: 7", format, Product(), false, false);
            string[] lines = row.Split('\n');
            Assert.Equal("Sample name,Lot,Product code,Protein,Protein-gH,Protein-nH,Fat,Fat-gH,Fat-nH", lines[0]);
            Assert.Equal("wheat,7,G1," + p.l_erg[0][0].ToString("F2") + " %," + p.l_H[0][0].ToString("F2") + ",," + p.l_erg[0][1].ToString("F1") + " g/kg," + p.l_H[0][1].ToString("F2") + ",", lines[1]);
            // With the fifth argument true, only the data row is returned, without the header.
            Assert.Equal(row.Substring(row.IndexOf('\n') + 1), p.createOutput("wheat", "harvest///Lot: 7", format, Product(), true, false));
            // Columns follow the order of the Sequence entries: all values, then all nH, then all
            // gH.
            format.Sequence = "Prediction - Constituent 1..n;Prediction - nH 1..n;Prediction - gH 1..n";
            string[][] cells = p.createOutput("wheat", "", format, Product(), false, false).Split('\n').Select(l => l.Split(',')).ToArray();
            Assert.Equal(new[] { "Protein", "Fat", "Protein-nH", "Fat-nH", "Protein-gH", "Fat-gH" }, cells[0]);
            Assert.Equal(new[] { p.l_erg[0][0].ToString("F2") + " %", p.l_erg[0][1].ToString("F1") + " g/kg", "", "", p.l_H[0][0].ToString("F2"), p.l_H[0][1].ToString("F2") }, cells[1]);

            // Orientation 2 writes one "name,value" line per field. Constituent lines have an
            // empty name, and the sample's name reads SampleName.
            format.Orientation = 2;
            format.Sequence = "Sample - Sample name;User defined field 1;Prediction - Constituent 1..n";
            Assert.Equal("SampleName,wheat\nLot,7\n," + p.l_erg[0][0].ToString("F2") + " %\n," + p.l_erg[0][1].ToString("F1") + " g/kg\n",
                         p.createOutput("wheat", "harvest///Lot: 7", format, Product(), false, false));
        }

        /// <summary>
        /// Shared by both print tests: a space separator and one field per line.
        /// </summary>
        static readonly OutputFormat Receipt = new OutputFormat { Separator = " ", Orientation = 2, Sequence = "Sample - Sample name;Prediction - Constituent 1..n" };

        [Fact]
        public void PrintOutWritesAZebraLabelAndRefusesOtherPrinters()
        {
            PredictionGrams p = Predicted();
            // printOut gets a home folder with BlueScan/Temp already made, and UserProfile points
            // to it; the variable is process-wide.
            string home = NewFolder();
            Directory.CreateDirectory(Path.Combine(home, "BlueScan", "Temp"));
            Environment.SetEnvironmentVariable("UserProfile", home);
            // The printer is a plain file path, so the label text can be read back.
            string printer = Path.Combine(home, "zebra-port");

            Assert.Equal(0, p.printOut(printer, "wheat", "", Receipt, Product()));

            string value = p.l_erg[0][0].ToString("F2");
            // The label is ZPL: ^XA opens it, each field sits 50 dots below the one before, the
            // third field is empty, and ^XZ closes it.
            Assert.Equal(new[] { "^XA", "^FO50,50 ^ADN,32,18 ^FDSampleName wheat^FS", "^FO50, 100 ^ADN,32,18 ^FDProtein: " + value + " %^FS", "^FO50, 150 ^ADN,32,18 ^FD^FS", "^XZ" },
                         File.ReadAllLines(printer));
            // A printer name such as lpt1 is refused with -1.
            Assert.Equal(-1, p.printOut("lpt1", "wheat", "", Receipt, Product()));
        }

        [Fact]
        public void PrintOutPrintsAReceiptOnAnEpsonPrinter()
        {
            // The printer is the CUPS queue EPSON_TM that prints to PDF (see .ci/run); cups-pdf writes to its Out folder.
            string outDir = File.ReadAllLines("/etc/cups/cups-pdf.conf").Single(l => l.StartsWith("Out ")).Substring(4).Trim();
            // Files present before printing are noted, so only a new PDF counts.
            var before = new HashSet<string>(Directory.GetFiles(outDir, "*.pdf"));
            PredictionGrams p = Predicted();

            Assert.Equal(0, p.printOut("EPSON_TM", "wheat", "", Receipt, Product()));

            string pdf = null;
            // Polls up to 300 times at 100 ms, 30 seconds in all, for a new non-empty PDF.
            for (int t = 0; t < 300 && pdf == null; t++)
            {
                Thread.Sleep(100);
                pdf = Directory.GetFiles(outDir, "*.pdf").FirstOrDefault(f => !before.Contains(f) && new FileInfo(f).Length > 0);
            }
            Assert.NotNull(pdf);
            // Waits another half second, since a non-empty file may still be growing.
            Thread.Sleep(500);
            var text = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            // pdftotext output is trimmed and blank lines are dropped, so only the printed lines
            // remain; the receipt is expected to hold the name and the Protein line.
            string[] lines = text.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            text.WaitForExit();
            Assert.Equal(new[] { "SampleName wheat", "Protein: " + p.l_erg[0][0].ToString("F2") + " %" }, lines);
        }
    }
}
