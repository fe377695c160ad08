/*
 * Holds the fit statistics and factor range of one LOCAL submodel; LOCALModel reports its
 * statistics from the last submodel with Selected set. Selected is the only property that raises
 * PropertyChanged, and it does so only when its value actually changes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using Alligator;

namespace Alligator
{
    [Serializable]
    public class LOCALSubmodel : INotifyPropertyChanged
    {
        public int Pos { get; set; }

        public int Startfactor { get; set; }
        public int Stopfactor { get; set; }
        public int NoSamples { get; set; }
        public float Rmsep { get; set; }
        public float Bias { get; set; }
        public float Sep { get; set; }
        public float R2 { get; set; }
        public float Rpd { get; set; }
        public float Slope { get; set; }
        public float H { get; set; }
        public float Sd { get; set; }
        /// <summary>
        /// Kept out of runtime serialization; this submodel's samples exist only in memory.
        /// </summary>
        [NonSerialized]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();

        bool selected = false;
        public bool Selected
        {
            get
            {
                return selected;
            }

            set
            {
                // Assigning the current value again raises no event.
                if (value != selected)
                {
                    selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        public LOCALSubmodel() { }

        /// <summary>
        /// The event field is not serialized, so listeners are not carried along with the submodel.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
