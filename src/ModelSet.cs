/*
 * Holds serializable model containers. ModelSet groups typed model collections and derives from
 * them a model count and a comma-separated list of model names. MLRModel holds one model's
 * settings, preprocessing vectors, statistics and its MLRTerm and NRTerm lists. Every class has a
 * non-serialized PropertyChanged event and a NotifyPropertyChanged helper that callers must invoke
 * themselves, because none of the setters here raise it. MLRModel sizes its per-data-point arrays
 * from one static count that its sized constructor sets, so every instance created later shares
 * that count.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Alligator
{
    /// <summary>
    /// Bundles several kinds of model under one name and position. The models are kept in one
    /// public collection per type, and the derived properties below read those collections on every
    /// access.
    /// </summary>
    [Serializable]
    public class ModelSet : INotifyPropertyChanged
    {
        /// <summary>
        /// NonSerialized on the backing field keeps the event's subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, but only when at least one handler is
        /// attached; with no subscribers it does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        [XmlElement("Master_number")]
        public string Mn { get; set; }
        /// <summary>
        /// Sums the counts of the PLS, MLR, LOCAL, SVM, ANN and Calc collections and skips any of
        /// the last five that is null. PCA and DA models are not counted. For example, 2 PLS
        /// models, 1 MLR model and a null SVM collection give 3.
        /// </summary>
        [XmlElement("Number_of_models")]
        public int Nc
        {
            get
            {
                int k = models.Count;
                if (mlrmodels != null)
                    k = k + mlrmodels.Count;
                if (localmodels != null)
                    k = k + localmodels.Count;
                if (svmmodels != null)
                    k = k + svmmodels.Count;
                if (annmodels != null)
                    k = k + annmodels.Count;
                if (calcmodels != null)
                    k = k + calcmodels.Count;
                return k;
            }
        }
        public DateTime Created { get; set; }
        public string Alligator_version
        {
            get;
            set;
        }
        public ObservableCollection<PLSModel> models = new ObservableCollection<PLSModel>();
        public ObservableCollection<MLRModel> mlrmodels = new ObservableCollection<MLRModel>();
        public ObservableCollection<LOCALModel> localmodels = new ObservableCollection<LOCALModel>();
        public ObservableCollection<SVMModel> svmmodels = new ObservableCollection<SVMModel>();
        public ObservableCollection<ANNModel> annmodels = new ObservableCollection<ANNModel>();
        public ObservableCollection<CalcModel> calcmodels = new ObservableCollection<CalcModel>();
        public ObservableCollection<PCAModel> pcamodels = new ObservableCollection<PCAModel>();
        public ObservableCollection<DAModel> damodels = new ObservableCollection<DAModel>();

        /// <summary>
        /// Concatenates model names in the order PLS, LOCAL, MLR, SVM, ANN, Calc, then adds one
        /// placeholder each for PCA and DA models. Each entry is followed by ", " and the trailing
        /// separator is cut at the end.
        /// </summary>
        public string Constituents
        {
            get
            {
                string cs = "";
                if (models != null)
                    for (int i = 0; i < models.Count; i++)
                    {
                        cs = cs + models.ElementAt(i).Name + ", ";
                    }
                if (localmodels != null)
                    for (int i = 0; i < localmodels.Count; i++)
                    {
                        cs = cs + localmodels.ElementAt(i).Name + ", ";
                    }
                if (mlrmodels != null)
                    for (int i = 0; i < mlrmodels.Count; i++)
                    {
                        cs = cs + mlrmodels.ElementAt(i).Name + ", ";
                    }
                if (svmmodels != null)
                    for (int i = 0; i < svmmodels.Count; i++)
                    {
                        cs = cs + svmmodels.ElementAt(i).Name + ", ";
                    }
                if (annmodels != null)
                    for (int i = 0; i < annmodels.Count; i++)
                    {
                        cs = cs + annmodels.ElementAt(i).Name + ", ";
                    }
                if (calcmodels != null)
                    for (int i = 0; i < calcmodels.Count; i++)
                    {
                        cs = cs + calcmodels.ElementAt(i).Name + ", ";
                    }
                // Only one placeholder is added per kind, however many PCA or DA models there are.
                if (pcamodels != null && pcamodels.Count > 0)
                    cs = cs + "(PCA model), ";
                if (damodels != null && damodels.Count > 0)
                    cs = cs + "(DA model), ";
                // Removes the final ", ". For example, PLS models A and B plus one PCA model build
                // "A, B, (PCA model), ", which is returned as "A, B, (PCA model)". With no entries
                // the result is an empty string.
                if (cs.Length >= 2)
                    return cs.Substring(0, cs.Length - 2);
                else
                    return "";
            }
        }
    }

    /// <summary>
    /// Holds a single model of type "MLR". This covers its spectral range, scatter, signal and
    /// derivative settings, its preprocessing vectors, its calibration statistics and its term
    /// lists.
    /// </summary>
    [Serializable]
    public class MLRModel : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Adds a log-transform note to Description when LogValue is set; otherwise it returns
        /// Description unchanged.
        /// </summary>
        public string Description1
        {
            get 
            {
                if (LogValue)
                    return Description + " (log transformed y variable)";
                else
                    return Description; 
            }
        }
        public string Group { get; set; }
        public DateTime Created { get; set; }
        [XmlElement("Number_of_calibration_samples")]
        public int Ns { get; set; }
        [XmlElement("Number_of_samples_in_calibration_dataset")]
        public int All { get; set; }
        public int OutlierPasses { get; set; }
        public double TOutlier { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public string Unit { get; set; }
        public bool LogValue { get; set; }
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        [XmlElement(ElementName="No_of_factors_to_use")]
        public int Factor { get; set; }
        [XmlElement("No_of_CV_groups")]
        public int Cvg { get; set; }
        /// <summary>
        /// Backing fields for Slope_adjustment and TransformX, whose getters report a stored 0 as
        /// 1.
        /// </summary>
        private double slopeadj;
        private float transx;
        /// <summary>
        /// A stored value of 0, including the default of a new instance, reads back as 1. The field
        /// itself keeps 0 until a value is set.
        /// </summary>
        public float TransformX
        {
            get 
            {
                if (transx == 0)
                    return 1;
                return transx; 
            }
            set { transx = value; }
        }
        [XmlElement(ElementName = "Scatter_correction")]
        public int Scatter { get; set; }
        [XmlElement(ElementName = "2. Scatter_correction")]
        public int Scatter2 { get; set; }
        public int ScatterWW { get; set; }
        public int Scatter2WW { get; set; }
        public string ScatterDesc { get; set; }
        [XmlElement(ElementName = "Signal_correction")]
        public int Signal { get; set; }
        [XmlElement(ElementName = "2. Signal_correction")]
        public int Signal2 { get; set; }
        public string Derivative { get; set; }
        [XmlElement("Master_number")]
        public string Mn { get; set; }
        public string Source { get; set; }
        [XmlElement("No_of_data_points_in_model")]
        public int Eqa_nw { get; set; }
        [XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        public int Rf { get; set; }
        [XmlElement("First_data_point")]
        public float Sw { get; set; }
        [XmlElement("Last_data_point")]
        public float Ew { get; set; }
        [XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        public string RepeatSet { get; set; }
        /// <summary>
        /// Empty when RepeatSet is null or empty. Otherwise it appends RFactor, so RepeatSet "R1"
        /// with RFactor 2.5 gives "R1 (F: 2.5)".
        /// </summary>
        public string RepeatSet1
        {
            get
            {
                string rs1 = "";
                if (RepeatSet != null && RepeatSet.Length > 0)
                {
                    rs1 = RepeatSet + " (F: " + RFactor.ToString() + ")";
                }
                return rs1;
            }
        }
        public float RFactor { get; set; }
        public string key { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Passes key through Encryption.SimpleDecrypt, using the same 32-byte array for both
        /// byte-array arguments, and splits the result on '.'. Any exception from the call is
        /// swallowed and leaves the result null.
        /// </summary>
        public string key1
        {
            get
            {
                byte[] bs = Enumerable.ToArray<byte>(Enumerable.Repeat((byte)49, 32));

                string[] key1 = null;
                try
                {
                    key1 = Encryption.SimpleDecrypt(key, bs, bs, 0).Split('.');
                }
                catch
                {
                }
                // A failed decrypt is shown as a single dot.
                if (key1 == null)
                    return ".";
                // When both of the first two parts are empty, the model is reported as "(free
                // model)"; otherwise the first two parts are rejoined with a dot.
                if (key1[0] == "" && key1[1] == "")
                    return "(free model)";
                return key1[0] + "." + key1[1];
            }
        }
        /// <summary>
        /// Works the same way as key1 but decrypts Owner, and a failed decrypt is shown as
        /// "(unknown)" instead of ".".
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] bs = Enumerable.ToArray<byte>(Enumerable.Repeat((byte)49, 32));
                string[] owner1 = null;
                try
                {
                    owner1 = Encryption.SimpleDecrypt(Owner, bs, bs, 0).Split('.');
                }
                catch
                {
                }
                if (owner1 == null)
                    return "(unknown)";
                if (owner1[0] == "" && owner1[1] == "")
                    return "(free model)";
                return owner1[0] + "." + owner1[1];
            }
        }
        /// <summary>
        /// Six bounds read in pairs as up to three segments: [0]-[1], [2]-[3] and [4]-[5]. A new
        /// instance starts with six zeros.
        /// </summary>
        float[] _range = new float[6];
        /// <summary>
        /// Builds a readable range from the stored bounds and appends xUnit. A stored four-element
        /// array is first widened to six by repeating [3]. The widened array is written back to the
        /// field.
        /// </summary>
        public string Range1
        {
            get
            {
                if (_range == null)
                    return "(unknown)";
                if (_range.Length == 4)
                {
                    float[] r = new float[6];
                    r[0] = _range[0];
                    r[1] = _range[1];
                    r[2] = _range[2];
                    r[3] = _range[3];
                    r[4] = _range[3];
                    r[5] = _range[3];
                    _range = r;
                }
                // Equal inner bounds join two segments into one. For example,
                // {1100,1300,1300,1800,1800,2500} satisfies both tests and prints "1100 - 2500".
                // If only [1]==[2] holds, two segments are printed; if neither holds, all three
                // are printed.
                if (_range[1] == _range[2] && _range[3] == _range[4])
                    return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                else if (_range[1] == _range[2])
                    return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                else if (_range[3] == _range[4])
                    return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                else
                    return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
            }
        }
        /// <summary>
        /// Normalizes the stored bounds before returning them. A null field is rebuilt from Sw and
        /// Ew, as {Sw,Sw,Sw,Ew,Ew,Ew}, and stored. A four-element array is widened to six, as
        /// Range1 does.
        /// </summary>
        public float[] Range
        {
            get
            {
                if (_range == null)
                {
                    float[] rt = new float[6];
                    rt[0] = Sw;
                    rt[1] = Sw;
                    rt[2] = Sw;
                    rt[3] = Ew;
                    rt[4] = Ew;
                    rt[5] = Ew;
                    _range = rt;
                }
                else if (_range.Length == 4)
                {
                    float[] r = new float[6];
                    r[0] = _range[0];
                    r[1] = _range[1];
                    r[2] = _range[2];
                    r[3] = _range[3];
                    r[4] = _range[3];
                    r[5] = _range[3];
                    _range = r;
                }
                // Stored bounds are used only if the first and last differ by more than 0.01. The
                // default all-zero array fails this test, so Range then falls through to a fresh
                // Sw/Ew array, which is not stored.
                if (Math.Abs(_range[0] - _range[5]) > 0.01)
                    return _range;
                return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
            }
            set
            {
                _range = value;
            }
        }
        int[] _der = new int[5];
        [XmlElement(ElementName = "Derivative_settings")]
        public int[] Der
        {
            get { return _der; }
            set { _der = value; }
        }
        int[] _der2 = new int[5];
        [XmlElement(ElementName = "2.Derivative_settings")]
        public int[] Der2
        {
            get { return _der2; }
            set { _der2 = value; }
        }
        /// <summary>
        /// These initializers read the static nw as it stands when the object is created. The sized
        /// constructor then reallocates the arrays with its own count.
        /// </summary>
        float[] _mscmean = new float[nw];
        [XmlElement(ElementName = "Mean_for_MSC_calculation")]
        public float[] Mscmean
        {
            get { return _mscmean; }
            set { _mscmean = value; }
        }
        float[] _emscmean = new float[nw];
        [XmlElement(ElementName = "Vector_for_EMSC_calculation")]
        public float[] Emscmean
        {
            get { return _emscmean; }
            set { _emscmean = value; }
        }
        float[] _mscmean2 = new float[nw];
        [XmlElement(ElementName = "Mean_for_2.MSC_calculation")]
        public float[] Mscmean2
        {
            get { return _mscmean2; }
            set { _mscmean2 = value; }
        }
        float[] _emscmean2 = new float[nw];
        [XmlElement(ElementName = "Vector_for_2.EMSC_calculation")]
        public float[] Emscmean2
        {
            get { return _emscmean2; }
            set { _emscmean2 = value; }
        }
        [XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        [XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        /// <summary>
        /// One count shared by all MLRModel instances. The sized constructor overwrites it, so
        /// instances made afterwards with the parameterless constructor get arrays of that length.
        /// </summary>
        static int nw;
        double[] _xmean = new double[nw];
        [XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean
        {
            get { return _xmean; }
            set { _xmean = value; }
        }
        byte[] _oi = new byte[nw];
        [XmlElement("Data_points_in_model")]
        public byte[] Oi
        {
            get { return _oi; }
            set { _oi = value; }
        }
        // calibration statistics
        public string Validated { get; set; }
        public float B0 { get; set; }
        public double Sec { get; set; }
        public double R2c { get; set; }
        public double Rmsep { get; set; }
        public double Sep { get; set; }
        public double R2v { get; set; }
        public double Rep { get; set; }
        public double Bias_adjustment { get; set; }
        /// <summary>
        /// Like TransformX, a stored 0 reads as 1, while the backing field keeps 0 until it is set.
        /// </summary>
        public double Slope_adjustment
        {
            get
            {
                if (slopeadj == 0)
                    return 1;
                return slopeadj;
            }
            set { slopeadj = value; }
        }
        [XmlElement("Terms_in_MLR_model")]
        public ObservableCollection<MLRTerm> terms = new ObservableCollection<MLRTerm>();
        [XmlElement("Terms_in_NR_model")]
        public ObservableCollection<NRTerm> nrterms = new ObservableCollection<NRTerm>();
        public MLRModel()
        {
        }
        /// <summary>
        /// Sets the shared static count first and then replaces the six per-data-point arrays. This
        /// is needed because the field initializers ran earlier with the previous count.
        /// </summary>
        public MLRModel(int nnw)
        {
            nw = nnw;
            _mscmean = new float[nw]; _emscmean = new float[nw]; _mscmean2 = new float[nw]; _emscmean2 = new float[nw];
            _xmean = new double[nw]; _oi = new byte[nw];
        }
        public string Type 
        { 
            get
            {
                return "MLR";
            }
        }
        public string SubType { get; set; }
        public string[] Variables { get; set; }
        /// <summary>
        /// Joins Variables with ", ". A null array gives an empty string.
        /// </summary>
        public string variables
        {
            get
            {
                return string.Join(", ", Variables ?? new string[0]);
            }
        }
        public string Alligator_version
        {
            get;
            set;
        }
    }

    [Serializable]
    public class MLRTerm : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public float B { get; set; }
        public float Wl { get; set; }
        public float F { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public int Dp { get; set; }
        [XmlElement(ElementName = "No_of_factor")]
        public int Fac { get; set; }
        public MLRTerm()
        {
        }
        /// <summary>
        /// Sets only Fac and B; the other values keep their defaults.
        /// </summary>
        public MLRTerm(int Fac, float B)
        {
            this.B = B;
            this.Fac = Fac;
        }
    }

    /// <summary>
    /// A term whose properties come in Nom and Denom groups, each holding a wavelength, data point,
    /// derivative, gap, smooth and mean value, plus B and Fac. It has no logic of its own.
    /// </summary>
    [Serializable]
    public class NRTerm : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public float B { get; set; }
        public float NomWl { get; set; }
        public int NomDp { get; set; }
        public int NomDer { get; set; }
        public int NomGap { get; set; }
        public int NomSmooth { get; set; }
        public float NomMean { get; set; }
        public float DenomWl { get; set; }
        public int DenomDp { get; set; }
        public int DenomDer { get; set; }
        public int DenomGap { get; set; }
        public int DenomSmooth { get; set; }
        public float DenomMean { get; set; }
        [XmlElement(ElementName = "No_of_factor")]
        public int Fac { get; set; }
        public NRTerm()
        {
        }
    }
}
