/*
 * Stores a PCA model for XML and binary serialization. It holds the spectral range and point
 * counts, the pretreatment settings with their mean vectors and correction factors, the X mean and
 * SD after treatment, a per-point mask, and collections of constituents, samples and factors.
 * Point-sized arrays take their length from a static count shared by all instances, so a later
 * sized construction changes the defaults of every later parameterless one. The range, key, owner
 * and scale getters turn stored or missing values into display values or defaults.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Alligator
{
    [Serializable]
    public class PCAModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared across instances: each sized constructor overwrites it, and every field
        /// initializer reads it.
        /// </summary>
        static int nw;

        private int[] _der = new int[5];
        private float[] _mscmean = new float[nw];
        private float[] _emscmean = new float[nw];
        private byte[] _oi = new byte[nw];

        private double[] _mean = new double[nw];
        private double[] _sd = new double[nw];

        /// <summary>
        /// _mean and _sd serve only as the values returned by XMean and XSd when these arrays are
        /// null.
        /// </summary>
        private double[] _xmean = new double[nw];
        private double[] _xsd = new double[nw];

        /// <summary>
        /// Backing value for TransformX, where zero stands for "not set".
        /// </summary>
        private float transx;
        /// <summary>
        /// Three start/end pairs, [0]-[1], [2]-[3] and [4]-[5]; equal neighbouring bounds merge
        /// segments.
        /// </summary>
        private float[] _range = new float[6];

        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
        public string Group { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_factors_to_use")]
        public int Factor { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_model")]
        public int Ns { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_dataset")]
        public int All { get; set; }

        public int OutlierPasses { get; set; }
        public double HOutlier { get; set; }
        public int Cvg { get; set; }

        /// <summary>
        /// A stored 0, including the default, reads back as 1, so the factor is never zero when
        /// read.
        /// </summary>
        public float TransformX { get { if (transx == 0) return 1; else return transx; } set { transx = value; } }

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
        [System.Xml.Serialization.XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public int Rf { get; set; }
        public string key { get; set; }
        public string Owner { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }

        /// <summary>
        /// Unlike DAModel, an owned key shows its first two '.'-separated parts. For example,
        /// decrypted text "a.b.c" gives "a.b". A decryption failure gives "." and two empty leading
        /// parts give "(free model)".
        /// </summary>
        public string key1 { get { var iv = (System.Linq.Enumerable.Repeat((byte)0x31, 32)).ToArray(); string[] own = null; try { own = Encryption.SimpleDecrypt(key, iv, iv, 0).Split('.'); } catch { } if (own == null) return "."; if (own[0] == "" && own[1] == "") return "(free model)"; else return own[0] + "." + own[1]; } }
        /// <summary>
        /// Same as key1 for Owner, except that a failed decryption reports "(unknown)".
        /// </summary>
        public string Owner1 { get { var iv = (System.Linq.Enumerable.Repeat((byte)0x31, 32)).ToArray(); string[] own = null; try { own = Encryption.SimpleDecrypt(Owner, iv, iv, 0).Split('.'); } catch { } if (own == null) return "(unknown)"; if (own[0] == "" && own[1] == "") return "(free model)"; else return own[0] + "." + own[1]; } }

        /// <summary>
        /// Same merging as the DA version, without a unit. Example: {400,400,400,1000,1000,1000}
        /// has both gaps closed and prints "400 - 1000". This getter also stores the widened
        /// six-element form when _range has four entries.
        /// </summary>
        public string Range1 { get { if (_range == null) return "(unknown)"; if (_range.Length == 4) { _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] }; } if (_range[1] == _range[2] && _range[3] == _range[4]) return _range[0].ToString() + " - " + _range[5].ToString(); if (_range[1] == _range[2]) return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString(); if (_range[3] == _range[4]) return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString(); return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString(); } }
        public float[] Range
        {
            get
            {
                // Null or four-element ranges are normalised and stored. A range whose start and
                // end differ by 0.01 or less is treated as empty, and a fresh full Sw-Ew range is
                // returned without being stored.
                if (_range == null) _range = new float[6] { Sw, Sw, Sw, Ew, Ew, Ew };
                else if (_range.Length == 4) _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                if (Math.Abs(_range[0] - _range[5]) > 0.01) return _range; else return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
            }
            set
            {
                _range = value;
            }
        }

        [System.Xml.Serialization.XmlElement("Derivative_settings")]
        public int[] Der { get => _der; set => _der = value; }
        [System.Xml.Serialization.XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get => _mscmean; set => _mscmean = value; }
        [System.Xml.Serialization.XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get => _emscmean; set => _emscmean = value; }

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

        /// <summary>
        /// These collections are public fields. XmlSerializer handles public fields as well as
        /// properties, and factors gets its own element name.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Constituent> constituents = new System.Collections.ObjectModel.ObservableCollection<Constituent>();
        public System.Collections.ObjectModel.ObservableCollection<PCASample> samples = new System.Collections.ObjectModel.ObservableCollection<PCASample>();
        [System.Xml.Serialization.XmlElement("Factors_in_PCA_model")]
        public System.Collections.ObjectModel.ObservableCollection<PCAFactor> factors = new System.Collections.ObjectModel.ObservableCollection<PCAFactor>();
        public PCAModel() { }
        public PCAModel(int nnw)
        {
            // The shared count is set first, then every point-sized array is replaced. The
            // initializers have already run with the previous count.
            nw = nnw;
            _mscmean = new float[nw]; _emscmean = new float[nw]; _oi = new byte[nw];
            _mean = new double[nw]; _sd = new double[nw]; _xmean = new double[nw]; _xsd = new double[nw];
        }
        /// <summary>
        /// Always "PCA". The setter that does nothing keeps the property read/write, which
        /// XmlSerializer needs before it writes it.
        /// </summary>
        public string Type { get { return "PCA"; } set { } }
        public string Alligator_version { get; set; }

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
