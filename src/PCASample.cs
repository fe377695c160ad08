/*
 * One sample row with lab, predicted and diagnostic values, plot coordinates, and per-constituent
 * lab values and names whose length comes from a static count shared by all instances.
 */
using System;
using System.ComponentModel;

namespace Alligator
{
    [Serializable]
    public class PCASample : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the sized constructor and read by the initializers, so a parameterless sample
        /// gets arrays of the last count given to any sample.
        /// </summary>
        static int nc;

        private bool _select;
        private double[] _labs = new double[nc];
        private string[] _cons = new string[nc];

        /// <summary>
        /// Raising PropertyChanged with an empty name tells bound listeners that every property may
        /// have changed.
        /// </summary>
        public bool Select { get { return _select; } set { _select = value; NotifyPropertyChanged(""); } }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public DateTime DateTime { get; set; }
        public double Lab { get; set; }
        public double Pre { get; set; }
        public double Diff { get; set; }
        public double t { get; set; }
        public double Hvalue { get; set; }
        public double nHvalue { get; set; }
        public double T2 { get; set; }
        public double L { get; set; }
        public double Ex  { get; set; }
        public string nName  { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public int origPosition { get; set; }
        public double[] Labs { get { return _labs; } set { _labs = value; } }
        public string[] Constituents { get { return _cons; } set { _cons = value; } }

        public PCASample() { }

        /// <summary>
        /// Updates the shared count and then reallocates both per-constituent arrays to nnc
        /// entries.
        /// </summary>
        public PCASample(int nnc) { nc = nnc; _labs = new double[nc]; _cons = new string[nc]; }
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
