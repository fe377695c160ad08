/*
 * Holds a partial least squares calibration model together with everything needed to reapply it:
 * the preprocessing settings, the per-data-point vectors, the calibration samples and one
 * PLSFactor per factor count with its coefficients and fit statistics. The object is built to
 * round-trip through XmlSerializer, so most settings are plain read/write properties or public
 * collections, and many carry fixed element names. Read-only helpers such as Description1,
 * RepeatSet1, Range1, key1 and Owner1 turn stored values into display strings. Model-level
 * statistics like Sec or R2 are not stored; they are read from whichever factor has Selected set.
 * The static nw counter in each class sets the length of its per-data-point arrays.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;

namespace Alligator
{
    [Serializable()]
    public class PLSModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Five derivative settings per pass; whatever Der or Der2 deserializes replaces this
        /// default array.
        /// </summary>
        private int[] _der = new int[5];
        private int[] _der2 = new int[5];
        /// <summary>
        /// Static and shared by every PLSModel, so the last value passed to PLSModel(int) also sets
        /// the length of the arrays created by any later parameterless construction. It is a
        /// different member from the instance property Nw.
        /// </summary>
        static int nw = 0;
        private float[] _mscmean = new float[nw];
        private float[] _emscmean = new float[nw];
        private float[] _mscmean2 = new float[nw];
        private float[] _emscmean2 = new float[nw];
        private double[] _xmean = new double[nw];
        /// <summary>
        /// One byte per spectrum data point, exposed as Oi under the element name for data points
        /// in the model.
        /// </summary>
        private byte[] _oi = new byte[nw];
        private double[] _rpls_w = new double[nw];
        /// <summary>
        /// Zero means the sample count was never set; Ns then uses the other sources it checks
        /// first.
        /// </summary>
        int _ns = 0;
        /// <summary>
        /// Zero is read as "not set", and Slope_adjustment turns it into 1.
        /// </summary>
        double slopeadj = 0;
        /// <summary>
        /// Six wavelength limits, read as up to three start/end pairs; four-element arrays from
        /// older data are widened by Range and Range1.
        /// </summary>
        float[] _range = new float[6];

        public PLSModel()
        {

        }

        /// <summary>
        /// Sizes every per-data-point array to nnw. It also overwrites the shared static nw, which
        /// changes the default array length for all later parameterless instances.
        /// </summary>
        public PLSModel(int nnw)
        {
            nw = nnw;            
            _mscmean = new float[nw]; _emscmean = new float[nw]; _mscmean2 = new float[nw]; _emscmean2 = new float[nw];
            _xmean = new double[nw]; _oi = new byte[nw]; _rpls_w = new double[nw];
        }

        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// XmlSerializer writes no get-only properties, so Type, and the other read-only helpers
        /// below, never appear in the saved XML.
        /// </summary>
        public string Type
        {
            get
            {
                return "PLS";
            }
        }
        public string SubType { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Display text that adds a note when the y variable was log transformed, so the caption
        /// always matches LogValue.
        /// </summary>
        public string Description1
        {
            get
            {
                if (LogValue)
                {
                    return Description + " (log transformed y variable)";
                }
                else
                {
                    return Description;
                }
            }
        }
        public string Group { get; set; }
        public string Alligator_version { get; set; }
        public DateTime Created { get; set; }
        [XmlElement(ElementName = "Number_of_calibration_samples")]
        public int Ns
        {
            get
            {
                if (samples != null && samples.Count > 0)
                {
                    return samples.Count;
                }
                else
                {
                    if (factors.Count > 0)
                    {
                        if (factors.ElementAt(0).Scores != null)
                        {
                            return factors.ElementAt(0).Scores.Length;
                        }
                        else
                        {
                            return _ns;
                        }
                    }
                    else
                    {
                        return _ns;
                    }
                }
            }
            // The stored value is only used when neither the samples nor the first factor's scores
            // can give a count.
            set
            {
                _ns = value;
            }
        }
        [XmlElement(ElementName = "Number_of_samples_in_calibration_dataset")]
        public int All { get; set; }
        public int OutlierPasses { get; set; }
        public double HOutlier { get; set; }
        public double TOutlier { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public string Unit { get; set; }
        public bool LogValue { get; set; }
        [XmlElement(ElementName = "No_of_factors_to_use")]
        public int Factor { get; set; }
        [XmlElement(ElementName = "Mean_nH")]
        public double Mean_nH { get; set; }
        [XmlElement(ElementName = "No_of_CV_groups")]
        public int Cvg { get; set; }
        float transx = 0;
        /// <summary>
        /// Zero is treated as "not set" and reads as 1, which leaves values unscaled. A freshly
        /// constructed model therefore reports 1.
        /// </summary>
        public float TransformX
        {
            get
            {
                if (transx == 0)
                {
                    return 1;
                }
                else
                {
                    return transx;
                }
            }
            set
            {
                transx = value;
            }
        }
        [XmlElement(ElementName = "Scatter_correction")]
        public int Scatter { get; set; }
        /// <summary>
        /// The element names with leading digits mark the second preprocessing pass. The second MSC
        /// and EMSC vectors, the correction matrices and Der2 pair with these settings in the same
        /// way.
        /// </summary>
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
        [XmlElement(ElementName = "Master_number")]
        public string Mn { get; set; }
        public string Source { get; set; }
        [XmlElement(ElementName = "No_of_data_points_in_model")]
        public int Eqa_nw { get; set; }
        /// <summary>
        /// Spectrum length as stored in the XML. It is independent of the static nw, which only
        /// sizes the default arrays.
        /// </summary>
        [XmlElement(ElementName = "No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        [XmlElement(ElementName = "First_data_point")]
        public float Sw { get; set; }
        [XmlElement(ElementName = "Last_data_point")]
        public float Ew { get; set; }
        [XmlElement(ElementName = "Detector_change_at_data_point")]
        public int Dc { get; set; }
        public int Rf { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        [XmlElement(ElementName = "Mean_for_MSC_calculation")]
        public float[] Mscmean
        {
            get
            {
                return _mscmean;
            }
            set
            {
                _mscmean = value;
            }
        }
        [XmlElement(ElementName = "Vector_for_EMSC_calculation")]
        public float[] Emscmean
        {
            get
            {
                return _emscmean;
            }
            set
            {
                _emscmean = value;
            }
        }
        [XmlElement(ElementName = "Mean_for_2.MSC_calculation")]
        public float[] Mscmean2
        {
            get
            {
                return _mscmean2;
            }
            set
            {
                _mscmean2 = value;
            }
        }
        [XmlElement(ElementName = "Vector_for_2.EMSC_calculation")]
        public float[] Emscmean2
        {
            get
            {
                return _emscmean2;
            }
            set
            {
                _emscmean2 = value;
            }
        }
        [XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        [XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        public string CalSet { get; set; }
        public string RepeatSet { get; set; }
        /// <summary>
        /// Empty when no repeat set is named; otherwise the set name followed by RFactor, for
        /// example "setA (F: 2.5)".
        /// </summary>
        public string RepeatSet1
        {
            get
            {
                string xx = "";
                if(RepeatSet!= null && RepeatSet .Length>0)
                {
                    xx = RepeatSet + " (F: " + RFactor.ToString() + ")";
                }
                return xx;
            }
        }
        public float RFactor { get; set; }
        public string key { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Decrypts key with a fixed 32-byte array used for both key arguments and splits the text
        /// on periods. If decryption throws, the catch leaves k null and "." is returned. If the
        /// first two parts are both empty the model is labelled free; otherwise the first two parts
        /// are joined again with one period.
        /// </summary>
        public string key1
        {
            get
            {
                byte[] key0 = Enumerable.Repeat((byte)(0x31), 32).ToArray();
                string[] k = null;
                try
                {
                    k = Encryption.SimpleDecrypt(key, key0, key0, 0).Split('.');
                }
                catch { }
                if (k == null)
                {
                    return ".";
                }
                else
                {
                    if (k[0] == "" && k[1] == "")
                    {
                        return "(free model)";
                    }
                    else
                    {
                        return k[0] + "." + k[1];
                    }
                }
            }
        }
        /// <summary>
        /// Decrypts Owner the same way key1 decrypts key, but a failed decryption reads as
        /// "(unknown)" rather than ".".
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] key0 = Enumerable.Repeat((byte)(0x31), 32).ToArray();
                string[] k = null;
                try
                {
                    k = Encryption.SimpleDecrypt(Owner, key0, key0, 0).Split('.');
                }
                catch { }
                if (k == null)
                {
                    return "(unknown)";
                }
                else
                {
                    if (k[0] == "" && k[1] == "")
                    {
                        return "(free model)";
                    }
                    else
                    {
                        return k[0] + "." + k[1];
                    }
                }
            }
        }
        /// <summary>
        /// Formats the wavelength window as text, merging pairs whose shared limit is equal. For
        /// example, [400, 1100, 1100, 1800, 2000, 2500] gives "400 - 1800, 2000 - 2500" plus xUnit,
        /// because [1] equals [2]. Unlike Range, it does not fall back to Sw and Ew when the span
        /// collapses.
        /// </summary>
        public string Range1
        {
            get
            {
                if (_range == null)
                {
                    return "(unknown)";
                }
                else
                {
                    // Old four-limit ranges are widened in place to six limits by repeating the
                    // last limit. For example, [400, 1100, 1300, 2500] becomes [400, 1100, 1300,
                    // 2500, 2500, 2500], which makes the third pair empty.
                    if (_range.Length == 4)
                    {
                        float[] rangee = new float[6];
                        {
                            rangee[0] = _range[0];
                            rangee[1] = _range[1];
                            rangee[2] = _range[2];
                            rangee[3] = _range[3];
                            rangee[4] = _range[3];
                            rangee[5] = _range[3];
                        }
                        _range = rangee;
                    }
                    // Equal inner limits mean adjacent pairs touch, so both gaps closing collapses
                    // the window to one span from [0] to [5].
                    if (_range[1] == _range[2] && _range[3] == _range[4])
                    {
                        return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    }
                    else if (_range[1] == _range[2])
                    {
                        return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;

                    }
                    else if (_range[3] == _range[4])
                    {
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    }
                    else
                    {
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    }
                }
            }
        }
        public float[] Range
        {
            get
            {
                if (_range == null)
                {
                    _range = new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
                }
                else
                {
                    if (_range.Length == 4)
                    {
                        float[] rangee = new float[6];
                        {
                            rangee[0] = _range[0];
                            rangee[1] = _range[1];
                            rangee[2] = _range[2];
                            rangee[3] = _range[3];
                            rangee[4] = _range[3];
                            rangee[5] = _range[3];
                        }
                        _range = rangee;
                    }
                }

                if (Math.Abs(_range[0] - _range[5]) > 0.01)
                {
                    return _range;
                }
                else
                {
                    return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
                }
            }
            set
            {
                _range = value;
            }
        }
        /// <summary>
        /// Public field rather than a property, so XmlSerializer writes each sample as its own
        /// element without a wrapper. Ns counts these first.
        /// </summary>
        [XmlElement(ElementName = "Samples")]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        /// <summary>
        /// One entry per factor count. Selected on an entry decides which one the summary
        /// statistics below report.
        /// </summary>
        [XmlElement(ElementName = "Factors_in_PLS_model")]
        public ObservableCollection<PLSFactor> factors = new ObservableCollection<PLSFactor>();

        [XmlElement(ElementName = "Derivative_settings")]
        public int[] Der
        {
            get
            {
                return _der;
            }
            set
            {
                _der = value;
            }
        }

        [XmlElement(ElementName = "2.Derivative_settings")]
        public int[] Der2
        {
            get
            {
                return _der2;
            }
            set
            {
                _der2 = value;
            }
        }
        public string Validated { get; set; }
        /// <summary>
        /// Always false for this model type and, being get-only, never serialized.
        /// </summary>
        public bool IsSource
        {
            get
            {
                return false;
            }

        }
        public string[] Variables { get; set; }
        /// <summary>
        /// Comma-separated list of Variables; a null array gives an empty string instead of
        /// throwing.
        /// </summary>
        public string variables
        {
            get
            {
                return string.Join(", ", Variables ?? new string[0]);

            }
        }
        [XmlElement(ElementName = "Mean_of_X_after_math_treatment")]
        public double[] XMean
        {
            get
            {
                return _xmean;
            }
            set
            {
                _xmean = value;
            }
        }
        [XmlElement(ElementName = "rPLS_Weights")]
        public double[] rPLS_w
        {
            get
            {
                return _rpls_w;
            }
            set
            {
                _rpls_w = value;
            }
        }
        /// <summary>
        /// Stored by reference under the data-points-in-model element, with no check that its
        /// length matches the other vectors.
        /// </summary>
        [XmlElement(ElementName = "Data_points_in_model")]
        public byte[] Oi
        {
            get
            {
                return _oi;
            }
            set
            {
                _oi = value;
            }
        }
        /// <summary>
        /// Excluded from XML because it is derived. The loop keeps the last factor with Selected
        /// set, and reports -99.9 when no factor is selected or the list is empty. The empty setter
        /// lets binding or serialization assign a value without effect. The float value is widened
        /// to double, so the -99.9 marker is not exactly -99.9 as a double. The statistics that
        /// follow work the same way.
        /// </summary>
        [XmlIgnore]
        public double Sec
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).Sec;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        [XmlIgnore]
        public double R2c
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).R2c;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        /// <summary>
        /// Cross-validation error of the selected factor, resolved like Sec.
        /// </summary>
        [XmlIgnore]
        public double Rmsecv
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).Rmsecv;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        [XmlIgnore]
        public double R2
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).R2;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        /// <summary>
        /// Prediction error of the selected factor, resolved like Sec with the same -99.9 marker.
        /// </summary>
        [XmlIgnore]
        public double Rmsep
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).Rmsep;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        [XmlIgnore]
        public double Sep
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).Sep;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        [XmlIgnore]
        public double R2v
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).R2v;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        /// <summary>
        /// Rep of the selected factor, resolved like Sec.
        /// </summary>
        [XmlIgnore]
        public double Rep
        {
            get
            {
                float aa = -99.9f;
                for (int w = 0; w < factors.Count; w++)
                {
                    if (factors.ElementAt(w).Selected == true)
                    {
                        aa = factors.ElementAt(w).Rep;
                    }
                }
                return aa;
            }
            set
            {

            }
        }
        public double Bias_adjustment { get; set; }
        /// <summary>
        /// Zero reads as 1, so an unset slope leaves predictions unscaled, while Bias_adjustment
        /// defaults to 0 and adds nothing.
        /// </summary>
        public double Slope_adjustment
        {
            get
            {
                if (slopeadj == 0)
                {
                    return 1;
                }
                else
                {
                    return slopeadj;
                }
            }
            set
            {
                slopeadj = value;
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary serialization, which
        /// would otherwise try to serialize every listener.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for propName when anyone is subscribed; it does nothing when
        /// there are no handlers.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds the model for one factor count: the regression coefficients in B, the per-sample
    /// scores, the weights and loadings, and the calibration and validation statistics that
    /// PLSModel reports while this factor is selected.
    /// </summary>
    [Serializable()]
    public class PLSFactor : INotifyPropertyChanged
    {
        bool selected;
        /// <summary>
        /// Separate from PLSModel.nw but also static, so each PLSFactor(int) call changes the
        /// default array length for later parameterless PLSFactor objects.
        /// </summary>
        static int nw = 0;
        private float[] _b = new float[nw];
        private double[] _scores = new double[nw];
        private double[] _weights = new double[nw];
        private double[] _loadings = new double[nw];
        public PLSFactor()
        {

        }
        /// <summary>
        /// Sizes B, Scores, Weights and Loadings to nnw and stores nnw in the shared static
        /// counter.
        /// </summary>
        public PLSFactor(int nnw)
        {
            nw = nnw;
            _b = new float[nw]; _scores = new double[nw]; _weights = new double[nw]; _loadings = new double[nw];
        }
        [XmlElement(ElementName = "No_of_factor")]
        public int Fac { get; set; }
        public float Sec { get; set; }
        public float R2c { get; set; }
        public float Rmsecv { get; set; }
        public float R2 { get; set; }
        public float Rmsep { get; set; }
        public float Sep { get; set; }
        public float R2v { get; set; }
        /// <summary>
        /// Intercept paired with the coefficient vector B.
        /// </summary>
        public float B0 { get; set; }
        public float Rpd { get; set; }
        public float Rer { get; set; }
        public float Rep { get; set; }
        public float Sdb { get; set; }
        public float RMSEPX { get; set; }
        [XmlElement(ElementName = "SD_of_scores_in_factor")]
        public double PLSSS { get; set; }
        public double Mean_nH { get; set; }
        public float[] B
        {
            get
            {
                return _b;
            }
            set
            {
                _b = value;
            }
        }
        /// <summary>
        /// PLSModel.Ns falls back to the length of this array on the first factor when the model
        /// has no samples.
        /// </summary>
        public double[] Scores
        {
            get
            {
                return _scores;
            }
            set
            {
                _scores = value;
            }
        }
        public double[] Weights
        {
            get
            {
                return _weights;
            }
            set
            {
                _weights = value;
            }
        }
        public double[] Loadings
        {
            get
            {
                return _loadings;
            }
            set
            {
                _loadings = value;
            }
        }
        /// <summary>
        /// Always reads as null and discards any assignment, so nothing is kept for it.
        /// </summary>
        public double[] CorrelNw
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        public double[] CorrelLab
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        /// <summary>
        /// Raises a notification only when the value actually changes, so setting the same value
        /// again does not fire handlers bound to it.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (value != selected)
                {
                    selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }
        /// <summary>
        /// Extra coefficient vectors kept with this factor, each in its own PLSFactorBs.
        /// </summary>
        public ObservableCollection<PLSFactorBs> bs = new ObservableCollection<PLSFactorBs>();
        /// <summary>
        /// Samples kept per factor, separate from the model-level collection that Ns counts.
        /// </summary>
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }


    [Serializable()]
    public class PLSFactorBs : INotifyPropertyChanged
    {
        /// <summary>
        /// Although nw is declared after this line, it is static, so it is already set when this
        /// instance field is initialized. The array takes whatever length the last PLSFactorBs(int)
        /// call stored.
        /// </summary>
        private float[] _b = new float[nw];
        static int nw = 0;
        public PLSFactorBs()
        {

        }
        /// <summary>
        /// Sizes B to nnw and records that size for later parameterless instances.
        /// </summary>
        public PLSFactorBs(int nnw)
        {
            nw = nnw;
            _b = new float[nw];
        }
        public float[] B
        {
            get
            {
                return _b;
            }
            set
            {
                _b = value;
            }
        }

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bound listeners of a change to propName, doing nothing when none are attached.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
