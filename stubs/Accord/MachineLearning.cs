// Stand-in for Accord.NET (not served here): kernels and support vector machines, only what src/ calls.
using System;

namespace Accord.Statistics.Kernels
{
    /// <summary>A kernel function of two vectors.</summary>
    public interface IKernel
    {
        double Function(double[] x, double[] y);
    }

    /// <summary>Gaussian kernel exp(-|x - y|² / (2 sigma²)).</summary>
    [Serializable]
    public class Gaussian : IKernel
    {
        public double Sigma { get; set; } = 1;

        public Gaussian() { }

        public Gaussian(double sigma) { Sigma = sigma; }

        public double Function(double[] x, double[] y)
        {
            double d = 0;
            for (int i = 0; i < x.Length; i++) d += (x[i] - y[i]) * (x[i] - y[i]);
            return System.Math.Exp(-d / (2 * Sigma * Sigma));
        }
    }
}

namespace Accord.MachineLearning.VectorMachines
{
    using Accord.Statistics.Kernels;

    /// <summary>Kernel support vector machine: score = sum of weight × kernel(sv, x) plus the threshold.</summary>
    [Serializable]
    public class SupportVectorMachine<TKernel> where TKernel : IKernel
    {
        public int NumberOfInputs { get; set; }
        public TKernel Kernel { get; set; }
        public double[][] SupportVectors { get; set; } = new double[0][];
        public double[] Weights { get; set; } = new double[0];
        public double Threshold { get; set; }

        public SupportVectorMachine(int inputs, TKernel kernel)
        {
            NumberOfInputs = inputs;
            Kernel = kernel;
        }

        public double Score(double[] input)
        {
            double sum = Threshold;
            for (int i = 0; i < SupportVectors.Length; i++) sum += Weights[i] * Kernel.Function(SupportVectors[i], input);
            return sum;
        }
    }

    /// <summary>
    /// One-vs-one classifier. Models[i][j] (j &lt; i) separates class i (positive score) from class j.
    /// </summary>
    [Serializable]
    public class MulticlassSupportVectorMachine<TKernel> where TKernel : IKernel
    {
        public int NumberOfClasses { get; private set; }
        public SupportVectorMachine<TKernel>[][] Models { get; private set; }

        public MulticlassSupportVectorMachine(int inputs, TKernel kernel, int classes)
        {
            NumberOfClasses = classes;
            Models = new SupportVectorMachine<TKernel>[classes][];
            for (int i = 0; i < classes; i++)
            {
                Models[i] = new SupportVectorMachine<TKernel>[i];
                for (int j = 0; j < i; j++) Models[i][j] = new SupportVectorMachine<TKernel>(inputs, kernel);
            }
        }

        /// <summary>Class with the most pairwise wins; ties go to the lower index.</summary>
        public int Decide(double[] input)
        {
            int[] votes = new int[NumberOfClasses];
            for (int i = 0; i < NumberOfClasses; i++)
                for (int j = 0; j < i; j++)
                    votes[Models[i][j].Score(input) > 0 ? i : j]++;
            int best = 0;
            for (int k = 1; k < NumberOfClasses; k++) if (votes[k] > votes[best]) best = k;
            return best;
        }

        /// <summary>Per class, the sum of log-sigmoids of its pairwise scores.</summary>
        public double[] LogLikelihoods(double[] input)
        {
            double[] log = new double[NumberOfClasses];
            for (int i = 0; i < NumberOfClasses; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    double s = Models[i][j].Score(input);
                    log[i] -= System.Math.Log(1 + System.Math.Exp(-s));
                    log[j] -= System.Math.Log(1 + System.Math.Exp(s));
                }
            }
            return log;
        }

        /// <summary>The likelihoods normalised to sum to one.</summary>
        public double[] Probabilities(double[] input)
        {
            double[] log = LogLikelihoods(input);
            double max = double.NegativeInfinity, sum = 0;
            foreach (double l in log) max = System.Math.Max(max, l);
            double[] p = new double[log.Length];
            for (int k = 0; k < log.Length; k++) { p[k] = System.Math.Exp(log[k] - max); sum += p[k]; }
            for (int k = 0; k < log.Length; k++) p[k] /= sum;
            return p;
        }
    }
}
