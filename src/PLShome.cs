using System;

namespace Alligator
{
    /// <summary>
    /// PLS1 regression fitted by NIPALS on rows that are already mean-centred, as the LOCAL worker
    /// fits it for each unknown. Mode 0 is plain PLS; mode 2 is modified PLS (nPLS and mPLS), where
    /// each X-residual column is scaled by its standard deviation when a factor's weights are computed.
    /// </summary>
    public class PLShome
    {
        public int NumberOfInputs;
        /// <summary>X weights [input, factor]: score j = x·w_j on the deflated x.</summary>
        public double[,] Weights;
        /// <summary>X loadings [input, factor]: x is deflated by score j × p_j.</summary>
        public double[,] Loadings;
        /// <summary>Y loading of each factor.</summary>
        private double[] yLoadings;

        public PLShome(double[][] inputs, double[][] outputs, int factors, int mode)
        {
            int n = inputs.Length;
            NumberOfInputs = inputs[0].Length;
            Weights = new double[NumberOfInputs, factors];
            Loadings = new double[NumberOfInputs, factors];
            yLoadings = new double[factors];
            double[][] x = new double[n][];
            double[] y = new double[n];
            for (int i = 0; i < n; i++)
            {
                x[i] = (double[])inputs[i].Clone();
                y[i] = outputs[i][0];
            }
            for (int a = 0; a < factors; a++)
            {
                double[] w = new double[NumberOfInputs];
                double norm = 0;
                for (int k = 0; k < NumberOfInputs; k++)
                {
                    double cov = 0, ss = 0;
                    for (int i = 0; i < n; i++)
                    {
                        cov += x[i][k] * y[i];
                        ss += x[i][k] * x[i][k];
                    }
                    if (mode == 2)
                    {
                        double sd = Math.Sqrt(ss / Math.Max(n - 1, 1));
                        cov = sd > 0 ? cov / sd : 0;
                    }
                    w[k] = cov;
                    norm += cov * cov;
                }
                norm = Math.Sqrt(norm);
                if (norm == 0) break;
                double[] t = new double[n];
                double tt = 0;
                for (int i = 0; i < n; i++)
                {
                    for (int k = 0; k < NumberOfInputs; k++) t[i] += x[i][k] * w[k] / norm;
                    tt += t[i] * t[i];
                }
                if (tt == 0) break;
                double q = 0;
                for (int i = 0; i < n; i++) q += y[i] * t[i];
                yLoadings[a] = q / tt;
                for (int k = 0; k < NumberOfInputs; k++)
                {
                    double p = 0;
                    for (int i = 0; i < n; i++) p += x[i][k] * t[i];
                    Weights[k, a] = w[k] / norm;
                    Loadings[k, a] = p / tt;
                }
                for (int i = 0; i < n; i++)
                {
                    for (int k = 0; k < NumberOfInputs; k++) x[i][k] -= t[i] * Loadings[k, a];
                    y[i] -= t[i] * yLoadings[a];
                }
            }
        }

        /// <summary>
        /// The fitted y of each row of x with factors 0..a (a + 1 factors), in the centred y scale.
        /// x is left unchanged.
        /// </summary>
        public double[][] Transform(double[][] x, int a)
        {
            double[][] result = new double[x.Length][];
            for (int i = 0; i < x.Length; i++)
            {
                double[] row = (double[])x[i].Clone();
                double yhat = 0;
                for (int j = 0; j <= a && j < yLoadings.Length; j++)
                {
                    double t = 0;
                    for (int k = 0; k < NumberOfInputs; k++) t += row[k] * Weights[k, j];
                    for (int k = 0; k < NumberOfInputs; k++) row[k] -= t * Loadings[k, j];
                    yhat += t * yLoadings[j];
                }
                result[i] = new double[] { yhat };
            }
            return result;
        }
    }
}
