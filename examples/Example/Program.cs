// The caller's part, as an instrument program does it: read a model file, predict one spectrum,
// print each constituent. The licence checks stay in force: where they refuse, their answer is printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Alligator.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Returns 2 on wrong usage, 1 when the model cannot be read or the prediction fails,
            // and 0 on success.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <model file (*.plsmodels, *.mlrmodels)> <spectrum file (wavelength value per line)>");
                return 2;
            }
            var wavelengths = new List<float>();
            var values = new List<float>();
            foreach (string line in File.ReadAllLines(args[1]))
            {
                // Fields may be separated by spaces, tabs or semicolons. Lines with fewer than two
                // fields are skipped, and fields after the second are ignored.
                string[] parts = line.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) continue;
                // Numbers are parsed with the invariant culture, so the spectrum file uses a dot
                // as its decimal point whatever the machine's settings.
                wavelengths.Add(float.Parse(parts[0], CultureInfo.InvariantCulture));
                values.Add(float.Parse(parts[1], CultureInfo.InvariantCulture));
            }

            PredictionNew predictor;
            try
            {
                predictor = Alligator.ReadModel(args[0]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The model was not read: " + e.Message);
                return 1;
            }
            // ReadModel can fail either by throwing or by returning null with the reason in
            // Alligator.errormessage, so both cases are handled.
            if (predictor == null)
            {
                Console.Error.WriteLine("The model was not read: " + Alligator.errormessage);
                return 1;
            }

            // The type is 2 when ".mlrmodels" occurs anywhere in the path, ignoring case, and 1
            // otherwise.
            int type = args[0].ToLower().Contains(".mlrmodels") ? 2 : 1;
            int result = predictor.predict(values.ToArray(), values.Count, wavelengths[0], wavelengths[wavelengths.Count - 1], "nm", "log(1/R)", type);
            // A negative code means failure, and the predictor holds the reason in its
            // errormessage.
            if (result < 0)
            {
                Console.Error.WriteLine("Prediction failed (" + result + "): " + predictor.errormessage);
                return 1;
            }
            // Prints one line per constituent: name, result to three decimals, and unit, separated
            // by tabs.
            for (int i = 0; i < predictor.nc; i++)
                Console.WriteLine(predictor.nameeqa[i] + "\t" + predictor.results[i].ToString("F3", CultureInfo.InvariantCulture) + "\t" + predictor.unit[i]);
            return 0;
        }
    }
}
