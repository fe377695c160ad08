using System;

using Accord.MachineLearning;
using Accord.MachineLearning.VectorMachines;
using Accord.Math;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;

namespace Alligator
{
    /// <summary>
    /// Constructs structure for prediction functions
    /// </summary>
    public partial class PredictionNew
    {
        public bool debug;
        /// <summary>
        /// temporary int for loops
        /// </summary>
        private int j;
        /// <summary>
        /// Number of waves
        /// </summary>
        public int[] nw;
        /// <summary>
        /// Number of waves
        /// </summary>
        public int[] nw1;
        /// <summary>
        /// Starting wavelength of matrix
        /// </summary>
        public float[] sw;
        /// <summary>
        /// Last wavelength of matrix
        /// </summary>
        public float[] ew;
        /// <summary>
        /// Wavelength intervall
        /// </summary>
        public float[] wi;
        /// <summary>
        /// Number of Constituents
        /// </summary>
        public int nc;
        /// <summary>
        /// Starting wavelength of matrix for Prevent
        /// </summary>
        public float swp;
        /// <summary>
        ///  Last wavelength of matrix in Prevent
        /// </summary>
        public float ewp;
        /// <summary>
        ///  Wavelength interval in Prevent
        /// </summary>
        public float wip;
        public int nws;
        /// <summary>
        /// Starting wavelength of standardization spectrum
        /// </summary>
        public float sws;
        /// <summary>
        /// Last wavelength of standardization spectrum
        /// </summary>
        public float ews;
        /// <summary>
        /// Wavelength intervall of standardization spectrum
        /// </summary>
        public float wis;
        /// <summary>
        /// Source of Standartization Spectrum 
        /// </summary>
        public string[] sn;
        /// <summary>
        /// Machine Name of Standardization Spectrum
        /// </summary>
        public string[] mn;
        /// <summary>
        /// Analyte name
        /// </summary>
        public string[] nameeqa;
        /// <summary>
        /// synthetic Analyte equation
        /// </summary>
        public string[] eqaformular;
        /// <summary>
        /// analyte unit
        /// </summary>
        public string[] unit;
        /// <summary>
        /// Number of calibration spectra
        /// </summary>
        public int[] eqa_ns;
        /// <summary>
        /// Number of wavelengths of model
        /// </summary>
        public int[] eqa_nw;
        /// <summary>
        /// Mean Analyte value
        /// </summary>
        public float[] eqa_mean;
        /// <summary>
        /// Standard deviation of Analyte value
        /// </summary>
        public float[] eqa_sd;
        /// <summary>
        /// Scatter correction index 
        /// </summary>
        public int[] scatt;
        /// <summary>
        /// Scatter correction index 
        /// </summary>
        public int[] scatt2;
        /// <summary>
        /// Spectral index 
        /// </summary>
        public int[] signal;
        /// <summary>
        /// Spectral index  
        /// </summary>
        public int[] signal2;
        public string[] ScatterDesc;
        public string[] Derivative;
        /// <summary>
        /// Number of factors(latent variables for PCR or PLS, principal components for PCA)
        /// </summary>
        public int[] fact;
        public int[] factor;
        /// <summary>
        /// First factor of interval
        /// </summary>
        public int[] StartFactor;
        /// <summary>
        /// Last factor of interval
        /// </summary>
        public int[] StopFactor;
        /// <summary>
        /// First factor of interval for F test
        /// </summary>
        public int[] FStartFactor;
        /// <summary>
        /// Last factor of interval for F test
        /// </summary>
        public int[] FStopFactor;
        public double[] TOutlier;
        public double[] HOutlier;

        //Pretreatment functions
        /// <summary>
        /// Derivative order(0,1,2)
        /// </summary>
        public int[,] der;
        public float[][] mscmean;
        public float[][] emscmean;

        public int[,] der2;
        public float[][] mscmean2;
        public float[][] emscmean2;
        private float[] emscmean1;

        /// <summary>
        /// Window for fft filtering
        /// </summary>
        public int[] ww;
        /// <summary>
        /// Window for fft filtering in preserve
        /// </summary>
        public int[] ww2;
        /// <summary>
        /// Inverted Covariance Matrix of each sample PCA in outlier detection
        /// </summary>
        public float[][][] V;
        /// <summary>
        /// Characteristic variable for spectral interval according to wavelength
        /// </summary>
        public char[][] oi;
        /// <summary>
        /// Calculation convergence values for each factor
        /// </summary>
        public int[] cvg;
        /// <summary>
        /// True, if global minimum is "inside" range evaluated
        /// </summary>
        public bool[] nr;
        /// <summary>
        /// Y intercept
        /// </summary>
        public float[] bias;
        /// <summary>
        /// Slope of calibration curve or conversion factor
        /// </summary>
        public float[] slope;
        /// <summary>
        /// Bias
        /// </summary>
        public float[][] b0;
        /// <summary>
        /// standard error of calibration
        /// </summary>
        public float[][] eqa_sec;
        /// <summary>
        /// Correlation squared
        /// </summary>
        public float[][] eqa_r2;
        /// <summary>
        /// standard error of crossvalidation
        /// </summary>
        public float[][] eqa_secv;
        /// <summary>
        /// Regression coeficient
        /// </summary>
        public float[][][] bs;
        /// <summary>
        /// Wavelength positions
        /// </summary>
        public int[][] dp;
        /// <summary>
        /// Wavelength positions (dp-2)
        /// </summary>
        public int[][] dndp;
        /// <summary>
        /// Wavelength position after optimisation
        /// </summary>
        public int[][] nder;
        /// <summary>
        /// Wavelength position after optimisation  
        /// </summary>
        public int[][] dnder;
        /// <summary>
        /// np- OR np * dp
        /// </summary>
        public int[][] ngap;
        /// <summary>
        /// np- OR np * (dp-2)
        /// </summary>
        public int[][] dngap;
        /// <summary>
        /// Number of Smooting steps
        /// </summary>
        public int[][] nsm;
        /// <summary>
        /// Number of Smooting steps (dp-2)
        /// </summary>
        public int[][] dnsm;
        /// <summary>
        /// Rank
        /// </summary>
        public int[] rf;
        /// <summary>
        /// standardization on?
        /// </summary>
        public bool[] std_flag;
        /// <summary>
        /// Number of data points skipped due to detector gap
        /// </summary>
        public int preskip;
        /// <summary>
        /// Number of data points skipped due to detector gap
        /// </summary>
        public int postskip;
        private int preskip_STD;
        private int postskip_STD;
        /// <summary>
        /// Offset of new Spectrum in front
        /// </summary>
        public int preoffset;
        /// <summary>
        /// Offset of new Spectrum in front
        /// </summary>
        public int postoffset;

        /// <summary>
        /// calculate PCA?
        /// </summary>
        public bool PCA;
        public int pcascatt;
        public int fullwave;
        public int pcasamples;
        public int pcafactor;
        public float Hfactor;

        /// <summary>
        /// Mean of spectra for PLS1
        /// </summary>
        public float[][] pls1mean;
        /// <summary>
        /// Characteristic variable for spectral interval according to wavelength for PCA
        /// </summary>
        public char[] pcaoi;
        /// <summary>
        /// Correlation to concentration
        /// </summary>
        public float[][] r;
        /// <summary>
        /// Eigenvalues 
        /// </summary>
        public float[] Eigenvalues;
        /// <summary>
        /// regression weights
        /// </summary>
        public float[][][] weights;

        /// <summary>
        /// Loading matrix
        /// </summary>
        public float[][][] loadings;

        /// <summary>
        /// Scores matrix of calibration set
        /// </summary>
        public float[][][] cscores;

        /// <summary>
        /// Name of samples in calibrationset
        /// </summary>
        public string[][] calsamples;

        /// <summary>
        /// Pure component Spectra and references
        /// </summary>
        public Serie[] database;
        /// <summary>
        /// Pure component Spectra
        /// </summary>
        public Spectra[] l_db; 

        /// <summary>
        /// Pure component Spectra and references
        /// </summary>
        public Serie[] rserie;

        public float[] rfactor;

        public int[] NoSamples;

        public int[] SelectionRule;

        public int[] OutlierPasses;

        /// <summary>
        /// Threshold for Mahalanobis Distance
        /// </summary>
        public double[] TOutl;
		
		/// <summary>
        /// Threshold for Mahalanobis Distance
        /// </summary>
        public double[] HOutl;

        /// <summary>
        /// Average mahalanobis distance of each sample&lt;number>
        /// </summary>
        public double[] jinn;

        /// <summary>
        /// Absorbance Spectrum of sample
        /// </summary>
        public float[] ablspecta;

        /// <summary>
        /// Individual prediction results for multi constituent spectrum
        /// </summary>
        public float[] erg;

        /// <summary>
        /// Individual prediction results for multi constituent spectra
        /// </summary>
        public float[][][] l_erg;

        /// <summary>
        /// Mahalanobis distance of sample
        /// </summary>
        public float H;

        /// <summary>
        /// Mahalanobis distance of samples
        /// </summary>
        public float[][][] l_H;

        /// <summary>
        /// Global  Mahalanobis distance of sample
        /// </summary>
        public float[][][] l_nH;

        /// <summary>
        /// T2 value of samples
        /// </summary>
        public float[][][] l_T2;

        /// <summary>
        /// Leverage value of samples
        /// </summary>
        public float[][][] l_L;

        /// <summary>
        /// Name of neighbor sample in calibration set
        /// </summary>
        public string[][][] l_Neighbor;

        /// <summary>
        /// Scores matrix of samples
        /// </summary>
        public float[][][] l_scores;

        /// <summary>
        /// Individual prediction results for multi constituent spectrum
        /// </summary>
        public float[] results;

        /// <summary>
        /// Global  Mahalanobis distance of sample
        /// </summary>
        public float[] gHs;

        /// <summary>
        /// Invertend z-porjected  Mahalanobis distance of sample
        /// </summary>
        public float[] nHs;

        /// <summary>
        /// T2 value of samples
        /// </summary>
        public float[] T2s;

        /// <summary>
        /// Leverage value of samples
        /// </summary>
        public float[] Ls;

        /// <summary>
        /// Scores matrix of samples
        /// </summary>
        public float[][] scores;

        /// <summary>
        /// Replace negative concentration values by 0(yes/no)
        /// </summary>
        public bool zeroing;

        /// <summary>
        /// Continue, even if wavelengthinterval in Spectrum is to small(true) or wrong wavelength region(false)?
        /// </summary>
        public bool[] logValue;

        /// <summary>
        /// Transformation coeficent for x-values (applied before spectra correction)
        /// </summary>
        public float[] transx;

        public bool b_DetailedLOCALOutput;

        /// <summary>
        /// Calculate GH
        /// </summary>
        public bool GCflag;

        /// <summary>
        /// SuppressH
        /// </summary>
        public bool SuppressHs;


        public bool running;

        public bool newdata;

        /// <summary>
        /// SVRegression
        /// </summary>
        public SupportVectorMachine<IKernel>[] svm;

        public Accord.Neuro.ActivationNetwork[] network;

        /// <summary>
        /// Unique IDs of samples
        /// </summary>
        public string[] UID;

        /// <summary>
        /// Transfermodell
        /// </summary>
        public TModel[] TModel;

        /// <summary>
        /// Autoscaling ranges
        /// </summary>
        public float[][] range;

        /// <summary>
        /// Mean for range scaling
        /// </summary>
        public float[][] XMean;

        /// <summary>
        /// Mean for range scaling
        /// </summary>
        public float[][] XSd;

        /// <summary>
        /// Mean for range scaling
        /// </summary>
        public float[][] XdeMean;

        /// <summary>
        /// Minimum value of calibration data
        /// </summary>
        public double[][] Minx;

        /// <summary>
        /// Maximum value of calibration data
        /// </summary>
        public double[][] Maxx;

        /// <summary>
        /// Minimum value of calibration data
        /// </summary>
        public float[] YMin;

        /// <summary>
        /// Maximum value of calibration data
        /// </summary>
        public float[] YMax;

        /// <summary>
        /// calibration date unit units
        /// </summary>
        public string[] xUnit;
        public string[] yUnit;

        /// <summary>
        /// Threshold for Mahalanobis Distance Local
        /// </summary>
        public double[][][][] d3array;

        /// <summary>
        /// Wavelength of model and prediction spectrum do not match
        /// </summary>
        public string[] substitution;

        public System.Collections.Generic.List<PrincipalComponentAnalysis>[] l_pca;

        public MulticlassSupportVectorMachine<Gaussian>[] mcs;

        /// <summary>
        /// Variable to check which version of model was used
        /// </summary>
        public string[] Alligator_version;

        /// <summary>
        /// Prediction Model 
        /// </summary>
        public string[] subtype;

        public void PrepareSTD()
        {
            this.wi = new float[this.nc];
            this.std_flag = new bool[this.nc];
            this.TModel = new TModel[this.nc];

            for (int i = 0; i < this.nc; i++)
            {
                // Interval from range and count; for example 1100..2498 with 700 points gives
                // 1398/699 = 2. A count of 1 divides by zero, which gives infinity or NaN for
                // float.
                this.wi[i] = (this.ew[i] - this.sw[i]) / (this.nw[i] - 1);
            }
        }

        /// <summary>
        /// Allocates the per-constituent arrays without setting wi, so the intervals must be set
        /// separately before wi is used.
        /// </summary>
        public void PrepareSTD(int i)
        {
            this.wi = new float[i];
            this.std_flag = new bool[i];
            this.TModel = new TModel[i];
        }

        public int checksnmn(int i, Spectra spc, string stdname)
        {
            if (this.debug)
            {
                Console.Out.WriteLine("i " + i.ToString() + "\tmn: " + spc.mn + "\tmn[i]: " + this.mn[i] + "\tstdname: " + stdname);
            }

            // The flag starts false each time, so a constituent uses a transfer model only when
            // every check below passes.
            this.std_flag[i] = false;
            if (this.mn[i] != null)
            {
                // A transfer model is needed only when the model has a non-empty instrument name
                // that differs from the spectrum's instrument.
                if (this.mn[i] != spc.mn)
                {
                    if (this.mn[i].Length > 0)
                    {
                        // A transfer model name shorter than 4 characters is treated as absent.
                        if (stdname.Length < 4)
                        {
                            this.errormessage = "transfer model required but missing";
                            return -11;
                        }
                        if (this.mn[i] != this.mns)
                        {
                            this.errormessage = "transfer model has deviating target " + this.mns + ", required " + mn[i];
                            return -12;
                        }
                        // The message reports spc.sn, while the comparison is made against spc.mn.
                        if (spc.mn != this.sns)
                        {
                            this.errormessage = "transfer model has deviating source " + this.sns + ", required " + spc.sn;
                            return -13;
                        }
                        this.std_flag[i] = true;
                    }
                } 
            }
            if (this.debug)
            {
                Console.Out.WriteLine("std: " + this.std_flag[i].ToString());
            }
            return 0;
        }

        public int checknireqa(int i, Spectra spc)
        {

            try
            {
                if (this.debug)
                {
                    Console.Out.WriteLine("\nxUnit: " + spc.xUnit + "\t " + this.xUnit[i] + "\tyUnit: " + spc.yUnit + "\t " + this.yUnit[i]);
                }

                if (this.debug)
                {
                    Console.Out.WriteLine("sw: " + spc.sw.ToString() + "\t " + this.sw[i].ToString() + "\t: " + this.sws.ToString());
                }

                if (this.debug)
                {
                    Console.Out.WriteLine("ew: " + spc.ew.ToString() + "\t " + this.ew[i].ToString() + "\t: " + this.ews.ToString());
                }

                if (this.debug)
                {
                    Console.Out.WriteLine("nw: " + spc.nw.ToString() + "\t " + this.nw[i].ToString() + "\t: " + this.nws.ToString());
                }

                // An empty or null unit in the model disables the x unit check.
                if (this.xUnit[i] != null && this.xUnit[i] != "" && spc.xUnit != this.xUnit[i])
                {
                    this.errormessage = "units of x axis of spectrum " + spc.xUnit + " deviates from unit of x axis in model " + this.xUnit[i];
                    return -10;
                }

                if (this.yUnit[i] != null && this.yUnit[i] != "" && spc.yUnit != this.yUnit[i])
                {
                    // These unit names count as equivalent: absorption, absorbance and log(1/R) in
                    // any pairing, and reflection with reflectance. No conversion is made.
                    if ((spc.yUnit == "absorption" && (this.yUnit[i] == "absorbance" || this.yUnit[i] == "log(1/R)"))
                        || (spc.yUnit == "absorbance" && (this.yUnit[i] == "absorption" || this.yUnit[i] == "log(1/R)"))
                        || (spc.yUnit == "log(1/R)" && (this.yUnit[i] == "absorbance" || this.yUnit[i] == "absorption"))
                        || (this.yUnit[i] == "reflection" && (spc.yUnit == "reflectance"))
                        || (this.yUnit[i] == "reflectance" && (spc.yUnit == "reflection")))
                    {
                        // OK
                    }
                    else
                    {
                        this.errormessage = "units of y axis of spectrum " + spc.yUnit + " deviates from unit of y axis in model " + this.yUnit[i];
                        return -11;
                    }
                }
                // The range and transfer-model checks apply to equivalent unit names as well.
                {               
                    // If input datapoints are higher or lower than range of model return -2
                    if (spc.sw < spc.ew && (spc.sw - this.sw[i] > 0.01 || spc.ew - this.ew[i] < -0.01) || spc.sw > spc.ew && (spc.sw - this.sw[i] < -0.01 || spc.ew - this.ew[i] > 0.01) || spc.nw < this.nw[i] || (spc.wi / this.wi[i]) > 1)
                    {
                        return -2;
                    }

                    // INSTRUMENT STANDARDIZATION
                    if (this.std_flag[i] == true)
                    {
                        // Accepted when the spectrum spans the standardization range with a finer
                        // interval, or when the standardization grid equals the model grid within
                        // 0.01.
                        if (this.sws - spc.sw > -0.001 && spc.ew - this.ews > -0.001 && spc.wi < this.wis)
                        {
                            // Spectrum covers the standardization range at a finer interval
                        }
                        else if (Math.Abs(this.sws - this.sw[i]) < 0.01 && Math.Abs(this.ew[i] - this.ews) < 0.01 && (Math.Abs(this.wi[i] - this.wis) < 0.01))
                        {
                            // Interval is the same
                        }
                        else
                        {
                            // The message is set when the standardization range covers the model
                            // range, ascending or descending; every path of this else returns -1.
                            if ((spc.sw < spc.ew && (this.sws - this.sw[i] < 0.01 && this.ews - this.ew[i] > 0.01)) || (spc.sw > spc.ew && (this.sws - this.sw[i] > -0.01 && this.ews - this.ew[i] < 0.01)))
                            {
                                this.errormessage = "transfer model does not match spectrum (data points, range)";
                                return -1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }
                }

                // A second range check with a 0.1 tolerance, which also sets a message for the
                // caller.
                if (spc.sw < spc.ew && (this.sw[i] - spc.sw < -0.1 || spc.ew - this.ew[i] < -0.1) || (spc.sw > spc.ew && (spc.sw - this.sw[i] < -0.1 || this.ew[i] - spc.ew > 0.1)) || spc.nw < this.nw[i] || spc.wi - this.wi[i] > 0.01)
                {
                    this.errormessage = "first datapoint in spectrum " + spc.sw.ToString() + " > first data point in model " + this.sw[i].ToString() + "\n"
                                    + "or last datapoint in spectrum " + spc.ew.ToString() + " < last data point in model " + this.ew[i].ToString();
                    return -2;
                }

                // Mismatched detector-change positions are rejected unless the model has no break
                // and the spectrum's break lies before the model start.
                if (spc.nw1 > 0 && spc.nw1 != this.nw1[i] && Math.Abs((spc.sw + spc.nw1 * spc.wi) - (this.sw[i] + this.nw1[i] * this.wi[i])) >= 0.01)
                {
                    if (this.nw1[i] == 0 && spc.sw + spc.nw1 * spc.wi < this.sw[i])
                    {
                        // No adjustment of result
                    }
                    else
                    {                        
                        this.errormessage = "Spectra have a detector change at another position '" + (spc.sw + (spc.nw1 * spc.wi)).ToString() + "' than the model: " + (this.sw[i] + (this.nw1[i] * this.wi[i])).ToString()  ;
                        return -21; // Wrong assignment of spectral ranges in models (wrong location of spectracrossings)
                    }
                }

            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message + "\n" + e.StackTrace);
                return -100;
            }
            return 0;
        }

        public STDans matchstdspc(float[] origspect, float swj, float ewj, float wij, int nwj, int j, int wave, float ssw, float sew, float swi, int dcj)
        {
            STDans dd = new STDans();
            float[] specta = new float[nwj];

            // Four cases: identical grid; same interval but wider range (trim); same range at a
            // finer interval (spline); wider range at a finer interval (spline). Any other
            // combination throws, since the spectrum cannot be standardized.
            if (Math.Abs(this.sws - swj) < 0.01 && Math.Abs(ewj - this.ews) < 0.01 && (Math.Abs(wij - this.wis) < 0.01))
            {
                // Wave range and resolution match modelstandard                
                specta = stdspc(origspect, nwj);
            }
            else if (((swj < ewj && (this.sws - swj > 0.01 && this.ews - ewj < 0.01
                     && (this.sws - this.sw[j] < 0.01 && this.ews - this.ew[j] > -0.01)))
                     || (swj > ewj && (this.sws - swj < 0.01 && this.ews - ewj > 0.01
                     && (this.sws - this.sw[j] > -0.01 && this.ews - this.ew[j] < 0.01))))
                     && Math.Abs(wij - this.wis) < 0.01)
            {
                // Wavelength range in spectra and modelstandard does not match,
                // but the data interval. Just skip different datapoints
                if (swj < ewj)
                {
                    // Points to drop at each end, truncated toward zero; for example sws 1100, swj
                    // 1096, wij 2 gives a preskip of 2.
                    this.preskip = (int)((this.sws - swj) / wij);
                    this.postskip = (int)((ewj - this.ews) / wij);
                }
                else
                {
                    this.preskip = (int)((swj - this.sws) / wij);
                    this.postskip = (int)((this.ews - ewj) / wij);
                }

                for (int k = 0; k < nwj - preskip - postskip; k++)
                {
                    specta[k] = origspect[k + preskip];
                }
                wave = nwj - preskip - postskip;
                ssw = this.sws;
                sew = this.ews;
                // Shifts the detector-change index into the trimmed array; a break at or before
                // the first kept point becomes 0, meaning no split.
                if (dcj == preskip)
                {
                    dcj = 0;
                }
                else
                {
                    if (dcj < preskip)
                    {
                        // No adjustment of datapoint possible
                        dcj = 0;
                    }
                    else if (dcj > preskip)
                    {
                        // Adjust position of datapoint
                        dcj = dcj - preskip;
                    }
                }

                // The trimmed data occupy the first nwj - preskip - postskip slots of an nwj-long
                // array, and stdspc reads only the first wave of them.
                specta = stdspc(specta, wave);
            }
            // Wave range and resolution differ for modelstandard                      
            else if (Math.Abs(this.sws - swj) < 0.01 && Math.Abs(this.ews - ewj) < 0.01 && (this.wis / this.wi[j]) <= 1 && (wij / this.wis) < 1)
            {
                // Interpolation to new wavelength resolution
                double[] xe = new double[nwj];
                double[] ye = new double[nwj];
                double[] ze = new double[nws];
                for (int k = 0; k < nwj; k++)
                {
                    xe[k] = swj + (k * wij);
                    ye[k] = origspect[k];
                }

                for (int k = 0; k < nws; k++)
                {
                    ze[k] = this.sws + (k * this.wis);
                }
                // The spline output replaces ze and is read for nws points, so the standardization
                // coefficient arrays must hold at least nws values.
                ze = NaturalCubicSpline(xe, ye, ze);
                for (int k = 0; k < nws; k++)
                {
                    specta[k] = (float)ze[k];
                }

                specta = stdspc(specta, nws);
                // Adjust datapoint
                if (dcj * swi + ssw < this.sws)
                {
                    dcj = 0;
                }
                else
                {
                    for (int k = 0; k < nws; k++)
                    {
                        if (Math.Abs(dcj * wij + swj - (this.sws + (k * this.wis))) < 0.01)
                        {
                            dcj = k;
                            break;
                        }
                    }
                }
                wave = nws;
                ssw = this.sws;
                sew = this.ews;
                swi = this.wis;
            }
            else if ((swj < ewj && (this.sws - swj > 0.01 && this.ews - ewj < 0.01
                     && (this.sws - this.sw[j] < 0.01 && this.ews - this.ew[j] > -0.01)))
                     || (swj > ewj && (this.sws - swj < 0.01 && this.ews - ewj > 0.01
                     && (this.sws - this.sw[j] > -0.01 && this.ews - this.ew[j] < 0.01))))
            {
                // Interpolation to new wavelength resolution
                if ((this.wis / this.wi[j]) <= 1 && (wij / this.wis) < 1)
                {
                    double[] xe = new double[nwj];
                    double[] ye = new double[nwj];
                    double[] ze = new double[nws];
                    for (int k = 0; k < nwj; k++)
                    {
                        xe[k] = swj + (k * wij);
                        ye[k] = origspect[k];
                    }

                    for (int k = 0; k < nws; k++)
                    {
                        ze[k] = this.sws + (k * this.wis);
                    }
                    ze = NaturalCubicSpline(xe, ye, ze);
                    for (int k = 0; k < nws; k++)
                    {
                        specta[k] = (float)ze[k];
                    }
                    specta = stdspc(specta, nws);
                    if (dcj * swi + ssw < this.sws)
                    {
                        dcj = 0;
                    }
                    else
                    {
                        for (int k = 0; k < nws; k++)
                        {
                            if (Math.Abs(dcj * wij + swj - (this.sws + (k * this.wis))) < 0.01)
                            {
                                dcj = k;
                                break;
                            }
                        }
                    }
                    wave = nws;
                    ssw = this.sws;
                    sew = this.ews;
                    swi = this.wis;
                }
                else throw new Exception("transfer model does not match spectrum (data points, range)");
            }
            else throw new Exception("transfer model does not match spectrum (data points, range)");


            dd.specta = specta;
            dd.ssw = ssw;
            dd.sew = sew;
            dd.swi = swi;
            dd.wave = wave;
            dd.dcj = dcj;
            return dd;
        }

        /// <summary>
        /// Resamples onto nw points starting at sw with step wi, and remaps the detector-change
        /// index by the same rule as in the standardization path.
        /// </summary>
        public STDans SpLine(float[] specta, float ssw, float swi, int wave, float sw, float wi, int nw, int dcj)
        {
            STDans dd = new STDans();
            double[] xe = new double[wave];
            double[] ye = new double[wave];
            double[] ze = new double[nw];
            for (int k = 0; k < wave; k++)
            {
                xe[k] = ssw + (k * swi);
                ye[k] = specta[k];
            }

            for (int k = 0; k < nw; k++)
            {
                ze[k] = sw + (k * wi);
            }
            ze = NaturalCubicSpline(xe, ye, ze);
            specta = new float[nw];
            for (int k = 0; k < nw; k++)
            {
                specta[k] = (float)ze[k];
            }

            if (dcj * swi + ssw < sw)
            {
                dcj = 0;
            }
            else
            {
                for (int k = 0; k < nw; k++)
                {
                    if (Math.Abs(dcj * swi + ssw - (sw + (k * wi))) < 0.01)
                    {
                        dcj = k;
                        break;
                    }
                }
            }

            dd.specta = specta;
            dd.dcj = dcj;
            return dd;
        }

        /// <summary>
        /// Applies a per-point quadratic c*x^2 + b*x + a from the transfer coefficients; an
        /// exception is only logged, so points not yet written stay 0.
        /// </summary>
        public float[] stdspc(float[] spect, int nw)
        {
            float[] spec = new float[nw];
            try
            {
                for (int i = 0; i < nw; i++)
                {
                    spec[i] = (this.filestdc[i] * spect[i] * spect[i]) + (this.filestdb[i] * spect[i]) + this.filestd[i];
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message + "\n" + e.StackTrace);
            }
            return spec;
        }

        /// <summary>
        /// pretreatment
        /// </summary>
        /// <param name="spectin">spectrum</param>
        /// <param name="ns">1</param>
        /// <param name="nw"> Wave</param>
        /// <param name="scatt">Scattering correction index</param>
        /// <param name="der"> derivative index</param>
        /// <param name="der0"> derivative window</param>
        /// <param name="der1"> derivative parameter</param>
        /// <param name="der2"> derivative order</param>
        /// <param name="der3"> type</param>
        /// <param name="signal">> Spectral correction index</param>
        /// <param name="ww">> FFT index for filtering</param>
        /// <param name="dc">position of detector change</param>
        private float[] pretreat(float[] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2,
                                                       int der3, int signal, float[] mscmeanm, float[] emscmeanm,  int ww, int dc)
        {
            float[] spec = new float[nw];

            try
            {
                if (dc == 0)
                {
                    spec = pretreat(spectin, ns, nw, scatt, der, der0, der1, der2, der3, signal, mscmeanm, emscmeanm, ww);
                }
                else
                {                    
                    float[] emscmeanm1 = new float[dc];
                    float[] mscmeanm1 = new float[dc];

                    // With a null reference the segment reference stays all zeros and is still
                    // passed on.
                    for (int i = 0; i < dc; i++)
                    {
                        if (mscmeanm != null)
                        {
                            mscmeanm1[i] = mscmeanm[i];
                        }
                        if (emscmeanm != null)
                        {
                            emscmeanm1[i] = emscmeanm[i];
                        }
                    }
                    float[] ablspec1 = new float[dc];
                    for (int j = 0; j < dc; j++)
                    {
                        ablspec1[j] = spectin[j];
                    }
                    float[] ablspec2 = pretreat(ablspec1, ns, dc, scatt, der, der0, der1, der2, der3, signal, mscmeanm1, emscmeanm1, ww);

                    mscmeanm1 = new float[nw - dc];
                    emscmeanm1 = new float[nw - dc];
                    for (int i = 0; i < nw - dc; i++)
                    {
                        if (mscmeanm != null)
                        {
                            mscmeanm1[i] = mscmeanm[i + dc];
                        }
                        if (emscmeanm != null)
                        {
                            emscmeanm1[i] = emscmeanm[i + dc];
                        }
                    }
                    ablspec1 = new float[nw - dc];
                    for (int j = dc; j < nw; j++)
                    {
                        ablspec1[j - dc] = spectin[j];
                    }
                    float[] ablspec3 = pretreat(ablspec1, ns, nw - dc, scatt, der, der0, der1, der2, der3, signal, mscmeanm1, emscmeanm1, ww);
                    for (int j = 0; j < dc; j++)
                    {
                        spec[j] = ablspec2[j];
                    }
                    for (int j = 0; j < nw - dc; j++)
                    {
                        spec[j + dc] = ablspec3[j];
                    }                   
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message + "\n" + e.StackTrace);
                // Returns null on failure, and the caller then fails when it indexes the result.
                spec = null;
            }
            return spec;
        }

        private float[] pretreat(float[] spec, int ns, int nw, int scatt, int der, int der0, int der1, int der2,
                                                       int der3, int signal, float[] mscmeanm, float[] emscmeanm,  int ww)
        {
            float[] specttemp = new float[nw];

            try
            {
                this.preoffset = 0;

                if (scatt != 0)
                {
                    if (scatt == 1)
                    {
                        // Code 1 applies SNV and then detrends; code 2 applies SNV only.
                        specttemp = this.snv(spec, nw);
                        spec = this.detrend(specttemp, nw);
                    }
                    else if (scatt == 2)
                    {
                        specttemp = this.snv(spec, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 102)
                    {
                        specttemp = this.snvorig(spec, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 3)
                    {
                        specttemp = this.detrend(spec, nw);
                        spec = specttemp;
                    }
                    else if (scatt == (int)ScatterType.MSC)
                    {
                        specttemp = this.msc(spec, mscmeanm, nw);
                        spec = specttemp;
                    }
                    else if (scatt == (int)ScatterType.EMSC)
                    {
                        specttemp = this.emsc(spec, mscmeanm, emscmeanm, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 6)
                    {
                        specttemp = this.cr(spec, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 7)
                    {
                        specttemp = this.normalize(spec, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 8)
                    {
                        specttemp = this.autoscale(spec, mscmeanm, emscmeanm, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 9)
                    {
                        specttemp = this.vsn(spec, mscmeanm, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 10)
                    {
                        specttemp = this.psnv(spec, ww, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 11)
                    {
                        specttemp = this.pmsc(spec, mscmeanm, ww, nw);
                        spec = specttemp;
                    }
                    else if (scatt == 102)
                    {
                        specttemp = this.snvorig(spec, nw);
                        spec = specttemp;
                    }
                }

                // der0: window
                // der1: p

                // Index:
                // 1: ISI Interval scaling Invariant  (Width for gap)
                // 2: NR Nicholson Robertson derivative (for Filtering order))
                // 3: SG original Savitzky Golay
                if (der == 0)
                {
                    // Only der 1 to 3 apply a derivative. Any other value leaves specttemp holding
                    // the scatter-step output, or an all-zero array when scatt is 0.
                    specttemp = spec;

                }
                else if (der == 1)
                {
                    specttemp = this.ISIableit(spec, der0, der1, der2, der3, nw);
                    spec = specttemp;

                }
                else if (der == 2)
                {
                    specttemp = this.NRableit(spec, der0, der1, der2, nw);
                    spec = specttemp;

                }
                else if (der == 3)
                {
                    specttemp = this.SG(spec, der0, der1, der2, der3, nw);
                    spec = specttemp;
                }
            
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message + "\n" + e.StackTrace);
                // Returns null on failure, and the caller then fails when it indexes the result.
                specttemp = null;
            }
            return specttemp;
        }

        /// <summary>
        /// Calculate  prediction values using PLS
        /// </summary>
        /// <param name="spc">spectra</param>
        public int calculate(Spectra spc)
        {
            if (this.debug)
            {
                Console.Out.WriteLine("calculate PLS");
            }

            try
            {
                float[] specttemp = new float[spc.nw];
                float[] ablspec = new float[spc.nw];

                this.l_erg = new float[spc.ns][][];
                this.l_H = new float[spc.ns][][];
                this.l_nH = new float[spc.ns][][];
                this.l_T2 = new float[spc.ns][][];
                this.l_L = new float[spc.ns][][];
                this.l_Neighbor = new string[spc.ns][][];
                this.l_scores = new float[spc.ns][][];

                for (int i = 0; i < spc.ns; i++)
                {
                    if (this.debug)
                    {
                        Console.Out.WriteLine("sample " + (i + 1).ToString());
                    }

                    this.l_erg[i] = new float[this.nc][];
                    this.l_H[i] = new float[this.nc][];
                    this.l_nH[i] = new float[this.nc][];
                    this.l_T2[i] = new float[this.nc][];
                    this.l_L[i] = new float[this.nc][];
                    this.l_Neighbor[i] = new string[this.nc][];
                    this.l_scores[i] = new float[this.nc][];

                    // ablspec is reused for every sample, and each constituent works on its own
                    // copy (spec), so pretreatment of one constituent cannot alter the input to
                    // the next.
                    for (int k = 0; k < spc.nw; k++)
                    {
                        ablspec[k] = spc.l_spect[i, k];
                    }

                    for (int j = 0; j < this.nc; j++)
                    {
                        if (this.debug)
                        {
                            Console.Out.WriteLine("constit " + (j + 1).ToString());
                        }
                        float erg = 0;


                        // Every per-factor array is sized by fact[j]; the equation path fills only
                        // the first slot.
                        this.l_erg[i][j] = new float[this.fact[j]];
                        this.l_H[i][j] = new float[this.fact[j]];

                        if (this.debug)
                        {
                            Console.Out.WriteLine("constit " + (j + 1).ToString());
                        }

                        this.l_nH[i][j] = new float[this.fact[j]];
                        this.l_T2[i][j] = new float[this.fact[j]];
                        this.l_L[i][j] = new float[this.fact[j]];
                        this.l_Neighbor[i][j] = new string[this.fact[j]];
                        this.l_scores[i][j] = new float[this.fact[j]];
                        float[] spec = new float[spc.nw];

                        for (int k = 0; k < spc.nw; k++)
                        {
                            spec[k] = ablspec[k];
                        }

                        bool AlligatorLarger012540 = false;
                        try
                        {
                            // Takes the text from two characters before the first '.' (or from the
                            // start) and splits on '.', so version[0..3] are read as numeric parts
                            // and compared in order; a version with too few parts for the
                            // comparison, or non-numeric text, throws, is swallowed below, and
                            // leaves the flag false.
                            String[] version = this.Alligator_version[j].Substring(Math.Max(0, this.Alligator_version[j].IndexOf(".") - 2)).Trim().Split('.');
                            if (int.Parse(version[0]) > 0)
                            {
                                AlligatorLarger012540 = true;
                            }
                            else if (int.Parse(version[1]) > 12)
                            {
                                AlligatorLarger012540 = true;
                            }
                            else if (int.Parse(version[1]) == 12 && int.Parse(version[2]) > 5)
                            {
                                AlligatorLarger012540 = true;
                            }
                            else if (int.Parse(version[1]) == 12 && int.Parse(version[2]) == 5 && int.Parse(version[3]) > 40)
                            {
                                AlligatorLarger012540 = true;
                            }

                        }
                        catch (Exception)
                        {
                            // NOOP 
                        }
                        // A constituent with calibration spectra is predicted from the model; one
                        // without is computed from its synthetic equation using earlier
                        // constituent results.
                        if (this.eqa_ns[j] > 0)
                        {
                            // MODEL prediction
                            if (this.debug)
                            {
                                Console.Out.WriteLine("model ");
                            }

                            this.erg = new float[this.fact[j]];
                            float spc_sw = spc.sw;
                            float spc_ew = spc.ew;
                            float spc_wi = spc.wi;
                            int spc_nw = spc.nw;
                            int nw1 = spc.nw1;
                            
                            if (this.debug)
                            {
                                Console.Out.WriteLine("spc:   " + spc_nw.ToString() + "\t" + spc_sw.ToString() + "\t" + spc_ew.ToString() + "\t" + this.wis.ToString() + "\t" + nw1.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                            }
                            if (this.debug)
                            {
                                Console.Out.WriteLine("model: " + this.nw[j].ToString() + "\t" + this.sw[j].ToString() + "\t" + this.ew[j].ToString() + "\t" + this.wi[j].ToString() + "\t" + nw1.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                            }
                            if (this.debug && this.std_flag[j])
                            {
                                Console.Out.WriteLine("STD:   " + this.nws.ToString() + "\t" + this.sws.ToString() + "\t" + this.ews.ToString() + "\t" + this.wis.ToString() + "\t" + preskip_STD.ToString() + "\t" + postskip_STD.ToString());
                            }

                            // Standardization runs before the model-grid resampling, because the
                            // transfer coefficients are defined on the standardization grid.
                            if (this.std_flag[j] == true)
                            {
                                STDans dd = matchstdspc(ablspec, spc.sw, spc.ew, spc.wi, spc.nw, j, spc_nw, spc_sw, spc_ew, spc_wi, nw1);
                                spec = dd.specta;
                                spc_nw = dd.wave;
                                spc_sw = dd.ssw;
                                spc_ew = dd.sew;
                                spc_wi = dd.swi;
                                nw1 = dd.dcj;
                            }

                            // Adjust Wave
                            if (Math.Abs(this.sw[j] - spc_sw) < 0.01 && Math.Abs(spc_ew - this.ew[j]) < 0.01 && Math.Abs(spc_wi - this.wi[j]) < 0.01)
                            {
                                // equal range
                            }
                            else
                            {
                                // Cubic-spline resampling onto the model's start, interval and
                                // count, after which every spc_* value describes the model grid.
                                STDans dd = SpLine(spec, spc_sw, spc_wi, spc_nw, this.sw[j], this.wi[j], this.nw[j], nw1);
                                spec = dd.specta;
                                nw1 = dd.dcj;
                                spc_nw = this.nw[j];
                                spc_sw = this.sw[j];
                                spc_ew = this.ew[j];
                                spc_wi = this.wi[j];
                            }

                            if (this.debug)
                            {
                                Console.Out.WriteLine("spc:   " + spc_nw.ToString() + "\t" + spc_sw.ToString() + "\t" + spc_ew.ToString() + "\t" + spc_wi.ToString() + "\t"  + nw1.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                            }
                            if (this.debug)
                            {
                                Console.Out.WriteLine("Model: " + this.nw[j].ToString() + "\t" + this.sw[j].ToString() + "\t" + this.ew[j].ToString() + "\t" + this.wi[j].ToString() + "\t" + nw1.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                            }

                            // Resets the detector-change position to the model's own value,
                            // discarding the one carried through standardization and
                            // interpolation; pretreatment therefore splits at the model's break
                            // point.
                            nw1 = this.nw1[j];
                            char[] oi = new char[spc_nw];

                            for (int y = 0; y < spc_nw; y++)
                            {
                                oi[y] = '\0';
                                // Raises each point to the power transx[j] before pretreatment; a
                                // negative value with a non-integer exponent gives NaN.
                                spec[y] = (float)Math.Pow((double)spec[y], (double)this.transx[j]);
                            }

                            // der[j, 0] selects the derivative method and der[j, 1..4] are passed
                            // as its window, parameter, order and type; mscmean and emscmean give
                            // the reference spectra for MSC/EMSC.
                            specttemp = this.pretreat(spec, 1, spc_nw, scatt[j], der[j, 0], der[j, 1], der[j, 2], der[j, 3], der[j, 4], signal[j], mscmean[j], emscmean[j], ww[j], nw1);
                            // preoffset is reset to 0 in each pretreatment run; points past spc_nw
                            // - preoffset keep oi = '\0' and are excluded from the sums.
                            for (int y = 0; y < spc_nw - this.preoffset; y++)
                            {
                                oi[y] = this.oi[j][y];
                            }

                            this.H = 0;
                            float[] specttemp1 = new float[spc.nw];
                            for (int y = 0; y < spc_nw; y++)
                            {
                                specttemp1[y] = specttemp[y];
                            }

                            // Sized by the number of calibration samples, taken from the scores of
                            // the first factor.
                            float[] arrscoretest = new float[this.cscores[j][0].Length];
                            Console.WriteLine("AlligatorLarger012540  " + AlligatorLarger012540.ToString());
                            for (int f = 0; f < this.fact[j]; f++)
                            {
                                erg = this.b0[j][f];
                                int k = 0;

                                string spectrumlines = "";
                                for (int x = 0; x < this.nw[j]; x++)
                                {
                                    if (oi[x] != 0)
                                    {
                                        erg += specttemp[x] * this.bs[j][f][k];
                                        // k counts only the points where oi is set, so bs,
                                        // pls1mean, weights and loadings are stored compressed
                                        // over the selected wavelengths while x walks the full
                                        // model grid.
                                        this.l_scores[i][j][f] = this.l_scores[i][j][f] + (specttemp1[x] - this.pls1mean[j][k]) * this.weights[j][f][k];
                                        k = k + 1;
                                    }
                                }
                                // Only models whose version passes the check deflate the sample
                                // after each factor, so each later score is computed from the
                                // residual left by the earlier factors; older models score every
                                // factor from the same centred spectrum.
                                if (AlligatorLarger012540)
                                {
                                    k = 0;
                                    for (int x = 0; x < this.nw[j]; x++)
                                    {
                                        if (oi[x] != 0)
                                        {
                                            // Subtracts this factor's score times its loading from
                                            // the working copy, so specttemp1 must be a separate
                                            // array from specttemp, which still feeds the
                                            // regression sum.
                                            specttemp1[x] = specttemp1[x] - (this.l_scores[i][j][f] * this.loadings[j][f][k]);
                                            k = k + 1;
                                        }
                                    }
                                }

                                // Accumulates squared scores weighted by r over factors 0..f, so H
                                // after factor f is the distance using the first f+1 factors.
                                this.H += this.l_scores[i][j][f] * this.l_scores[i][j][f] * this.r[j][f];

                                // Divides by the factor count to give the average per factor; for
                                // example a running sum of 6 after three factors gives 2.
                                this.l_H[i][j][f] = this.H / (f + 1);

                                this.l_T2[i][j][f] = this.H;

                                // Leverage from the running sum: with H = 4, f = 1 and eqa_ns =
                                // 21, this gives 4*3/20 + 1/21 ≈ 0.648. eqa_ns is above zero in
                                // this branch, but a value of 1 divides by zero.
                                this.l_L[i][j][f] = this.H * (f + 2) / (this.eqa_ns[j] - 1) + 1f / this.eqa_ns[j];

                                for (int x = 0; x < this.cscores[j][f].Length; x++)
                                {
                                    // arrscoretest keeps adding across factors, so after factor f
                                    // each entry holds the weighted squared score distance to that
                                    // calibration sample over factors 0..f.
                                    arrscoretest[x] = arrscoretest[x] + ((l_scores[i][j][f] - this.cscores[j][f][x]) * (this.l_scores[i][j][f] - this.cscores[j][f][x]) * this.r[j][f]);
                                }

                                // 10000 is the starting minimum; if every neighbour distance is at
                                // or above it, l_nH reports 10000/(f+1) and not a real distance.
                                var h2 = 10000f;
                                for (int x = 0; x < this.cscores[j][f].Length; x++)
                                {
                                    if (arrscoretest[x] < h2)
                                    {
                                        h2 = arrscoretest[x];
                                    }
                                }

                                this.l_nH[i][j][f] = h2 / (f + 1);
                                // spectrumlines is never filled, so the neighbour name stored here
                                // is always the empty string.
                                this.l_Neighbor[i][j][f] = spectrumlines;

                                // Applies the slope about the calibration mean: erg*slope -
                                // mean*(slope-1). With slope 1 this leaves erg unchanged; for
                                // example erg 12, mean 10, slope 1.1 gives 13.2 - 1 = 12.2 before
                                // the bias is added.
                                erg = (erg * this.slope[j]) - (this.eqa_mean[j] * (this.slope[j] - 1));
                                erg += this.bias[j];

                                // A negative result is clamped to a tiny positive value rather
                                // than to 0.
                                if (this.zeroing == true && erg < 0)
                                    erg = (float)0.0000001;

                                this.l_erg[i][j][f] = erg;
                            }
                        }
                        else
                        {
                            // EQA prediction, not model
                            String equa = this.eqaformular[j];
                            equa = this.SY_Prepare(equa);
                            // Substitutes results of constituents earlier in the list only, so an
                            // equation can refer just to constituents with a lower index; each
                            // name is matched with a space on both sides.
                            for (int k = 0; k < j; k++)
                            {
                                // Uses the result at the chosen factor count factor[k]; factor[k]
                                // must be at least 1 and no larger than the number of results
                                // stored for constituent k, and an earlier equation constituent
                                // stores only element 0.
                                equa = equa.Replace(" " + this.nameeqa[k] + " ", " " + this.l_erg[i][k][factor[k] - 1].ToString() + " ");
                            }

                            equa = this.SY_PrepareIF(equa);

                            try
                            {
                                erg = (float)this.SY_Execute(equa);
                                erg = (erg * this.slope[j]) - (this.eqa_mean[j] * (this.slope[j] - 1));
                                erg += this.bias[j];
                            }
                            catch (Exception)
                            {
                                // A failing equation yields 999.999, which is stored as it is.
                                erg = (float)999.999;
                            }

                            if (this.zeroing == true && erg < 0)
                                erg = (float)0.0000001;

                            // Only element 0 is written; l_erg[i][j] still has length fact[j], so
                            // later elements stay 0.
                            this.l_erg[i][j][0] = erg;
                        }
                    }

                } 
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message + "\n" + e.StackTrace + "\n" + e.InnerException?.StackTrace);
                // Any failure aborts the whole run with -201; results for samples already
                // processed remain in the l_ arrays.
                return -201;
            }
            return 0;
        }
    }
}
