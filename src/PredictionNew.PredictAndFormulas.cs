using Accord.MachineLearning;
using Accord.MachineLearning.VectorMachines;
using Accord.Neuro;
using Accord.Statistics.Kernels;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using ClosedXML.Excel;

namespace Alligator
{
    public partial class PredictionNew
    {
        /// <summary>
        /// !!!!!standardization file for prediction has to be loaded before running this function!!!!!
        /// run predict_readStd first or use appropriate overload
        /// 
        /// </summary>
        /// <param name="spect">spectrum to analyse </param>
        /// <param name="wave">no of data points in spectrum</param>
        /// <param name="sw">start wavelength</param>
        /// <param name="ew">end wavelength</param>
        /// <param name="dc">dc correction yes no</param>
        /// <param name="xUnit">unit of x-axis f conversion required</param>
        /// <param name="yUnit">unit of y-axis for conversion required </param>
        /// <param name="sn">serial numbers for selection</param>
        /// <param name="stdname">stdname for selection</param>
        /// <param name="type">model type 1 = pls, 2 = mlr, 3 = locallsq, 4= svmregression, 5 = ann, 6 = pcareg</param>
        /// <returns> 0 if successfull</returns>

        public int predict(float[] spect, int wave, float sw, float ew, float dc, string xUnit, string yUnit, string sn, string stdname, int type)
        {
            int success = -1;
            try
            {
                errormessage = "";
                errormessage2 = "";
                // The early checks return distinct codes from -101 to -104 before anything is
                // computed, and they fill both error messages.
                if (wave < 1) { errormessage = "no of datapoints < 1"; errormessage2 = "no of datapoints < 1"; Console.WriteLine(errormessage); return -101; }
                // Start and end must be at least 1 unit apart. The order of sw and ew is not
                // checked here.
                if (Math.Abs(sw - ew) < 1) { errormessage = "distance first wavelength and last wavelength < 1"; errormessage2 = "distance first wavelength and last wavelength < 1"; Console.WriteLine(errormessage); return -102; }
                if (type < 1 || type > 6) { errormessage = "no proper type of model specified"; errormessage2 = "no proper type of model specified"; Console.WriteLine(errormessage);  return -103; }
                // The spectrum may be longer than wave. Only the first wave values are copied into
                // l_spect.
                if (spect.Length < wave) { errormessage = "spectrum shorter than no of datappints specified"; errormessage2 = "spectrum shorter than no of datappints specified"; Console.WriteLine(errormessage); return -104; }
                //!!!!!standardization file for prediction has to be loaded before running this function
                //run bool predict_readStd first or use appropriate overload
                PrepareSTD();



                Spectra spec = new Spectra();
                spec.nw = wave;
                spec.sw = sw;
                spec.ew = ew;
                spec.ns = 1;
                // Step between points for evenly spaced data, e.g. sw = 1000, ew = 2000, wave =
                // 501 gives wi = 2.
                spec.wi = (ew - sw) / (wave - 1);
                spec.spect = spect;
                spec.l_spect = new float[1, spec.nw];
                spec.xUnit = xUnit;
                spec.yUnit = yUnit;
                // The spectrum's serial number is what checksnmn compares with the model's and the
                // transfer model's instruments.
                spec.mn = sn;
                spec.sn = sn;
                //translates spectrum to float[1,spec.nw] array
                for (int i = 0; i < spec.nw; i++)
                {
                    // l_spect holds the spectrum as a single row, since ns = 1.
                    spec.l_spect[0, i] = spect[i];
                }
                //
                //serial numbers given

                if (sn != "")
                {
                    // Serial numbers are compared against every model only when sn is non-empty.
                    // An empty sn skips this check entirely.
                    for (int i = 0; i < nc; i++)
                    {
                        success = checksnmn(i, spec, stdname);
                        if (success < 0) { errormessage = "serial numbers of spectrum and model " + (i + 1).ToString() + "don't match"; errormessage2 = "serial numbers of spectrum and model " + (i + 1).ToString() + "don't match"; Console.WriteLine(errormessage); return success; }
                    }
                }
                // check for given std with appropriate nw, sw, ew, sn[] and unit
                for (int i = 0; i < nc; i++)
                {
                    // Every model must accept the range and units of the spectrum. The first
                    // mismatch returns its negative code, and no prediction is run.
                    success = checknireqa(i, spec);
                    if (success < 0) { errormessage = "wavelength range or units spectrum and model at position " + (i + 1).ToString() + " don't match"; errormessage2 = "wavelength range or units spectrum and model at position " + (i + 1).ToString() + " don't match"; Console.WriteLine(errormessage); return success; }
                }
                // The arrays are reallocated on every call and sized by the number of loaded
                // models nc, so values from an earlier prediction do not carry over.
                results = new float[nc];
                gHs = new float[nc];
                nHs = new float[nc];
                T2s = new float[nc];
                Ls = new float[nc];
                scores = new float[nc][];

                // multiple 1 PLS, 2 MLR, 3 LWR, 4 SVM, 5 ANN, 6 PCR

                if (type == 1)
                {
                    success = calculate(spec); // 1 -> PLS
                    if (success >= 0)
                    {
                        for (int i = 0; i < nc; i++)
                        {

                            // factor[i] is 1-based and selects the layer for the chosen number of
                            // latent variables. For example, factor 3 reads index 2.
                            results[i] = l_erg[0][i][factor[i] - 1];
                            gHs[i] = l_H[0][i][factor[i] - 1];
                            nHs[i] = l_nH[0][i][factor[i] - 1];
                            T2s[i] = l_T2[0][i][factor[i] - 1];
                            Ls[i] = l_L[0][i][factor[i] - 1];

                            // Holds one score per factor of model i. fact[i] sets the length.
                            scores[i] = new float[fact[i]];
                            for (int r = 0; r < fact[i]; r++)
                            {
                                scores[i][r] = l_scores[0][i][r];
                            }
                        }
                    }
                }
                if (type == 2)
                {
                    success = calculateMLR(spec); // 2 -> MLR
                    if (success >= 0)
                    {
                        for (int i = 0; i < nc; i++)
                        {
                            // Only gHs is filled besides results here. The nHs, T2s and Ls entries
                            // stay at 0.
                            results[i] = l_erg[0][i][0]; // Index 0 because MLR doesnt have latent variables and therefore one layer less.
                            gHs[i] = l_H[0][i][0];

                        }
                    }
                }
                if (type == 3)      
                {
                    success = calculateLOCAL(spec); // 3 -> Local least squares(localLSQ)
                    if (success >= 0)
                    {
                       
                    }
                }
                if (type == 4)
                {
                    success = calculateSVM(spec); // 4 -> SVM 
                    if (success >= 0)
                    {
                        for (int i = 0; i < nc; i++)
                        {
                            results[i] = l_erg[0][i][0]; // Index 0 because SVM doesnt have latent variables and therefore one layer less.   
                        }
                    }
                }
                if (type == 5) 
                {
                    success = calculateANN(spec); // 5 -> ANN
                    if (success >= 0)
                    {
                        for (int i = 0; i < nc; i++)
                        {
                            results[i] = l_erg[0][i][0]; // Index 0 because ANN doesnt have latent variables and therefore one layer less.
                        }
                    }
                }
                if (type == 6)
                {
                    success = calculatePCA(spec); // 6 -> PCR = Principal component regression
                    if (success >= 0)
                    {
                        for (int i = 0; i < nc; i++)
                        {
                            // Only gHs is filled here. The results entries stay at 0 from the
                            // allocation above.
                            gHs[i] = l_H[0][i][0]; // Index 0 because PCR doesnt have latent variables and therefore one layer less.
                        }
                    }
                }
                // success now holds the return value of the calculation routine that ran. Any
                // negative value is reported as a general failure.
                if (success < 0) { errormessage = "prediction failed"; errormessage2 = "prediction failed"; }
                Console.WriteLine(errormessage);
            }
            catch (Exception e)
            {
                // An exception is only written to the console. It is not passed on; the caller
                // sees -1.
                Console.WriteLine(e.Message + "\n" + e.StackTrace);
                success = -1;
            }
            return success;
        }
        #region ShuntingYardandIFCLASSES


        public string SY_Prepare(string calc)
        {
            // The order of replacements matters. LOG10 must come before LOG, or "LOG10" would
            // become " 10 g 10". Every operator gets spaces around it so SY_Execute can split on
            // blanks. Two-character comparisons are first split apart by the single-character
            // rules and then joined again by the last three replacements.
            calc = calc.Replace("SQRT", " 2 r ")
                .Replace("LOG10", " 10 g ")
                .Replace("LOG", " 10 g ")
                .Replace("LN", " 2 l ")
                .Replace("[", " ( ")
                .Replace("]", " ) ")
                .Replace("(", " ( ")
                .Replace(")", " ) ")
                .Replace("+", " + ")
                .Replace("-", " - ")
                .Replace("*", " * ")
                .Replace("/", " / ")
                .Replace("%", " % ")
                .Replace("^", " ^ ")
                .Replace("==", " == ")
                .Replace("=", " = ")
                .Replace(">", " > ")
                .Replace("<", " < ")
                .Replace("<  =", "<=")
                .Replace(">  =", ">=")
                .Replace("=  =", "==") + " ";

            return " " + calc;
        }

        public double SY_Execute(string calc)
        {
            // Runs of spaces are collapsed so that splitting on a single blank yields the operator
            // and number tokens produced by SY_Prepare.
            var tokens = calc.Trim().Replace("   ", " ").Replace("   ", " ").Replace("  ", " ").Split(' ').ToList();
            var calculator = new ShuntingYardSimpleMath();
            return calculator.Execute(tokens, null);
        }

        /// <summary>
        /// if in only passes if the calculation equates to true
        /// Construct if statement : (1 == 2) A else B+ (statement is optional)
        /// Must use Brackets, only support >,<,>=,<= and ==  
        /// </summary>
        /// <param name="calc"></param>
        /// <returns></returns>
        public string SY_PrepareIF(string calc)
        {
            // (1 == 2) A else B+

            // check to make sure that the function starts with 'if', contains brackets and also contains 'else'
            if (calc.Trim().ToLower().StartsWith("if") && calc.Trim().ToLower().Contains("(") && calc.Trim().ToLower().Contains(")") && calc.Trim().ToLower().Contains("else"))
            {
                // separate the if condition from the positive and negative; the condition ends at the
                // bracket that closes the first one, so it may hold brackets of its own
                int close = calc.IndexOf("("), depth = 0;
                do { depth += calc[close] == '(' ? 1 : calc[close] == ')' ? -1 : 0; close++; } while (depth > 0);
                close--;
                string condition = calc.Substring(calc.IndexOf("(") + 1, close - calc.IndexOf("(") - 1);

                // The positive branch is everything between the condition's ")" and the first
                // "else", matched without regard to case.
                string calculationPositive = calc.Substring(close + 1, calc.ToLower().IndexOf("else") - close - 1);
                // The negative branch is everything after "else" (4 characters) to the end of the
                // string.
                string calculationNegative = calc.Substring(calc.ToLower().IndexOf("else") + 4);

                if (condition.Contains(">") || condition.Contains("<") || condition.Contains("=="))
                {
                    // The ">=" case is tested before ">", and "<=" before "<", because a condition
                    // containing ">=" also contains ">".
                    if (condition.Contains(">="))
                    {
                        // The "- 1" drops the character just before the operator, normally the
                        // space added by SY_Prepare. The "+ 2" skips both characters of the
                        // two-character operator.
                        string leftside = condition.Substring(0, condition.IndexOf(">") - 1);
                        string rightside = condition.Substring(condition.IndexOf(">") + 2);
                        double ls = SY_Execute(leftside);
                        double rs = SY_Execute(rightside);

                        if (ls >= rs)
                        {
                            calc = calculationPositive; // Execute normal calculation
                        }
                        else { calc = calculationNegative; } // Execute else Statement
                    }
                    else if (condition.Contains("<="))
                    {
                        string leftside = condition.Substring(0, condition.IndexOf("<") - 1);
                        string rightside = condition.Substring(condition.IndexOf("<") + 2);
                        double ls = SY_Execute(leftside);
                        double rs = SY_Execute(rightside);

                        if (ls <= rs)
                        {
                            calc = calculationPositive; // Execute normal calculation
                        }
                        else { calc = calculationNegative; } // Execute else Statement
                    }
                    else if (condition.Contains(">"))
                    {

                        string leftside = condition.Substring(0, condition.IndexOf(">") - 1);
                        // Single-character operator, so the right side starts one position after
                        // it.
                        string rightside = condition.Substring(condition.IndexOf(">") + 1);
                        double ls = SY_Execute(leftside);
                        double rs = SY_Execute(rightside);

                        if (ls > rs)
                        {
                            calc = calculationPositive; // Execute normal calculation
                        }
                        else { calc = calculationNegative; } // Execute else Statement
                    }
                    else if (condition.Contains("<"))
                    {
                        string leftside = condition.Substring(0, condition.IndexOf("<") - 1);
                        string rightside = condition.Substring(condition.IndexOf("<") + 1);
                        double ls = SY_Execute(leftside);
                        double rs = SY_Execute(rightside);

                        if (ls < rs)
                        {
                            calc = calculationPositive; // Execute normal calculation
                        }
                        else { calc = calculationNegative; } // Execute else Statement
                    }
                    else if (condition.Contains("=="))
                    {
                        // "==" is also two characters long, so the right side starts two positions
                        // after it.
                        string leftside = condition.Substring(0, condition.IndexOf("==") - 1);
                        string rightside = condition.Substring(condition.IndexOf("==") + 2);
                        double ls = SY_Execute(leftside);
                        double rs = SY_Execute(rightside);


                        if (ls == rs)
                        {
                            calc = calculationPositive; // Execute normal calculation
                        }
                        else { calc = calculationNegative; } // Execute else Statement
                    }

                }
            }

            // The leading space matches the form returned by SY_Prepare. A string not shaped like
            // "if (...) ... else ..." is returned unchanged apart from that space.
            return " " + calc;
        }



        #endregion


    }

}
