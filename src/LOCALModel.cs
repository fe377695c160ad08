/*
 * Holds one LOCAL calibration model: descriptive metadata, spectral preprocessing settings and
 * arrays, a list of LOCALSubmodel entries and a list of PCASample entries, laid out for XML
 * serialization through element-name attributes. The fit statistics Rmsep, Sep, Bias, Rpd, Slope,
 * R2, NoSamples, StartFactor and StopFactor are not stored here. They are read from the last
 * submodel with Selected set, so changing the selection changes what they report. Several
 * read-only properties ending in 1 turn stored codes, arrays and encrypted strings into display
 * text. The per-data-point arrays are sized from a static count that every instance shares and
 * that the sized constructors set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;


namespace Alligator
{
    [Serializable]
    public class LOCALModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance shares it: the array field initializers below read it, and the
        /// parameterless constructor, which XmlSerializer uses, sizes those arrays from the value
        /// most recently passed to LOCALModel(int).
        /// </summary>
        static int nw;
        /// <summary>
        /// Static count set by LOCALModel(int, int); it is separate from the per-instance Ns
        /// property.
        /// </summary>
        static int ns;

        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Display form of Description that adds a note when LogValue marks the y variable as log
        /// transformed.
        /// </summary>
        public string Description1
        {
            get
            {
                if (LogValue) return Description + " (log transformed y variable)";
                else return Description;
            }
        }
        public DateTime Created { get; set; }
        public string Group { get; set; }
        public string Unit { get; set; }

        public bool LogValue { get; set; } = false;
        [XmlElement("Number_of_validation_samples")]
        public int Ns { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }

        /// <summary>
        /// Scans every submodel and keeps the Rmsep of the last one with Selected true; with no
        /// selected submodel, or an empty list, it yields -99.9. Example: submodels with Rmsep 0.4
        /// (selected) and 0.3 (not selected) give 0.4.
        /// </summary>
        public float Rmsep
        {
            get
            {
                float ret = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected == true)
                    {
                        ret = submodels.ElementAt(i).Rmsep;
                    }                                       
                }
                return ret;
            }

            // The empty setter lets XmlSerializer include the computed value in its output; on
            // reading, the incoming value is dropped and the getter goes on reporting the selected
            // submodel.
            set
            {
               
            }
        }
        /// <summary>
        /// Same scan as Rmsep: the Sep of the last selected submodel, or -99.9 when none is
        /// selected.
        /// </summary>
        public float Sep
        {
            get
            {
                float ret = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected == true)
                    {
                        ret = submodels.ElementAt(i).Sep;
                    }
                }
                return ret;
            }
            set
            {

            }
        }
        /// <summary>
        /// Bias of the last selected submodel, or -99.9 when none is selected.
        /// </summary>
        public float Bias
        {
            get
            {
                float ret = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected == true)
                    {
                        ret = submodels.ElementAt(i).Bias;
                    }
                }
                
                return ret;
            }
            set
            {

            }
        }
        /// <summary>
        /// Rpd of the last selected submodel, or -99.9 when none is selected.
        /// </summary>
        public float Rpd
        {
            get
            {
                float ret = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected == true)
                    {
                        ret = submodels.ElementAt(i).Rpd;
                    }
                }
                return ret;
            }
            set
            {

            }
        }

        public float Rer { get; set; }

        /// <summary>
        /// Slope of the last selected submodel, or -99.9 when none is selected.
        /// </summary>
        public float Slope
        {
            get
            {
                float ret = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected == true)
                    {
                        ret = submodels.ElementAt(i).Slope;
                    }
                }
                return ret;
            }
            set
            {

            }
        }

        /// <summary>
        /// R2 of the last selected submodel, or -99.9 when none is selected.
        /// </summary>
        public float R2
        {
            get
            {
                float ret = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected == true)
                    {
                        ret = submodels.ElementAt(i).R2;
                    }
                }
                return ret;
            }
            set
            {

            }
        }

        public double Bias_adjustment { get; set; } = 0;
        /// <summary>
        /// Backing value for Slope_adjustment; its default of 0 is reported as 1.
        /// </summary>
        double slopeadj;
        public double Slope_adjustment
        {
            get
            {
                // Treats an unset or zero slope as the neutral factor 1, so assigning 0 also reads
                // back as 1.
                if (slopeadj == 0) return 1;
                else return slopeadj;
            }

            set
            {
                slopeadj = value;
            }
        }
        [XmlElement("No_of_samples_to_select")]
        public int NoSamples
        {
            get
            {
                // Integer form of the same scan: the NoSamples of the last selected submodel, or
                // -99 when none is selected.
                int i= -99;
                for (int ii = 0; ii < submodels.Count; ii++)
                {
                    if (submodels.ElementAt(ii).Selected == true)
                    {
                        i = submodels.ElementAt(ii).NoSamples;
                    }
                }
                return i;
            }
            set
            {

            }
        }
        public int SelectionRule { get; set; } = 0;
        public string SelectionRule1
        {
            get
            {
                string s = "";
                // Maps the stored code to a label: 0 gives correlation, 1 gives neighborhood H,
                // and any other value gives an empty string.
                if (SelectionRule == 0) s = "correlation";
                else if (SelectionRule == 1) s = "neighborhood H";
                return s;
            }
        }
        public int OutlierPasses { get; set; } = 0;
        public double HOutlier { get; set; } = 0;
        public double TOutlier { get; set; } = 0;
        public string RepeatSet { get; set; }
        public string RepeatSet1
        {
            get
            {
                string s = "";
                // Gives empty text when no repeat set is named; otherwise gives the name plus
                // RFactor, e.g. RepeatSet A and RFactor 0.5 give A (F: 0.5).
                if (RepeatSet != null && RepeatSet.Length > 0)
                {
                    s = RepeatSet + " (F: " + RFactor.ToString() + ")";
                }
                return s;
            }
        }
        public string RepUID { get; set; }
        public float RFactor { get; set; } = 0.000f;
        /// <summary>
        /// Formats the stored range as three start-end pairs followed by xUnit, merging two pairs
        /// where one ends at the value where the next starts. Example: {400, 1100, 1300, 2500,
        /// 2500, 2500} has _range[3] equal to _range[4], so it prints 400 - 1100, 1300 - 2500.
        /// Unlike Range, it reads the raw field and shows (unknown) for null instead of falling
        /// back to Sw and Ew.
        /// </summary>
        public string Range1
        {
            get
            {
                if (_range == null) return "(unknown)";
                else if (_range.Length == 4)
                {
                    // A four-value range is widened to six by repeating its last value, and the
                    // widened array replaces _range, so just reading this property changes stored
                    // state.
                    float[] target = new float[6];
                    target[0] = _range[0];
                    target[1] = _range[1];
                    target[2] = _range[2];
                    target[3] = _range[3];
                    target[4] = _range[3];
                    target[5] = _range[3];
                    _range = target;
                }
                if (_range[1] == _range[2] && _range[3] == _range[4]) return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                else if (_range[1] == _range[2]) return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                else if (_range[3] == _range[4]) return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                else return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
            }
        }
        /// <summary>
        /// Six boundaries forming three start-end pairs along the x axis; four-element arrays are
        /// still accepted and widened when read.
        /// </summary>
        float[] _range = new float[6];
        public float[] Range
        {
            get
            {
                // A null range is rebuilt from Sw and Ew and stored, giving one segment that
                // covers the whole spectrum.
                if (_range == null)
                {
                    _range = new float[6] { Sw, Sw, Sw, Ew, Ew, Ew };
                }
                else if (_range.Length == 4)
                {
                    float[] target = new float[6];
                    target[0] = _range[0];
                    target[1] = _range[1];
                    target[2] = _range[2];
                    target[3] = _range[3];
                    target[4] = _range[3];
                    target[5] = _range[3];
                    _range = target;
                }
                // When the first and last boundaries differ by 0.01 or less, the stored range
                // counts as empty and a fresh Sw-Ew range is returned without being stored.
                // Otherwise the stored array itself is returned, so writing into it changes the
                // model.
                if (Math.Abs(_range[0] - _range[5]) > 0.01) return _range;
                else
                {
                    float[] target = new float[6] { Sw, Sw, Sw, Ew, Ew, Ew };
                    return target;
                }
            }
            set
            {
                _range = value;
            }
        }

        public int StopFactor
        {
            get
            {
                // Stopfactor of the last selected submodel, or -99 when none is selected;
                // StartFactor below does the same with Startfactor.
                int i = -99;
                for (int ii = 0; ii < submodels.Count; ii++)
                {
                    if (submodels.ElementAt(ii).Selected == true)
                    {
                        i = submodels.ElementAt(ii).Stopfactor;
                    }
                }
                return i;
            }
            set
            {

            }
        }

        public int StartFactor
        {
            get
            {
                int i = -99;
                for (int ii = 0; ii < submodels.Count; ii++)
                {
                    if (submodels.ElementAt(ii).Selected == true)
                    {
                        i = submodels.ElementAt(ii).Startfactor;
                    }
                }
                return i;
            }
            set
            {

            }
        }

        public int FStartFactor { get; set; } = 0;
        public int FStopFactor { get; set; } = 0;
        public int Rf { get; set; } = 0;
        [XmlElement("Mean_nH")]
        public double Mean_nH { get; set; } = 0;
        [XmlElement("Scatter_correction")]
        public int Scatter { get; set; } = 0;
        [XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; } = 0;
        public int ScatterWW { get; set; } = 0;
        public int Scatter2WW { get; set; } = 0;
        public string ScatterDesc { get; set; }
        [XmlElement("Signal_correction")]
        public int Signal { get; set; } = 0;
        [XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; } = 0;
        public string Database { get; set; }
        public string Source { get; set; }
        [XmlElement("Number_of_samples_in_calibration_dataset")]
        public int Nsdb { get; set; } = 0;
        public string Derivative { get; set; }



        [XmlElement("Master_number")]
        public string Mn { get; set; } = null;
        [XmlElement("No_of_data_points_in_model")]
        public int Eqa_nw { get; set; }
        [XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        [XmlElement("First_data_point")]
        public float Sw { get; set; }
        [XmlElement("Last_data_point")]
        public float Ew { get; set; }
        [XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; } = null;
        public string key { get; set; } = null;
        public string Owner { get; set; }
        /// <summary>
        /// Decrypts key, splits the result at dots and shows the first two parts joined by a dot.
        /// Any exception thrown while decrypting is swallowed and yields a lone dot, and two empty
        /// leading parts yield (free model).
        /// </summary>
        public string key1
        {
            get
            {
                // One 32-byte array fills both byte-array arguments of SimpleDecrypt; Owner1
                // builds the same array.
                byte[] iVBytes = Enumerable.Repeat((byte)0x31, 32).ToArray();
                string[] words = null;
                try
                {
                    words = Encryption.SimpleDecrypt(key, iVBytes, iVBytes, 0).Split('.');
                }
                catch { }
                if (words == null) return ".";
                else if (words[0] == "" && words[1] == "") return "(free model)";
                return words[0] + "." + words[1];
            }
            
        }
        /// <summary>
        /// Same decoding as key1, applied to Owner, except that a failed decryption shows
        /// (unknown).
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] iVBytes = Enumerable.Repeat((byte)0x31, 32).ToArray();
                string[] words = null;
                try
                {
                    words = Encryption.SimpleDecrypt(Owner, iVBytes, iVBytes, 0).Split('.');
                }
                catch { }
                if (words == null) return "(unknown)";
                else if (words[0] == "" && words[1] == "") return "(free model)";
                return words[0] + "." + words[1];
            }
           
        }
        public string Validated { get; set; }

        /// <summary>
        /// Derivative settings, five entries by default; the setter replaces the whole array.
        /// </summary>
        int[] _der = new int[5];

        [XmlElement("Derivative_settings")]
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
        /// <summary>
        /// Sized from the static nw when the instance is created and reallocated by
        /// LOCALModel(int); the setter stores the caller's array reference as it is.
        /// </summary>
        float[] _mscmean = new float[nw];
        [XmlElement("Mean_for_MSC_calculation")]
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
        float[] _emscmean = new float[nw];
        [XmlElement("Vector_for_EMSC_calculation")]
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
        /// <summary>
        /// The jagged arrays serialize as one wrapper element holding one element per row, named by
        /// XmlArrayItem.
        /// </summary>
        [XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }

        [XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }

        [XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }

        [XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        double[] _xmean = new double[nw];
        [XmlElement("Mean_of_X_after_math_treatment")]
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
        byte[] _oi = new byte[nw];
        [XmlElement("Data_points_in_model")]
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
        /// Fixed model type tag; since it has only a getter, XmlSerializer leaves it out.
        /// </summary>
        public string Type { get { return "LOCAL"; } }
        public string SubType { get; set; }
        public string[] Variables { get; set; }
        /// <summary>
        /// Comma-separated list of Variables; a null array gives an empty string.
        /// </summary>
        public string variables
        { 
            get
            {
                return string.Join(", ", Variables ?? new string[0]);
            }
            
        }
        public string Alligator_version { get; set; }

        /// <summary>
        /// XmlElement on a collection writes each submodel as a repeated Submodels element directly
        /// inside the model, with no wrapper element; samples below are written the same way.
        /// </summary>
        [XmlElement("Submodels")]
        public ObservableCollection<LOCALSubmodel> submodels = new ObservableCollection<LOCALSubmodel>();
        [XmlElement("Samples")]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();

        /// <summary>
        /// Needed by XmlSerializer; the arrays keep the sizes taken from the static nw.
        /// </summary>
        public LOCALModel() { }

        /// <summary>
        /// Sets the shared nw, which also affects instances created later. It then reallocates the
        /// four per-data-point arrays, because the field initializers already ran with the previous
        /// nw.
        /// </summary>
        public LOCALModel(int nnw)
        {
            nw = nnw;
            _mscmean = new float[nw]; _emscmean = new float[nw]; _xmean = new double[nw]; _oi = new byte[nw];
        }
        /// <summary>
        /// Runs LOCALModel(nnw) first, then stores nns in the shared static ns.
        /// </summary>
        public LOCALModel(int nns, int nnw) : this(nnw)
        {
            ns = nns;
        }

        /// <summary>
        /// Kept out of runtime serialization, so subscribers are not serialized along with the
        /// model.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when there are no
        /// subscribers.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


    }
}
