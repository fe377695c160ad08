/*
 * Simple containers for cross-validation samples and for a calibration that groups model files,
 * each file carrying its own list of constituents. CalModel keeps its model files in a list that
 * is exposed both as a public field and through ModelFiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Alligator
{
    public class CVSample
    {
        /// <summary>
        /// The default arrays hold 2000 input points and 64 lab values. The setters can replace
        /// them with arrays of any length.
        /// </summary>
        private double[] _inn = new double[2000];
        private double[] _inn2 = new double[2000];
        private double[] _lab = new double[64];
        public string Name { get; set; }
        public string ID { get; set; }
        public double Out { get; set; }
        public int Position { get; set; }
        public double Pre { get; set; }
        public double gH { get; set; }
        public double nH { get; set; }
        public string neighbor { get; set; }
        public double[] Inn { get => _inn; set => _inn = value; }
        public double[] Inn2 { get => _inn2; set => _inn2 = value; }
        public double[] Lab { get => _lab; set => _lab = value; }
        public int Nc { get; set; }
    }

    public class CalModel : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public DateTime Created { get; set; }
        public bool IntelliScan { get; set; }
        public bool RMS { get; set; }
        public double Limit { get; set; }
        public int ForceLC { get; set; }
        public int RS { get; set; }
        public int SS { get; set; }
        public int PSO { get; set; }
        public string PSOText { get; set; }
        public int PSSN { get; set; }
        public string PSSNText { get; set; }
        public int PSSNInc { get; set; }
        public string PSSNsn { get; set; }
        /// <summary>
        /// Display prefix: "GroupName - " for a non-empty group, otherwise an empty string. Group
        /// must be non-null, because its Length is read directly.
        /// </summary>
        public string Group1 { get { if (Group.Length > 0) return Group + " - "; return ""; } }
        public string[] PSUDFs { get; set; }

        /// <summary>
        /// ModelFiles returns and replaces this same list, not a copy, so edits through the field
        /// or the property affect the same object.
        /// </summary>
        public List<ModelFile> modelfiles = new List<ModelFile>();
        public List<ModelFile> ModelFiles { get { return modelfiles; } set { modelfiles = value; } }
        public CalModel() { }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }

    public class ModelFile
    {
        public string FileName { get; set; }
        public string PathName { get; set; }
        public string STDName { get; set; }
        public string Code { get; set; }
        public bool CC { get; set; }
        public string PSOFolder { get; set; }

        public List<Const> constituents = new List<Const>();

        /// <summary>
        /// Constituents stays the empty list created by the field initializer.
        /// </summary>
        public ModelFile(string fileName, string pathName, string stdName, string code, bool cc, string foldername)
        {
            FileName = fileName;
            PathName = pathName;
            STDName = stdName;
            CC = cc;
            Code = code;
            PSOFolder = foldername;
        }
        public List<Const> Constituents { get { return constituents; } set { constituents = value; } }

        /// <summary>
        /// Stores the caller's list by reference, so later edits to that list appear here. Passing
        /// null leaves Constituents null.
        /// </summary>
        public ModelFile(string fileName, string pathName, string stdName, string code, bool cc, string foldername, List<Const> Const )
        {
            FileName = fileName;
            PathName = pathName;
            STDName = stdName;
            CC = cc;
            Code = code;
            PSOFolder = foldername;
            Constituents = Const;
        }


    }
}
