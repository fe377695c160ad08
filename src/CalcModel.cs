/*
 * Holds only the common identity fields (UID, name, description, group, unit) for a model whose
 * Type reports "Calc". It raises property-change notifications the same way as the other model
 * classes.
 */
using System.Runtime.CompilerServices;
using System;
using System.ComponentModel;

namespace Alligator
{
    #region Calibrations
    /// <summary>
    /// A dummy calc model.
    /// </summary> 
    [Serializable]
    public class CalcModel : INotifyPropertyChanged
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
        /// Common model parameters
        /// </summary> 
        public string UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string Unit { get; set; }

        public CalcModel() { }
        /// <summary>
        /// The empty setter makes Type read/write, so XmlSerializer writes "Calc" and discards the
        /// value on load.
        /// </summary>
        public string Type { get { return "Calc"; } set{}}


        #endregion
    }
    #endregion

}
