/*
 * One factor of a PCA model. It holds eigenvalues, explained variance and validation figures,
 * per-point mean, weight and loading vectors, per-sample scores, and collections of samples and
 * coefficient entries. Vector lengths come from a static count shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Alligator
{
    [Serializable]
    public class PCAFactor : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by each sized constructor and read by the field initializers, so a parameterless
        /// instance gets vectors of the last count given to any instance.
        /// </summary>
        static int nw;

        private double[] _xmean = new double[nw];
        private double[] _weights = new double[nw];
        private double[] _loadings = new double[nw];
        /// <summary>
        /// Scores keep the 32 entries from this initializer; the sized constructor does not resize
        /// them.
        /// </summary>
        private double[] _scores = new double[32];

        public int Position { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_factor")]
        public int Factor { get; set; }
        public double Eigenvalue { get; set; }
        public double nEigenvalue { get; set; }
        public bool Selected { get; set; }
        public double Sd { get; set; }
        public double ExplVariance { get; set; }
        public double Q2 { get; set; }
        public double RMSEPX { get; set; }
        [System.Xml.Serialization.XmlElement("Mean_of_X_in_factor")]
        public double[] XMean { get { return _xmean; } set => _xmean = value; }
        public double[] Weights { get { return _weights; } set => _weights = value; }
        public double[] Loadings { get { return _loadings; } set => _loadings = value; }
        public double[] Scores { get { return _scores; } set => _scores = value; }

        public ObservableCollection<PLSFactorBs> bs = new ObservableCollection<PLSFactorBs>();
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();

        public PCAFactor() { }
        public PCAFactor(int nnw) { nw = nnw; _xmean = new double[nw]; _weights = new double[nw]; _loadings = new double[nw]; }
        /// <summary>
        /// NonSerialized keeps event subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
