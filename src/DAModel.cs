/*
 * Stores a classification model as a property bag for XML and binary serialization. It holds the
 * spectral range and point counts, the scatter, signal and derivative pretreatment settings with
 * their mean vectors and per-point factors, the X mean and SD after treatment, a per-point mask
 * and sample records. A multiclass support vector machine with a Gaussian kernel and a list of PCA
 * objects sit in fields that XML output skips. Point-sized arrays take their length from a static
 * count shared by every instance, so the order in which instances are constructed matters. Owner,
 * key and range display strings are computed in getters.
 */
using Accord.Math;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Alligator
{
    [Serializable]
    public class DAModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every DAModel. Each sized constructor overwrites it, and the field
        /// initializers below read it, so a parameterless instance gets arrays sized by the last
        /// count passed to any instance, or length zero if none was.
        /// </summary>
        static int nw;

        /// <summary>
        /// Derivative settings start with five entries each; the Der and Der2 setters can replace
        /// them with arrays of any length.
        /// </summary>
        private int[] _der = new int[5];
        private int[] _der2 = new int[5];
        private float[] _mscmean = new float[nw];
        private float[] _emscmean = new float[nw];
        private float[] _mscmean2 = new float[nw];
        private float[] _emscmean2 = new float[nw];
        private byte[] _oi = new byte[nw];

        /// <summary>
        /// _mean and _sd are assigned only in their initializers and in the sized constructor. They
        /// matter only as the values XMean and XSd return when the X arrays are null.
        /// </summary>
        private double[] _mean = new double[nw];
        private double[] _sd = new double[nw];

        private double[] _xmean = new double[nw];
        private double[] _xsd = new double[nw];

        float transx;
        /// <summary>
        /// Three segments as start/end pairs: [0]-[1], [2]-[3] and [4]-[5]. Equal neighbouring
        /// bounds mean the segments touch.
        /// </summary>
        private float[] _range = new float[6];

        /// <summary>
        /// XmlSerializer neither writes nor reads this field or l_pca, and no constructor here
        /// creates them, so a model loaded from XML has both null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Accord.MachineLearning.VectorMachines.MulticlassSupportVectorMachine<Gaussian> mcs;
        [System.Xml.Serialization.XmlIgnore]
        public List<PrincipalComponentAnalysis> l_pca;

        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
        public string Group { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_model")]
        public int Ns { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_dataset")]
        public int All { get; set; }

        public int OutlierPasses { get; set; }
        public double HOutlier { get; set; }
        public int Cvg { get; set; }
        public int CvType { get; set; }

        [System.Xml.Serialization.XmlElement("Scatter_correction")]
        public int Scatter { get; set; }
        [System.Xml.Serialization.XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; }
        public int ScatterWW { get; set; }
        public int Scatter2WW { get; set; }
        public string ScatterDesc { get; set; }
        [System.Xml.Serialization.XmlElement("Signal_correction")]
        public int Signal { get; set; }
        [System.Xml.Serialization.XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; }
        public string Derivative { get; set; }
        [System.Xml.Serialization.XmlElement("Serial_number")]
        public string Sn { get; set; }
        [System.Xml.Serialization.XmlElement("Master_number")]
        public string Mn { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_data_points_in_model")]
        public int Eqa_nw { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        [System.Xml.Serialization.XmlElement("First_data_point")]
        public float Sw { get; set; }
        [System.Xml.Serialization.XmlElement("Last_data_point")]
        public float Ew { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public int Bias { get; set; }
        public int Good { get; set; }
        public int Failed { get; set; }
        public float Accuracy { get; set; }
        public string Substitution { get; set; }
        [System.Xml.Serialization.XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public int Rf { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        public string key { get; set; }
        public string Owner { get; set; }

        /// <summary>
        /// Decrypts key with one fixed 32-byte array passed as both byte arguments and splits the
        /// text on '.'. If decryption throws, the catch leaves own null and the result is
        /// "(unknown)". Two empty leading parts give "free model", and any other content also
        /// reports "(unknown)".
        /// </summary>
        public string key1 { get { var iv = (System.Linq.Enumerable.Repeat((byte)0x31, 32)).ToArray(); string[] own = null; try { own = Encryption.SimpleDecrypt(key, iv, iv, 0).Split('.'); } catch { } if (own == null) return "(unknown)"; if (own[0]=="" && own[1]=="") return "free model"; else return "(unknown)"; } }
        /// <summary>
        /// Same decryption and checks as key1, applied to Owner, with "free project" for the empty
        /// case.
        /// </summary>
        public string Owner1 { get { var iv = (System.Linq.Enumerable.Repeat((byte)0x31, 32)).ToArray(); string[] own = null; try { own = Encryption.SimpleDecrypt(Owner, iv, iv, 0).Split('.'); } catch { } if (own == null) return "(unknown)"; if (own[0] == "" && own[1] == "") return "free project"; else return "(unknown)"; } }

        /// <summary>
        /// Widens a four-element range to six by repeating [3], and stores the result in _range.
        /// Touching segments are then merged into one span. Example with unit nm:
        /// {1100,1300,1400,1800,1800,2500} has [3]==[4], which gives "1100 - 1300, 1400 - 2500 nm".
        /// With both gaps closed, only "[0] - [5]" is printed.
        /// </summary>
        public string Range1 { get { if (_range == null) return "(unknown)"; if (_range.Length == 4) { _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] }; } if (_range[1] == _range[2] && _range[3] == _range[4]) return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit; if (_range[1] == _range[2]) return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit; if (_range[3] == _range[4]) return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit; return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;}}
        public float[] Range
        {
            get
            {
                // A null range is rebuilt from Sw and Ew, and a four-element one is padded by
                // repeating [3]; both results are stored back into _range. If start and end lie
                // within 0.01 of each other, the range counts as empty, and a fresh Sw/Ew array is
                // returned without changing _range.
                if (_range == null) _range = new float[6] { Sw, Sw, Sw, Ew, Ew, Ew };
                else if (_range.Length == 4) _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                if (Math.Abs(_range[0] - _range[5]) > 0.01) return _range; else return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
            }
            set
            {
                _range = value;
            }
        }
        public string Validated { get; set; }

        [System.Xml.Serialization.XmlElement("Derivative_settings")]
        public int[] Der { get => _der; set => _der = value; }
        [System.Xml.Serialization.XmlElement("2.Derivative_settings")]
        public int[] Der2 { get => _der2; set => _der2 = value; }
        [System.Xml.Serialization.XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get => _mscmean; set => _mscmean = value; }
        [System.Xml.Serialization.XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get => _emscmean; set => _emscmean = value; }
        [System.Xml.Serialization.XmlElement("Mean_for_2.MSC_calculation")]
        public float[] Mscmean2 { get => _mscmean2; set => _mscmean2 = value; }
        [System.Xml.Serialization.XmlElement("Vector_for_2.EMSC_calculation")]
        public float[] Emscmean2 { get => _emscmean2; set => _emscmean2 = value; }

        [System.Xml.Serialization.XmlArrayItem("ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        [System.Xml.Serialization.XmlArrayItem("SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        [System.Xml.Serialization.XmlArrayItem("ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        [System.Xml.Serialization.XmlArrayItem("SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }

        [System.Xml.Serialization.XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean { get { if (_xmean == null) return _mean; else return _xmean; } set => _xmean = value; }
        [System.Xml.Serialization.XmlElement("SD_of_X_after_math_treatment")]
        public double[] XSd { get { if (_xsd == null) return _sd; else return _xsd; } set => _xsd = value; }
        [System.Xml.Serialization.XmlElement("Data_points_in_model")]
        public byte[] Oi { get => _oi; set => _oi = value; }

        public string[] Variables { get; set; }
        /// <summary>
        /// Comma-joined Variables for display; a null Variables gives an empty string.
        /// </summary>
        public string variables { get { return String.Join(", ", Variables ?? new string[0]); } }
        /// <summary>
        /// Always "DA". The empty setter makes this a read/write property, which XmlSerializer
        /// needs before it writes a property, while any value read back is discarded.
        /// </summary>
        public string Type { get { return "DA"; } set { } }
        public string SubType { get; set; }
        public string Alligator_version { get; set; }
        public string Source { get; set; }

        public double[][][] d3array { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<PCASample> samples = new System.Collections.ObjectModel.ObservableCollection<PCASample>();

        public DAModel() { }
        public DAModel(int nnw)
        {
            // The shared count must be set before the arrays are reallocated. The field
            // initializers already ran with the previous count, so these assignments are what give
            // this instance arrays of length nnw.
            nw = nnw;
            _mscmean = new float[nw]; _emscmean = new float[nw]; _mscmean2 = new float[nw]; _emscmean2 = new float[nw]; _oi = new byte[nw];
            _mean = new double[nw]; _sd = new double[nw]; _xmean = new double[nw]; _xsd = new double[nw];
        }

        /// <summary>
        /// NonSerialized keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            // Avoids a NullReferenceException when nothing is subscribed.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
