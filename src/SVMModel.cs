/*
 * Holds one support-vector-machine calibration for a single constituent, with the same
 * preprocessing, range and key fields as the ANN model. It also holds a collection of SVMSubmodel
 * candidates, each with its own cost/gamma settings, fit statistics and SVM. Most headline
 * statistics (B0, Sec, R2c, Rmsecv, R2, Bias, Rmsep, Sep, R2v, NumC, Cost, Gamma) are not stored
 * on the model but read from the last submodel marked Selected, with a negative sentinel when none
 * is selected. Changing which submodel is Selected therefore changes what the model reports,
 * though the submodel raises its change notice only on itself. The per-data-point arrays are sized
 * from a static count that the int constructor sets.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using Alligator;
using Accord.Statistics.Kernels;
using Accord.MachineLearning.VectorMachines;
using Accord.Math;

namespace Alligator
{
    /// <summary>
    /// Creates a SVM model for one constituent
    /// </summary> 
    [Serializable]
    public class SVMModel : INotifyPropertyChanged
    {
        #region Model parameters
        /// <summary>
        /// Kept out of binary serialization so a deserialized model starts with no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        
        /// <summary>
        /// Backing field for Slope_adjustment; a stored 0 is read back as 1.
        /// </summary>
        private double slopeadj; //property adjustment
        /// <summary>
        /// Common model parameters
        /// </summary> 
        public string UID { get; set; } 
        public int Position { get; set; }
        public string Name { get; set; } 
        public string Description { get; set; } 
        /// <summary>
        /// Adds a log-transform note to Description when LogValue is set.
        /// </summary>
        public string Description1 { get { if (LogValue) return Description + " (log transformed y variable)"; else return Description; } }
        public DateTime Created { get; set; }
        public string Group { get; set; } 
        public string Unit { get; set; } 
        public bool LogValue { get; set; }
        [XmlElement("Number_of_validation_samples")]
        public int Ns { get; set; } 
        public float Mean { get; set; } 
        public float Sd { get; set; } 
        public float Min { get; set; }
        public float Max { get; set; } 

        /// <summary>
        /// Scans every submodel and keeps the B0 of the last one marked Selected; with none
        /// selected it returns -99.9. The empty setter lets XmlSerializer write the value while
        /// discarding it on load, so it is always recomputed from submodels.
        /// </summary>
        public float B0 { get { float b=-99.9f; for (int i=0; i<submodels.Count;i++) {if (submodels.ElementAt(i).Selected) b=submodels.ElementAt(i).B0;} return b;} set { } }
        /// <summary>
        /// Same pattern: the last selected submodel wins, and -99.9 means none is selected. With
        /// submodels 0 and 2 both selected, submodel 2's Sec is returned. ElementAt uses the
        /// collection's indexer, so each lookup is direct.
        /// </summary>
        public float Sec 
        {
            get
            {
                float sec=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) sec = submodels.ElementAt(i).Sec; 
                return sec;
            }
            set { }
        }
        /// <summary>
        /// Taken from the last selected submodel, or -99.9 when none is selected; written to XML
        /// but not restored from it.
        /// </summary>
        public float R2c 
        {
            get
            {
                float r=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).R2c; 
                return r;
            }
            set { }
        }
        public float Rmsecv 
        {
            get
            {
                float r=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).Rmsecv; 
                return r;
            }
            set { }
        }
        public float R2 
        {
            get
            {
                float r=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).R2; 
                return r;
            }
            set { }
        }
        /// <summary>
        /// Taken from the submodel's Bias, not its BiasCV; -99.9 when none is selected.
        /// </summary>
        public float Bias 
        {
            get
            {
                float r=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).Bias; 
                return r;
            }
            set { }
        }
        /// <summary>
        /// Unlike the statistics around it, Slope is stored on the model itself and is not read
        /// from a submodel.
        /// </summary>
        public float Slope { get; set; }
        public float Rmsep 
        {
            get
            {
                float r=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).Rmsep; 
                return r;
            }
            set { }
        }
        public float Sep 
        {
            get
            {
                float r=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).Sep; 
                return r;
            }
            set { }
        }
        public float R2v 
        {
            get
            {
                float r=-99.9f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).R2v; 
                return r;
            }
            set { }
        }
        /// <summary>
        /// Rpd and Rer are stored on the model, even though each submodel has its own Rpd and Rer.
        /// </summary>
        public float Rpd { get; set; }
        public float Rer { get; set; }
        /// <remarks/>
        public double Bias_adjustment { get; set; } 
        /// <remarks/>
        public double Slope_adjustment { get { if (this.slopeadj == 0) return 1; else return slopeadj; } set { slopeadj = value; } }
        /// <remarks/>
        [XmlElement("No_of_samples_to_select")]
        public int NoSamples { get; set; }
        public int OutlierPasses { get; set; }
        public double TOutlier { get; set; } 
        /// <summary>
        /// Get-only, so XmlSerializer does not write it; -99 when no submodel is selected.
        /// </summary>
        public int NumC 
        { 
            get
            {
                int r=-99;
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).NumC; 
                return r;
            }
        }       
        public float Cost 
        { 
            get
            {
                float r=-99.9f;
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).Cost; 
                return r;
            }
        }
        /// <summary>
        /// The sentinel here is -99.99, unlike the -99.9 used by the other float lookups, so
        /// callers testing for "none selected" must check this value.
        /// </summary>
        public float Gamma 
        { 
            get
            {
                float r=-99.99f; 
                for (int i = 0; i < submodels.Count; i++) 
                    if (submodels.ElementAt(i).Selected) r = submodels.ElementAt(i).Gamma; 
                return r;
            }
        }
        /// <remarks/>
        [XmlElement("Scatter_correction")]
        public int Scatter { get; set; } 
        [XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; } 
        /// <remarks/>
        public int ScatterWW { get; set; }
        public int Scatter2WW { get; set; }
        public string ScatterDesc { get; set; }
        /// <remarks/>
        [XmlElement("Signal_correction")]
        public int Signal { get; set; }
        [XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; }
        /// <remarks/>
        public string Database { get; set; }
        [XmlElement("Number_of_samples_in_calibration_dataset")]
        public int Nsdb { get; set; } 
        /// <remarks/>
        public string Derivative { get; set; } 
        public int Rf { get; set; }
        [XmlElement("Master_number")]
        public string Mn { get; set; } 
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
        public string yUnit { get; set; }
        public string Source { get; set; }
        public string RepeatSet { get; set; }
        public string RepeatSet1 {get {string a = "";if (RepeatSet != null && RepeatSet.Length>0) a = RepeatSet + " (F: " + RFactor + ")"; return a;} }
        public float RFactor { get; set; }
        public string key { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Get-only and not serialized; always "SVM".
        /// </summary>
        public string Type { get { return "SVM"; } }
        public string SubType { get; set; }
        
        /// <summary>
        /// Formats up to three min/max pairs as text, merging neighbouring pairs whose boundaries
        /// match and appending xUnit. It reads the field directly, so an unset range shows as "0 -
        /// 0" rather than Sw to Ew.
        /// </summary>
        public string Range1 
        {
            get 
            {
                if (_range == null) return "(unknown)";
                else
                {
                    // Four-value ranges from older files are widened to six by repeating the last
                    // value, and the widened array is stored back.
                    if (_range.Length == 4) //patch old model format
                    {
                        float[] r = new float[6];
                        r[0] = _range[0]; r[1] = _range[1]; r[2] = _range[2];  r[3] = _range[3];
                        r[4] = _range[3]; r[5] = _range[3]; _range = r;
                    }
                    // Example: {1100, 1500, 1500, 2000, 2000, 2500} matches both pairs and prints
                    // "1100 - 2500" followed by xUnit.
                    if (_range[1] == _range[2] && _range[3] == _range[4])
                        return _range[0].ToString() + " - " + _range[5].ToString() + " " + this.xUnit;
                    else if (_range[1] == _range[2])
                        return _range[0].ToString() + " - " + _range[3].ToString() + ", " +
                            _range[4].ToString() + " - " + _range[5].ToString() + " " + this.xUnit;
                    else if (_range[3] == _range[4])
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " +
                            _range[2].ToString() + " - " + _range[5].ToString() + " " + this.xUnit;
                    else
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " +
                            _range[2].ToString() + " - " + _range[3].ToString() + ", " +
                            _range[4].ToString() + " - " + _range[5].ToString() + " " + this.xUnit;
                }
            }
        }
        
        /// <summary>
        /// Returns the stored six-value array itself, not a copy, so changes made by the caller
        /// reach the model.
        /// </summary>
        public float[] Range
        {
            //Min, Max, Min, Max, Min, Max for 0 (5) regions
            get 
            {
                if (_range.Length == 4) //patch old model format
                    {
                        float[] r = new float[6];
                        r[0] = _range[0]; r[1] = _range[1]; r[2] = _range[2];  r[3] = _range[3];
                        r[4] = _range[3]; r[5] = _range[3]; _range = r;
                    }
                // When the outer bounds are within 0.01 of each other, as in the all-zero default,
                // a single Sw to Ew region is returned instead.
                if (Math.Abs(_range[0] - _range[5]) > 0.01)
                    return _range;
                else
                    return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
            }

            set { _range = value; }
        }
        /// <summary>
        /// Returns the first two dot-separated parts of the decrypted key: "." when decryption
        /// throws, "(free model)" when both parts are empty.
        /// </summary>
        public string key1
        {
            get
            {
                // One fixed 32-byte array is passed as both byte-array arguments of SimpleDecrypt.
                byte[] xx = Enumerable.Repeat((byte)49, 32).ToArray(); 
                string[] s = null;
                try { s = Encryption.SimpleDecrypt(key, xx, xx, 0).Split('.'); }
                catch { }
                if (s==null) return (".");
                if (s[0] == "" && s[1] == "") return ("(free model)");
                return (s[0] + "." + s[1]);
            }

        }
        /// <summary>
        /// Same decoding as key1 applied to Owner, with "(unknown)" as the result on failure.
        /// </summary>
        public string Owner1 
        {
            get
            {
                byte[] xx = Enumerable.Repeat((byte)49, 32).ToArray(); 
                string[] s = null;
                try {s = Encryption.SimpleDecrypt(this.Owner, xx, xx, 0).Split('.'); }
                catch {}                
                if (s==null) return ("(unknown)");
                if (s[0]=="" && s[1]=="") return("(free model)"); 
                return (s[0] +"."+s[1]);         
            }
        }
                              
        public string Validated { get; set; }
        /// <remarks/> 
        [XmlElement("Derivative_settings")]
        public int[] Der { get { return _der; } set { _der = value; } }
        [XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get { return _mscmean; } set { _mscmean = value; } }
        [XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get { return _emscmean; } set { _emscmean = value; } }       
        /// <remarks/>
        [XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        /// <remarks/>
        [XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        /// <remarks/>
        [XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        /// <remarks/>
        [XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        /// <remarks/>
        [XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean { get { return _xmean; } set { _xmean = value; } }
        /// <summary>
        /// Stored per data point beside XMean; its XML element name keeps it separate from the mean
        /// vector.
        /// </summary>
        [XmlElement("SD_of_X_after_math_treatment")]
        public double[] XSd { get { return _xsd; } set { _xsd = value; } }
        [XmlElement("Data_points_in_model")]
        public byte[] Oi { get { return _oi; } set { _oi = value; } }
        public string[] Variables { get; set; }
        /// <summary>
        /// Comma-delimited variable names for results; null Variables yields "".
        /// </summary>
        public string variables { get { return String.Join(", ", Variables ?? new string[0]); } }
        public string Alligator_version { get; set; }
        /// <summary>
        /// Shared by all SVMModel instances; the field initializers below read it, so the
        /// parameterless constructor sizes arrays from the last nnw seen (0 at first).
        /// </summary>
        private static int nw;
        /// <summary>
        /// Derivative settings always have five entries, whatever nw is.
        /// </summary>
        private int[] _der = new int[5]; private float[] _mscmean = new float[nw]; private float[] _emscmean = new float[nw]; 
        private double[] _xmean = new double[nw]; private double[] _xsd = new double[nw]; private byte[] _oi = new byte[nw];        
        /// <summary>
        /// Excluded from XML, so it is null after loading until it is set again.
        /// </summary>
        [XmlIgnore]
        public Accord.MachineLearning.VectorMachines.SupportVectorMachine<IKernel> svm { get; set; }	
        
        private float[] _range = new float[6];
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        /// <summary>
        /// XmlElement on a collection writes each submodel as its own repeated "Submodels" element
        /// with no wrapper element. Their Selected flags are saved too, which is what the aggregate
        /// getters read after loading.
        /// </summary>
        [XmlElement("Submodels")]
        public ObservableCollection<SVMSubmodel> submodels = new ObservableCollection<SVMSubmodel>();
        #endregion
        public SVMModel() { }
        /// <summary>
        /// Sets the shared static nw before reallocating this instance's per-data-point arrays.
        /// </summary>
        public SVMModel(int nnw) { nw = nnw; _mscmean = new float[nw]; _emscmean = new float[nw]; _xmean = new double[nw]; _xsd = new double[nw]; _oi = new byte[nw]; }
    }

    /// <summary>
    /// One candidate SVM fit with its parameters and statistics. The parent model reports the
    /// values of whichever candidate is Selected.
    /// </summary>
    [Serializable]
    public class SVMSubmodel : INotifyPropertyChanged
    {
        #region Model parameters
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Backing field for Selected, so the setter can compare before notifying.
        /// </summary>
        bool selected;
        public int Pos { get; set; }
        /// <summary>
        /// Bias of this candidate; the parent's Bias getter reads this field, not BiasCV.
        /// </summary>
        public float Bias { get; set; }
        public int NumC { get; set; }
        public int NumG { get; set; }
        public float Cost { get; set; }
        public float Gamma { get; set; }
        public int SV { get; set; }
        public float Sec { get; set; }
        public float R2c { get; set; }
        public float Rmsecv { get; set; }
        public float R2 { get; set; }
        public float BiasCV { get; set; }
        public float Rmsep { get; set; }
        public float Sep { get; set; }
        public float R2v { get; set; }
        public float B0 { get; set; }
        public float Rpd { get; set; }
        public float Rer { get; set; }
        /// <summary>
        /// Raises "Selected" only on an actual change. It does not clear other submodels, so
        /// several can be selected, and the parent then uses the last one.
        /// </summary>
        public bool Selected { get { return selected; } set { if (value != selected) { selected = value; NotifyPropertyChanged("Selected");}} }
        /// <summary>
        /// The trained machine is not written to XML and must be assigned again after loading.
        /// </summary>
        [XmlIgnore]
        public Accord.MachineLearning.VectorMachines.SupportVectorMachine<IKernel> svm { get; set; }
        /// <summary>
        /// Unlike the parent model's samples, these are excluded from XML.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        #endregion
        public SVMSubmodel() { }
    }
}
