/*
 * Holds a series of samples. Serie owns the Sample and Constituent collections and derives from
 * them its sample count, its constituent count and a comma-separated list of constituent names.
 * Sample raises PropertyChanged from its own setters, and most of them fire only when the value
 * actually changes. Serie and Constituent leave raising the event to their callers. Sample sizes
 * its Lab and Spect arrays from static counts that its sized constructor sets and that all later
 * instances share.
 */
using Accord.Math;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Xml.Serialization;

namespace Alligator
{
    [Serializable]
    public class Serie : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        
        public int Position { get; set; }
        public string UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public DateTime Created { get; set; }
        [XmlElement("Number_of_samples")]
        public int Ns { get { return this.samples.Count; } }
        [XmlElement("Number_of_constituents")]
        public int Nc { get { return this.constituents.Count; } }
        [XmlElement("Master_number")]
        public string Mn { get; set; }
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
        string type = "";
        /// <summary>
        /// Null or empty reads back as "spectra", so assigning "" restores that default.
        /// </summary>
        public string Type
        {
            get
            {
                if (type == null || type == "")
                    return "spectra";
                else
                    return type;
            }
            set { type = value; }
        }
        /// <summary>
        /// XmlIgnore keeps both offsets out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public int ppreoffset, ppostoffset;
        public ObservableCollection<Sample> samples = new ObservableCollection<Sample>();
        public ObservableCollection<Constituent> constituents = new ObservableCollection<Constituent>();
        /// <summary>
        /// Joins constituent names in collection order with ", " and cuts the trailing separator,
        /// so Fat and Protein give "Fat, Protein". An empty collection gives an empty string.
        /// </summary>
        public string Constituents
        {
            get 
            { 
                string cs = "";
                for (int i = 0; i < constituents.Count; i++)
                {
                    cs = cs + constituents.ElementAt(i).Name + ", "; 
                }
                if (cs.Length > 2)
                    return cs.Substring(0, cs.Length - 2);
                else
                    return "";
            }
        }
    }

    [Serializable]
    public class Sample : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Shared by every Sample. The sized constructor overwrites them, and instances created
        /// later through the parameterless constructor get Lab and Spect arrays of those lengths.
        /// </summary>
        private static int nc, nw;
        public int Position { get; set; }
        private string name;
        public string Name
        {
            get { return name; }
            // PropertyChanged fires only on a real change; assigning the current name raises
            // nothing. Code, Id and Selected follow the same pattern.
            set
            {
                if (value != name)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public DateTime Datetime { get; set; }
        private string id;
        private string code;
        private bool deleted, selected;
        public string Code
        {
            get { return code; }
            set
            {
                if (value != code)
                {
                    code = value;
                    NotifyPropertyChanged("Code");
                }
            }
        }
        [XmlElement("Serial_number")]
        public string Sn { get; set; }
        public string Id
        {
            get { return id; }
            set
            {
                if (value != id)
                {
                    id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (value != selected)
                {
                    selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }
        public bool Deleted
        {
            get { return deleted; }
            // Setting true clears Selected first, which raises its own change, so a deleted sample
            // is never left selected. Setting false leaves Selected as it is.
            set
            {
                if (value)
                    Selected = false;
                if (value != deleted)
                {
                    deleted = value;
                    NotifyPropertyChanged("Deleted");
                }
            }
        }
        private float[] _lab = new float[nc];
        public float[] Lab
        {
            get { return _lab; }
            // Raises Lab on every assignment, even when the same array is assigned again. Spect
            // behaves the same way.
            set
            {
                _lab = value;
                NotifyPropertyChanged("Lab");
            }
        }
        private float[] _spect = new float[nw];
        public float[] Spect
        {
            get { return _spect; }
            set
            {
                _spect = value;
                NotifyPropertyChanged("Spect");
            }
        }
        public Sample()
        {
        }
        /// <summary>
        /// Stores the counts in the shared static fields before allocating. The field initializers
        /// have already run with the previous counts.
        /// </summary>
        public Sample(int nnc, int nnw)
        {
            nc = nnc;
            nw = nnw;
            _lab = new float[nc];
            _spect = new float[nw];
        }

    }

    [Serializable]
    public class Constituent : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public int Pos { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public bool Active { get; set; }
        public bool Categorical { get; set; }
        public Constituent() { }
        /// <summary>
        /// Copies all five arguments into the matching properties without checking them.
        /// </summary>
        public Constituent(int pos, string name, string unit, bool active, bool categorical)
        {
            Pos = pos;
            Name = name;
            Unit = unit;
            Active = active;
            Categorical = categorical;
        }
    }

}
