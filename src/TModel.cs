/*
 * Holds a transfer between a source and a target instrument, as per-point bias, slope, quadratic
 * and R² vectors or as a two-dimensional PDS matrix. Type derives a label from whichever of these
 * is filled. PDS2 copies the matrix to and from a jagged array so it can go through XML. Default
 * sizes come from static counts shared by all instances.
 */
using System;
using System.ComponentModel;

namespace Alligator
{
    [Serializable]
    public class TModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Both counts are shared by every instance and overwritten by each sized constructor. The
        /// field initializers read them, so default arrays follow the last sizes given to any
        /// instance.
        /// </summary>
        static int nc;
        static int nw;

        private double[] _bias = new double[nw];
        private double[] _slope = new double[nw];
        private double[] _sq = new double[nw];
        private double[] _r2 = new double[nw];
        /// <summary>
        /// nw rows by nc columns.
        /// </summary>
        private double[,] _pds = new double[nw, nc];
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public DateTime Created { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_model")]
        public int Ns { get; set; }
        [System.Xml.Serialization.XmlElement("Source_instrument")]
        public string Sn { get; set; }
        [System.Xml.Serialization.XmlElement("Target_instrument")]
        public string Mn { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        [System.Xml.Serialization.XmlElement("First_data_point")]
        public float Sw { get; set; }
        [System.Xml.Serialization.XmlElement("Last_data_point")]
        public float Ew { get; set; }
        [System.Xml.Serialization.XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public int Factors { get; set; }
        public string UID { get; set; }
        public string Type
        {
            get
            {
                    // Length counts every element, so it exceeds Nw only when the matrix has more
                    // than one column's worth of data. Example: Nw 700, a 700×5 matrix and 3
                    // factors give Length 3500 and the label "PDS: 5 ww 3 fac".
                    if (PDS != null && Factors > 0 && PDS.Length > Nw)
                        return "PDS: " + (PDS.Length / Nw).ToString() + " ww " + Factors.ToString() + " fac";
                
                // A model built from a single sample is always labelled additive.
                if (Ns == 1) return "additive";
                // Slopes that sum to Nw, such as all ones, together with all-zero quadratic terms
                // count as additive. The test uses the sum only, so it does not check each slope
                // is 1.
                if (Accord.Math.Matrix.Sum(Slope) == Nw && Accord.Math.Matrix.Sum(Sq) == 0) return "additive";
                // Any slopes without quadratic terms count as multiplicative; nonzero quadratic
                // terms fall through to quadratic.
                if (Accord.Math.Matrix.Sum(Sq) == 0) return "multiplicative";
                return "quadratic";
            }
            set
            {
            }
        }
        public string Alligator_version { get; set; }

        public double[] Bias { get => _bias;set => _bias = value; }
        public double[] Slope { get => _slope;set => _slope = value; }
        public double[] Sq { get => _sq; set => _sq = value; }
        /// <summary>
        /// XmlSerializer cannot write multidimensional arrays, so this property is skipped and PDS2
        /// carries the matrix instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double[,] PDS { get => _pds;set => _pds = value; }
        public double[][] PDS2
        {
            get
            {
                // Copies the matrix into a new jagged array, so edits to the returned rows do not
                // change _pds.
                double[][] jagged = new double[_pds.GetLength(0)][];
                for (int i = 0; i < _pds.GetLength(0); i++)
                {
                    // Assign a sub array
                    jagged[i] = new double[_pds.GetLength(1)];

                    // Copy item by item
                    for (int j = 0; j < _pds.GetLength(1); j++)
                    {
                        jagged[i][j] = _pds[i, j];
                    }
                }
                return jagged;
            }
            set
            {
                // A null value keeps the current matrix.
                if (value == null) return;
                // The width is the longest row. Null or short rows leave zeros. Example: rows of
                // length 3, null and 5 give a 3×5 matrix, with row 1 all zeros and row 0 columns
                // 3-4 zero.
                int cols = 0;
                for (int i = 0; i < value.Length; i++)
                    if (value[i] != null && value[i].Length > cols) cols = value[i].Length;
                _pds = new double[value.Length, cols];
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == null) continue;
                    // Copy item by item
                    for (int j = 0; j < value[i].Length; j++)
                    {
                        _pds[i,j] = value[i][j];
                    }
                }
            }
        }

        public double[] R2 { get => _r2;set => _r2 = value; }

        public TModel() { }
        public TModel(int nnc, int nnw)
        {
            nc = nnc; nw = nnw;
            _bias = new double[nw]; _slope = new double[nw]; _sq = new double[nw]; _r2 = new double[nw]; _pds = new double[nw, nc];
        }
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
