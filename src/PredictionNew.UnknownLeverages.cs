/*
 * Scores training rows and a second set of rows on the first factors of a PLS model, then computes
 * leverage-style statistics for each training row and its distance to the nearest row of the
 * second set. Both input arrays are deflated in place while being scored, so the caller's arrays
 * are changed afterwards. Factor scales come from the mean squared scores of the second set, and
 * every distance is divided by those scales.
 */
using Accord.Statistics.Analysis;
using System;

namespace Alligator
{
    public partial class PredictionNew
    {
        /// <summary>
        /// startfactors is 1-based: the window loops start at startfactors - 1 and divide by
        /// factors - startfactors + 1, so it must lie between 1 and factors.
        /// </summary>
        private HValues getHValues(PLShome pls, double[][] inputt, double[][] inputs, int factors, int startfactors)
        {
            HValues hv = new HValues();
            hv.gH = new double[inputt.GetLength(0)];
            hv.gHs = new double[inputt.GetLength(0)][];
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hv.gHs[i] = new double[factors];
            }
            // Only slot 0 of each ten-entry nH and nN row is written below; the other slots stay
            // zero.
            hv.nH = new double[inputt.GetLength(0)][];
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hv.nH[i] = new double[10];
            }
            hv.nHs = new double[inputt.GetLength(0)][];
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hv.nHs[i] = new double[factors];
            }
            hv.nN = new int[inputt.GetLength(0)][];
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hv.nN[i] = new int[10];
            }

            double[][] Trn = new double[inputt.GetLength(0)][];
            double[] HT2Trn = new double[inputt.GetLength(0)];
            double[] svr = new double[factors];

            // The score for factor J is the row's dot product with weight column J. The loading
            // times that score is then subtracted, so the next factor sees only the residual. This
            // overwrites the row in inputt.
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                Trn[i] = new double[factors];
                for (int J = 0; J < factors; J++)
                {
                    for (int K = 0; K < pls.NumberOfInputs; K++)
                    {
                        Trn[i][J] = Trn[i][J] + inputt[i][K] * pls.Weights[K, J];
                    }
                    for (int K = 0; K < pls.NumberOfInputs; K++)
                    {
                        inputt[i][K] = inputt[i][K] - Trn[i][J] * pls.Loadings[K, J];
                    }
                }
            }

            double[][] Prd = new double[inputs.GetLength(0)][];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                Prd[i] = new double[factors];
                for (int J = 0; J < factors; J++)
                {
                    for (int K = 0; K < pls.NumberOfInputs; K++)
                    {
                        Prd[i][J] = Prd[i][J] + inputs[i][K] * pls.Weights[K, J];
                    }
                    for (int K = 0; K < pls.NumberOfInputs; K++)
                    {
                        inputs[i][K] = inputs[i][K] - Prd[i][J] * pls.Loadings[K, J];
                    }
                }
            }

            // svr[j] is the mean squared score of factor j over the second set. It is used as a
            // divisor below, so inputs needs at least one row.
            for (int j = 0; j < factors; j++)
            {
                for (int i = 0; i < inputs.GetLength(0); i++)
                {
                    svr[j] = svr[j] + Prd[i][j] * Prd[i][j];
                }
                svr[j] = svr[j] / inputs.GetLength(0);
            }

            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                double[] HTr = new double[factors];
                double sumgH = 0;
                // Each entry is the running sum over factors 0..j divided by j + 1, so with j = 2
                // and terms 0.4, 0.8 and 0.3 it holds 1.5 / 3 = 0.5.
                for (int j = 0; j < factors; j++)
                {
                    HTr[j] = HTr[j] + Trn[i][j] * Trn[i][j] / svr[j];
                    sumgH = sumgH + HTr[j];
                    hv.gHs[i][j] = sumgH / (j + 1);
                }
                // gH is the root mean square of gHs over the factor window. With startfactors 2
                // and factors 3, it averages the squares of gHs[i][1] and gHs[i][2].
                for (int j = startfactors - 1; j < factors; j++)
                {
                    HT2Trn[i] = HT2Trn[i] + hv.gHs[i][j] * hv.gHs[i][j];
                }
                HT2Trn[i] = HT2Trn[i] / (factors - startfactors + 1);
                hv.gH[i] = (double)Math.Sqrt(HT2Trn[i]);
            }

            for (int k = 0; k < inputt.GetLength(0); k++)
            {
                // 100000 means no match. If no candidate falls below it, the value itself is
                // stored.
                double minni = 100000;
                int poss = 0;
                for (int j = 0; j < factors; j++)
                {
                    minni = 100000;
                    poss = 0;
                    for (int i = 0; i < inputs.GetLength(0); i++)
                    {
                        double priem = 0;
                        // Factors 0..j are summed, and the divisor is their count j + 1.
                        for (int l = 0; l <= j; l++)
                        {
                            priem = priem + (Trn[k][l] - Prd[i][l]) * (Trn[k][l] - Prd[i][l]) / svr[l];
                        }
                        priem = priem / (j + 1);

                        // Distances at or below 0.00001 are skipped, so an identical row in the
                        // second set is not taken as the nearest neighbour.
                        if (priem > 0.00001 && (priem < minni))
                        {
                            minni = priem;
                            poss = i;
                        }
                    }
                    hv.nHs[k][j] = minni;
                }
                // This search uses only the factor window and has no lower threshold, so an exact
                // match gives 0. poss keeps the index of the closest row in inputs.
                minni = 100000;
                poss = 0;
                for (int i = 0; i < inputs.GetLength(0); i++)
                {
                    double priem = 0;
                    for (int l = startfactors - 1; l < factors; l++)
                    {
                        priem = priem + (Trn[k][l] - Prd[i][l]) * (Trn[k][l] - Prd[i][l]) / svr[l];
                    }
                    if (priem < minni)
                    {
                        minni = priem;
                        poss = i;
                    }
                }
                hv.nH[k][0] = minni / (factors - startfactors + 1);
                hv.nN[k][0] = poss;
            }

            return hv;
        }
    }
}
