// Stand-in for Accord.NET (not served here): the fitted state of a PCA and a PLS that src/ reads.
using System;
using System.Collections.Generic;

namespace Accord.Statistics.Analysis
{
    /// <summary>A fitted principal component analysis: means, component vectors and their eigenvalues.</summary>
    [Serializable]
    public class PrincipalComponentAnalysis
    {
        public double[] Means { get; set; }
        public double[][] ComponentVectors { get; set; }
        public double[] Eigenvalues { get; set; }
        /// <summary>Number of components kept.</summary>
        public int NumberOfOutputs { get; set; }
    }

    [Serializable]
    public class PartialLeastSquaresFactor
    {
        /// <summary>X loadings of this factor.</summary>
        public double[] IndependentLatentVectors { get; set; }
    }

    /// <summary>A fitted partial least squares analysis: X weights per input and factor, and the factors' loadings.</summary>
    [Serializable]
    public class PartialLeastSquaresAnalysis
    {
        public int NumberOfInputs { get; set; }
        public double[][] Weights { get; set; }
        public List<PartialLeastSquaresFactor> Factors { get; set; } = new List<PartialLeastSquaresFactor>();
    }
}
