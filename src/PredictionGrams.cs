/*
 * Loads calibrations through the native pls_lv library, checks a spectrum against the
 * calibration's x axis, predicts constituent values and distances for it, and writes the results
 * as CSV lines, printer labels or receipt prints. ReadCal must run first. It checks the
 * machine-bound license, loads the calibration file, fixes the model axis (sw, ew, wi, nw), the
 * units and the count nc, and sizes the correction arrays. predict wraps a raw array into a
 * one-spectrum Spectra, validates it with checknireqa and hands it to calculate. calculate
 * resamples by natural cubic spline when the axes differ and fills l_erg and l_H. writeLIMS and
 * printOut read row 0 of those arrays, formatted by createOutput from an OutputFormat sequence.
 */
using MathNet.Numerics.LinearAlgebra;
using management = System.Management;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using System.Drawing.Printing;
using System.Net.NetworkInformation;


namespace Alligator
{
    /// <summary>
    /// Holds one loaded calibration set's axis, units and correction terms plus the last
    /// prediction. The native entry points take no handle, so the loaded calibration and the
    /// current spectrum live inside the library and are shared by every instance, as are the static
    /// machine key and receipt text.
    /// </summary>
    public class PredictionGrams
    {
        /// <summary>
        /// When true, checknireqa, ReadCal, UnLoadCal and calculate print their inputs and native
        /// return codes to the console.
        /// </summary>
        public bool debug = false;
        public string fileid = "";

        /// <summary>
        /// Model x axis: start, end and interval as reported by GetCalInfo in ReadCal. Each
        /// calibration overwrites them, so the last calibration read defines the axis every
        /// spectrum is checked and resampled against.
        /// </summary>
        public float sw = 0;
        public float ew = 0;
        public float wi = 0;
        /// <summary>
        /// nc is the number of calibrations from GetCalTotal and sizes every per-constituent array;
        /// nw is the model point count, (end − start) / interval + 1 truncated.
        /// </summary>
        public int nc = 0;
        public int nw = 0;
        /// <summary>
        /// Decimal places used for distance values and for H in writeLIMS and createOutput.
        /// </summary>
        public int HDecimals = 2;

        /// <summary>
        /// One entry per calibration. nameeqa is filled by calculate from the native constituent
        /// names; eqa_mean starts at 0 in ReadCal and is the pivot of the slope correction in
        /// calculate.
        /// </summary>
        public string[] nameeqa;
        public float[] eqa_mean;
        public double[] TOutlier=null;
        public double[] HOutlier=null;
        /// <summary>
        /// Correction applied to each raw prediction in calculate. ReadCal resets bias to 0 and
        /// slope to 1, which leaves predictions unchanged until a caller sets them.
        /// </summary>
        public float[] bias;
        public float[] slope;
        public float[][] eqa_sec;
        public float[][] eqa_r2;
        public float[][] eqa_secv;

        public string modelName = "";
        public int preskip;
        public int postskip;
        public int preoffset;
        public int postoffset;
        public float[] Eigenvalues = null;
        public float[][][] weights = null;
        public string separator = ",";
        public string xUnit = "";
        public string yUnit = "";
        /// <summary>
        /// errormessage collects text appended by ReadCal, writeLIMS and createOutput; predict
        /// clears both messages at its start.
        /// </summary>
        public string errormessage = "";
        public string errormessage2 = "";
        public string logdir = "";

        /// <summary>
        /// Printed only by the "PCA - gH" item of createOutput in orientation 2.
        /// </summary>
        public float H = 0;

        /// <summary>
        /// Indexed [spectrum][calibration]: l_erg holds corrected predictions, l_H the native
        /// distance values. calculate reallocates both on every call; the output methods read only
        /// row 0.
        /// </summary>
        public float[][] l_erg = null;
        public float[][] l_H = null;

        /// <summary>
        /// Copies of row 0 of l_erg and l_H, filled by predict after a successful calculate.
        /// </summary>
        public float[] results = null;
        public float[] Ms = null;

        /// <summary>
        /// License is decrypted and compared with the machine key in ReadCal; Password is consulted
        /// only when that decryption or comparison throws.
        /// </summary>
        public string Password = "12345678";
        public string License = "12345678";
        /// <summary>
        /// When true, calculate replaces any negative corrected prediction with 0.0000001.
        /// </summary>
        public bool zeroing = false;
        public bool SuppressHs = false;
        public string[] UID = null; //model UID, unique identifier

        public TModel[] TModel;

        public float[][] range;
        public float[][] XMean;
        public float[][] XSd;
        public float[][] XdeMean;

        /// <summary>
        /// Entry points of the native calibration library. Positive return codes signal errors and
        /// callers return them negated; calibration indices passed in count from 1.
        /// </summary>
        [DllImport("pls_lv.dll", EntryPoint = "LV_LoadCalFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int LoadCalFile([MarshalAs(UnmanagedType.LPStr)] string str);
        [DllImport("pls_lv.dll", EntryPoint = "LV_UnLoadCalFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int UnLoadCalFile();
        /// <summary>
        /// Hands the spectrum to the library: values, point count, start and end of the x axis, and
        /// a one-byte y-unit code matching the table in calculate.
        /// </summary>
        [DllImport("pls_lv.dll", EntryPoint = "LV_LoadMemDouble", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int LoadMemDouble(double[] d1, int i, double d2, double d3, [MarshalAs(UnmanagedType.I1)] char c);
        [DllImport("pls_lv.dll", EntryPoint = "LV_ReadCalFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadCalFile(int i);
        [DllImport("pls_lv.dll", EntryPoint = "LV_LoadSpcDiskFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int LoadSpcDiskFile([MarshalAs(UnmanagedType.LPStr)] string str);

        [DllImport("pls_lv.dll", EntryPoint = "LV_GetCalTotal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCalTotal();

        /// <summary>
        /// Writes start, end and interval of calibration i, and puts the x-unit and y-unit codes as
        /// the first character of the two builders.
        /// </summary>
        [DllImport("pls_lv.dll", EntryPoint = "LV_GetCalInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCalInfo(int i, out double d1, out double d2, out double d3, [MarshalAs(UnmanagedType.LPStr)] StringBuilder str1, [MarshalAs(UnmanagedType.LPStr)] StringBuilder str2);

        [DllImport("pls_lv.dll", EntryPoint = "LV_PlsIqPredic", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PlsIqPredict(int i);
        [DllImport("pls_lv.dll", EntryPoint = "LV_GetItemSize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetItemSize([MarshalAs(UnmanagedType.LPStr)] string str);

        /// <summary>
        /// Copies the given count of values of the named item, such as "concentration", "distance"
        /// or "constituent_names", into the array.
        /// </summary>
        [DllImport("pls_lv.dll", EntryPoint = "LV_CopyItem", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int CopyItem(double[] d1, [MarshalAs(UnmanagedType.LPStr)] string str, int i);

        /// <summary>
        /// Static buffer through which printOut passes the text to PrintReceiptPage, which receives
        /// only the print event arguments; every instance shares it.
        /// </summary>
        static string epsonout = "";

        /// <summary>
        /// Fills the static key. key[0] gets the first processor's ID from WMI, or a fixed
        /// 16-character value when that ID is not 16 characters long. key[1] gets the volume serial
        /// of drive C:, left empty when that query fails. WMI errors are swallowed, so ReadCal
        /// always gets past this call.
        /// </summary>
        private void getkey()
        {
            Console.Out.WriteLine("Alligator: " + Alligator.version);
            Console.Out.WriteLine("getKey: " + DateTime.Now.ToLongTimeString());
            string sCPUNo = string.Empty;
            string sMACNo = string.Empty;
            try
            {
                management.ManagementClass mc = new management.ManagementClass("win32_processor");
                foreach (management.ManagementObject objTemp in mc.GetInstances())
                {
                    // Only the first processor is read; the break stops after it.
                    if (sCPUNo == "")
                    {
                        sCPUNo = objTemp.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }
            catch (management.ManagementException)
            {/* Do Nothing */}
            catch (Exception)
            {/* Do Nothing */}

            ArrayList acProperties = new ArrayList();
            try
            {
                management.ManagementObjectSearcher oManagementObjectSearcher = new management.ManagementObjectSearcher("SELECT * FROM Win32_Processor");

                foreach (management.ManagementObject oManagementObject in oManagementObjectSearcher.Get())
                {
                    foreach (management.PropertyData oPropertyData in oManagementObject.Properties)
                    {
                        acProperties.Add(oPropertyData);
                    }
                }
            }
            catch (Exception)
            {
            }
            // GetMachineCode reads key[0] as eight hex byte pairs, so only a 16-character ID is
            // kept.
            if (sCPUNo.Length == 16)
            {
                key[0] = sCPUNo;
            }
            else
            {
                key[0] = "1234567887654321";
            }

            sMACNo = string.Empty;
            try
            {
                management.ManagementObject myObject = new management.ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
                myObject.Get();

                sMACNo = myObject["VolumeSerialNumber"].ToString();
            }
            catch (management.ManagementException)
            {}

            key[1] = sMACNo;
            Console.Out.WriteLine("gotKey: " + DateTime.Now.ToLongTimeString());

        }
        /// <summary>
        /// Builds the code shown in license messages. The 16 hex digits of key[0] become 8 bytes,
        /// the first 8 hex digits of key[1] become 4 more, and the 12 bytes are Base64-encoded to
        /// 16 characters. For example, a key[1] of "1A2B3C4D" adds the bytes 0x1A, 0x2B, 0x3C,
        /// 0x4D. Non-hex characters, or a key[1] shorter than 8 characters, make Convert or
        /// Substring throw. The method clears key[2] and key[3] of the array it is given, which
        /// callers pass as the static key.
        /// </summary>
        string GetMachineCode(string[] key)
        {
            key[2] = "";
            key[3] = "";
            string s = String.Join(".",key);
            byte[] numArray = new byte[12];
            for (int i = 0; i < 8; i++)
            {
                numArray[i] = Convert.ToByte(key[0].Substring(i * 2, 2), 16);
            }
            for (int i = 0; i < 4; i++)
            {
                numArray[i + 8] = Convert.ToByte(key[1].Substring(i * 2, 2), 16);
            }
            string code = Convert.ToBase64String(numArray);
            return code;
        }

        /// <summary>
        /// Shared by all instances, so WMI is queried once per process. Index 0 is the processor
        /// ID, 1 the volume serial, and 2 and 3 are cleared by GetMachineCode.
        /// </summary>
        static string[] key = new string[5];
        /// <summary>
        /// A 32-byte array passed as both byte arguments of Encryption.SimpleDecrypt when reading
        /// License and the stored password.
        /// </summary>
        static byte[] auth = Enumerable.Repeat((byte)0x31, 32).ToArray();

        /// <summary>
        /// Compares a spectrum's axis and units with the loaded model. It returns -10 when the
        /// model has an x unit that differs from the spectrum's, -11 likewise for y, -2 when the
        /// spectrum does not cover the model range or is coarser, -100 on an exception, and 0 when
        /// it fits. It must follow ReadCal, which sets the model fields.
        /// </summary>
        public int checknireqa(Spectra spc)
        {
            try
            {
                if (debug) Console.Out.WriteLine("i \txUnit: " + spc.xUnit + "\t " + this.xUnit + "\tyUnit: " + spc.yUnit + "\t " + this.yUnit);
                if (debug) Console.Out.WriteLine("sw: " + spc.sw.ToString() + "\t " + this.sw.ToString());
                if (debug) Console.Out.WriteLine("ew: " + spc.ew.ToString() + "\t " + this.ew.ToString());
                if (debug) Console.Out.WriteLine("nw: " + spc.nw.ToString() + "\t " + this.nw.ToString());
                // An empty or null model unit accepts any spectrum unit.
                if (this.xUnit!=null && this.xUnit!="" && spc.xUnit!=this.xUnit) return -10;
                if (this.yUnit!=null && this.yUnit!="" && spc.yUnit!=this.yUnit) return -11;

                // Coverage test with 0.01 tolerance. An ascending spectrum must start no later
                // than the model start and end no earlier than the model end; a descending one is
                // mirrored. It also needs at least nw points and an interval no larger than the
                // model's. Example: model 1000–2500 step 2 and spectrum 1100–2500 step 2 give
                // spc.sw − sw = 100 > 0.01, so -2.
                if ((spc.sw < spc.ew && ((spc.sw - sw) > 0.01 || (spc.ew - ew) < (-0.01))) || (spc.sw > spc.ew && ((spc.sw - sw) < (-0.01) || (spc.ew - ew) > 0.01)) || (spc.nw < nw || spc.wi / wi > 1)) return -2;
                // Repeats the range test with 0.1 tolerance and compares the intervals by
                // difference: a spectrum interval more than 0.01 above the model's is rejected.
                if ((spc.sw < spc.ew && ((sw - spc.sw) < (-0.1) || (spc.ew - ew) < (-0.1))) || (spc.sw > spc.ew && ((spc.sw - sw) < (-0.1) || (ew - spc.ew) < (-0.1))) || (spc.nw < nw || spc.wi - wi > 0.01)) return -2;
                return 0;

            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.Message+"\n"+e.StackTrace);
                return -100;
            }
        }

        /// <summary>
        /// Return value of SpLine, which fills only specta and dcj.
        /// </summary>
        public struct STDans {
            public float[] specta;
            public float ssw;
            public float sew;
            public float swi;
            public int wave;
            public int dcj;
        }

        /// <summary>
        /// Resamples a spectrum from its own grid (ssw + i·swi, wave points) to the model grid (sw
        /// + j·wi, nw points) by natural cubic spline. It also moves the index dcj from the old
        /// grid to the new one. Target points outside the source range come back as 0 from
        /// NaturalCubicSpline.
        /// </summary>
        public STDans SpLine(float[] specta, float ssw, float swi, int wave, float sw, float wi, int nw, int dcj)
        {
            STDans ans = new STDans();
            double[] x = new double[wave];
            double[] y = new double[wave];
            double[] xvalue = new double[nw];
            for (int i = 0; i < wave; i++)
            {
                x[i] = ssw + i * swi;
                y[i] = specta[i];
            }
            for (int j = 0; j < nw; j++) xvalue[j] = sw + j * wi;
            xvalue = NaturalCubicSpline(x, y, xvalue);

            specta = new float[nw];
            for (int j = 0; j < nw; j++) specta[j] = (float)xvalue[j];
            // The old index maps to the new grid point within 0.01 of the same x value. Example:
            // ssw 1000, swi 1 and dcj 50 give x 1050; with sw 1000 and wi 2 this matches j = 25. A
            // position below sw maps to 0; with no match within 0.01, dcj keeps its old value.
            if (dcj * swi + ssw < sw)
            {
                dcj = 0;
            }
            else
            {
                for (int j = 0; j < nw; j++)
                {
                    if (Math.Abs(dcj * swi + ssw - (sw + j * wi)) < 0.01)
                    {
                        dcj = j;
                        break;
                    }
                }
            }
            ans.specta = specta;
            ans.dcj = dcj;
            return ans;
        }

        /// <summary>
        /// Checks the license, loads the calibration file into the native library and reads every
        /// calibration's axis and units. Returns 0 on success, -100 when the file is missing or
        /// holds no calibrations, -200 on a license failure, and otherwise a native error code
        /// negated. Must precede predict, since it sets nc, the model axis and the arrays calculate
        /// writes to.
        /// </summary>
        public int ReadCal(string sCalibFile)
        {
            //File not exists
            if (!File.Exists(sCalibFile))
            {
                Console.Out.WriteLine("File " + sCalibFile + " does not exist.");
                return -100;
            }
            // key is static, so WMI is queried only on the first call in the process.
            if (key[0] == null || key[1] == null)
            {
                getkey();
            }
            try
            {
                // The license must decrypt to a '.'-separated string whose first two parts equal
                // the processor ID and the volume serial. A mismatch ends loading with -200.
                string[] keys = Encryption.SimpleDecrypt(License, auth, auth, 0).Split('.');
                if (keys[0] != key[0] || keys[1] != key[1])
                {
                    errormessage += "invalid license for DLL, get a correct license for the following machine code: " + GetMachineCode(key);
                    return -200;
                }
            }
            catch(Exception e1)
            {
                // Reached when the license cannot be decrypted or has fewer than two parts. A
                // Password equal to the decrypted stored value lets loading go on. Otherwise
                // loading continues with a console warning until a fixed cutoff date and fails
                // with -200 after it.
                DateTime dnul = DateTime.Parse("2024-01-01");
                if (Password != Encryption.SimpleDecrypt("gf6FiYHBKyWXI23HvkYFJX5D8PPeY787jAG6baqmssbFmvtChuinpgc2aEJv9DVDL4G3llh7DUEfKPseHjfEqY==", auth, auth, 0))
                {
                    if (dnul < DateTime.Now)
                    {
                        errormessage += "license for DLL expired\nget a license for machine code: " + GetMachineCode(key);
                        return -200;
                    }
                    else
                    {
                        Console.Out.WriteLine("DLL license will expire: "+dnul.ToShortDateString()+"\nYou might get a valid license for machine code: " + GetMachineCode(key));
                    }
                }
            }



            double dbStart = 0, dbEnd = 0, dbInterVal = 0;
            StringBuilder sbName = new StringBuilder();
            StringBuilder sbUnit = new StringBuilder();
            // LoadCalFile returns a positive code on failure, which is returned negated.
            int errornumber = LoadCalFile(sCalibFile);
            if (debug) Console.Out.WriteLine("LoadCal: " + sCalibFile + " " + errornumber.ToString());
            if (errornumber > 0) { return -1 * errornumber; }

            int TotalCalib = GetCalTotal();
            if (debug) Console.Out.WriteLine("No experiments: " + TotalCalib.ToString());
            // nc is set before the loop, so it keeps the count even when a later step fails.
            nc = TotalCalib;
            if (TotalCalib > 0)
            {
                for (int i = 0; i < TotalCalib; i++)
                {
                    // Calibrations are addressed 1..TotalCalib, and each is selected by
                    // ReadCalFile before GetCalInfo reads it.
                    errornumber = ReadCalFile(i + 1);
                    if (debug) Console.Out.WriteLine("ReadCal: " + errornumber.ToString());
                    if (errornumber > 0) { return -1 * errornumber; }
                    // GetCalInfo's code is checked only after the unit fields are set, and code 6
                    // counts as success.
                    errornumber = GetCalInfo(i + 1, out dbStart, out dbEnd, out dbInterVal, sbName, sbUnit);
                    // A unit code 0 comes back as an empty string, which stands for code 0 below.
                    if (sbName.Length == 0) sbName.Append('\0');
                    if (sbUnit.Length == 0) sbUnit.Append('\0');
                    if (debug) Console.Out.WriteLine("GetCalInfo: " + errornumber.ToString() + " " +
                            dbStart.ToString() + "-" + dbEnd.ToString() + ", " + dbInterVal.ToString() +
                            " x:" + (int)sbName[0] + " y:" + (int)sbUnit[0]);
                    if (debug) Console.Out.WriteLine("GetCalInfo: " + errornumber.ToString() + " " +
                            dbStart.ToString() + "-" + dbEnd.ToString() + ", " + dbInterVal.ToString() +
                            " x:" +  sbName[0] + " y:" + sbUnit[0]);

                    // x-unit code 3 gives nm, 1 gives cm-1 and anything else gives arbitrary;
                    // checknireqa later compares these strings with the spectrum's.
                    if (sbName[0] == 3) xUnit = "nm";
                    else if (sbName[0] == 01) xUnit = "cm-1";
                    else xUnit = "arbitrary";

                    // y-unit codes map to names that calculate turns back into codes for
                    // LoadMemDouble. Codes 12 and 13 both become "intensity", which goes back as
                    // 12; unknown codes become "arbitrary", which goes back as 0.
                    if (sbUnit[0] == '\0') yUnit = "arbitrary";
                    else if (sbUnit[0] == 02) yUnit = "absorbance";
                    else if (sbUnit[0] == 04) yUnit = "counts";
                    else if (sbUnit[0] == 10) yUnit = "log(1/R)";
                    else if (sbUnit[0] == 12) yUnit = "intensity";
                    else if (sbUnit[0] == 13) yUnit = "intensity";
                    else if (sbUnit[0] == 14) yUnit = "energy";
                    else if (sbUnit[0] == 128) yUnit = "transmittance";
                    else if (sbUnit[0] == 129) yUnit = "reflectance";
                    else yUnit = "arbitrary"; //risky, but ...

                    // Any positive code other than 6 aborts the load.
                    if (errornumber > 0 && errornumber != 6) return -1 * errornumber;
                    // Point count from the axis, truncated: 1100 to 2500 step 2 gives 700 + 1 =
                    // 701. An interval that does not divide the span drops the partial last step.
                    nw = (int)((dbEnd - dbStart) / dbInterVal) + 1;
                    sw = (float)dbStart;
                    ew = (float)dbEnd;
                    wi = (float)dbInterVal;
                }
            }
            // Allocated only after every calibration was read. bias and eqa_mean start at 0 and
            // slope at 1, so the correction in calculate changes nothing until these are changed.
            if (TotalCalib > 0)
            {
                nameeqa = new string[TotalCalib];
                eqa_mean = new float[TotalCalib];
                bias = new float[TotalCalib];
                slope = new float[TotalCalib];
                for (int j = 0; j < TotalCalib; j++) slope[j] = 1f;
                return 0;
            }
            else
            {
                return -100;
            }
        }

        /// <summary>
        /// Releases the calibration held by the native library; returns 0, or the native error code
        /// negated.
        /// </summary>
        public int UnLoadCal()
        {
            int errornumber = UnLoadCalFile();
            if (debug) Console.Out.WriteLine("UnLoadCal: " + errornumber.ToString());
            if (errornumber > 0) return -1 * errornumber;
            return 0;
        }

        /// <summary>
        /// Predicts every calibration for every spectrum in spc. For each spectrum row it resamples
        /// to the model axis when start, end or interval differ by more than 0.01, then loads the
        /// values into the native library. For each calibration j it reads the predicted
        /// concentration and distance into l_erg[i][j] and l_H[i][j]. Returns 0, -1 on any native
        /// failure (rows already done stay filled), or -201 on an exception. Needs ReadCal first
        /// for nw, nc and the correction arrays.
        /// </summary>
        public int calculate(Spectra spc)
        {
            if (debug) Console.Out.WriteLine("calculate PLSIQ");
            try
            {
                l_erg = new float[spc.ns][];
                l_H = new float[spc.ns][];

                for (int i = 0; i < spc.ns; i++)//loop number of spectra in the Spectra
                {
                    // Copies row i of the two-dimensional l_spect into a flat array.
                    float[] spectra = new float[spc.nw];
                    for (int j = 0; j < spc.nw; j++)
                    {
                        spectra[j] = spc.l_spect[i, j];
                    }

                    float dbprop = 0;
                    float[] W_Specta_instru = new float[spc.nw];
                    for (int j = 0; j < spc.nw; j++)
                    {
                        W_Specta_instru[j] = spectra[j];
                    }

                    float dbStartValueS = spc.sw;
                    float dbEndValueS = spc.ew;
                    float dbIntervalS = spc.wi;
                    int nMatrixRow = spc.nw;
                    // nw1 is an index on the spectrum's own grid; SpLine moves it to the model
                    // grid when resampling.
                    int skip = spc.nw1;
                    if (debug) Console.Out.WriteLine("spc:   " + nMatrixRow.ToString() + "\t" +
                          dbStartValueS.ToString() + "\t" + dbEndValueS.ToString() + "\t" + wi.ToString() +
                                    "\t" + skip.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                    if (debug) Console.Out.WriteLine("model: " +
                  nw.ToString() + "\t" + sw.ToString() + "\t" + ew.ToString() + "\t" + wi.ToString() +
                            "\t" + skip.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                    // Any axis difference beyond 0.01 triggers resampling. Afterwards the local
                    // axis values are the model's, so later steps treat the spectrum as lying on
                    // the model grid.
                    if ( (Math.Abs(sw - dbStartValueS) > 0.01) ||
                            (Math.Abs(ew - dbEndValueS) > 0.01) ||
                            (Math.Abs(this.wi - dbIntervalS) > 0.01))
                    {
                        STDans ans = SpLine(spectra, dbStartValueS, dbIntervalS, nMatrixRow, sw, wi, nw, skip);
                        spectra = ans.specta;
                        skip = ans.dcj;
                        nMatrixRow = nw;
                        dbStartValueS = sw;
                        dbEndValueS = ew;
                        dbIntervalS = wi;
                    }
                    if (debug) Console.Out.WriteLine("spc:   " + nMatrixRow.ToString() + "\t" +
                   dbStartValueS.ToString() + "\t" + dbEndValueS.ToString() + "\t" + dbIntervalS.ToString() +
                                    "\t" + skip.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                    if (debug) Console.Out.WriteLine("Model: " + nw.ToString() + "\t" +
                    sw.ToString() + "\t" + ew.ToString() + "\t" + wi.ToString() +
                                    "\t" + skip.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                    // Exactly nw values go to the library. Without resampling, the first nw points
                    // of the spectrum are taken; they exist when checknireqa's point-count test
                    // has passed.
                    double[] data = new double[nw];
                    for (int j = 0; j < nw; j++)
                    {
                        data[j] = (double)(spectra[j]);
                    }
                    // Reverse of the y-unit table in ReadCal; "arbitrary" or any other string
                    // leaves code 0.
                    short dwFileType = 0;
                    if (yUnit == "absorbance") dwFileType = 2; //normalized Absorbance
                    else if (yUnit == "counts") dwFileType = 4; //Intensity
                    else if (yUnit == "log(1/R)") dwFileType = 10; //log(1/R)
                    else if (yUnit == "intensity") dwFileType = 12; //inentsity
                    else if (yUnit == "energy") dwFileType = 14; //energy
                    else if (yUnit == "transmittance") dwFileType = 128;
                    else if (yUnit == "reflectance") dwFileType = 129;

                    // The model's sw and ew are passed as the axis, since data now lies on the
                    // model grid.
                    if (LoadMemDouble(data, nw, sw, ew, (char)dwFileType) > 0) return -1;
                    l_erg[i] = new float[nc];
                    l_H[i] = new float[nc];
                    // Each calibration is predicted against the spectrum last loaded by
                    // LoadMemDouble; j + 1 because the library counts from 1.
                    for (int j = 0; j < nc; j++)
                    {
                        if (PlsIqPredict(j + 1) > 0) return -1;

                        // Number of concentration values the last prediction produced; less than 1
                        // counts as a failure.
                        int iSize = GetItemSize("concentration");
                        if (iSize < 1) return -1;

                        double[] dstConc = new double[iSize];

                        // Each pass writes the same l_erg[i][j] and l_H[i][j], so with more than
                        // one value the last one is kept.
                        for (int k = 0; k < iSize; k++)
                        {
                            // The name comes as 32 doubles, each nonzero one a character code.
                            // Zeros are dropped, so the name is the nonzero codes in order.
                            double[] unitnames = new double[32];
                            CopyItem(unitnames, "constituent_names", 32);
                            string unitName = "";
                            for (int m = 0; m < 32; m++)
                            {
                                if (unitnames[m] != 0)
                                    unitName += ((char)unitnames[m]).ToString();
                            }
                            nameeqa[j] = unitName;
                            CopyItem(dstConc, "concentration", (short)iSize);
                            dbprop = (float)dstConc[k];
                            // The slope correction pivots on eqa_mean, then bias is added: result
                            // = mean + slope·(raw − mean) + bias. Example: raw 12, mean 10, slope
                            // 1.5 and bias 0.2 give 18 − 5 + 0.2 = 13.2. With slope 1 and bias 0
                            // the raw value passes through unchanged.
                            dbprop = dbprop * slope[j] - eqa_mean[j] * (slope[j] - 1);
                            dbprop = dbprop + bias[j];
                            if(zeroing && dbprop<0) dbprop = 0.0000001f;
                            l_erg[i][j] = (float)dbprop;
                            GetItemSize("distance");
                            // Only one distance value is copied, into index 0.
                            CopyItem(dstConc, "distance", 1);
                            l_H[i][j] = (float)dstConc[0];
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Console.Out.WriteLine(e1.Message + "\n" + e1.StackTrace + "\n" + e1.InnerException?.StackTrace);
                return -201;
            }
            return 0;
        }

        /// <summary>
        /// Sends one result to a printer chosen by name. createOutput builds the text without a
        /// header (exists true) in printer form. A name containing "zebra" gets label commands
        /// written to a temporary file that is copied to the printer path. A name containing
        /// "epson" is printed through PrintDocument. Any other name returns -1; either print
        /// returns 0.
        /// </summary>
        public int printOut(string printer, string samplename, string sampleid, OutputFormat of, CalModel cm)
        {
            string txt = this.createOutput(samplename, sampleid, of, cm, true, true);
            if (printer.ToLower().Contains("zebra"))
            {
                int yn = 100;
                // Each newline becomes the end of one text field and the start of the next, 50
                // dots lower, starting from y 100. Example: "A\nB" gives field "A" at y 50 and
                // field "B" at y 100.
                while (txt.Contains("\n"))
                {
                    txt = txt.ReplaceFirst("\n", "^FS\r^FO50, " + yn.ToString() + " ^ADN,32,18 ^FD");
                    yn = yn + 50;
                }
                // The \r left by each replacement becomes \r\n, so every field command stands on
                // its own line in the file.
                txt = txt.Replace("\r", "\r\n");
                string txtp = "^XA\r\n^FO50,50 ^ADN,32,18 ^FD"+txt+"^FS\r\n^XZ";
                // The label is staged in a Temp folder under the user profile and then copied, so
                // that folder must exist.
                string tmp = Environment.ExpandEnvironmentVariables("%UserProfile%\\BlueScan\\Temp\\") + "\\print.label";
                StreamWriter sw = new StreamWriter(tmp, false);
                sw.WriteLine(txtp);
                sw.Close();
                // Copying the label file onto the printer path hands the raw commands to the
                // printer.
                File.Copy(tmp, printer);
            }
            else  if (printer.ToLower().Contains("epson"))
            {
                
                PrintDocument pd = new PrintDocument()
                {
                    DocumentName = "Customer Receipt"
                };
                pd.PrintPage += new PrintPageEventHandler(PrintReceiptPage);
                pd.PrintController = new StandardPrintController();
                PrinterSettings ps = new PrinterSettings();
                // PrintReceiptPage reads the text from the static epsonout during pd.Print().
                epsonout = txt;
                // The queue name is the text after the last backslash: "\\host\queue" gives
                // "queue", and a name without a backslash is used whole.
                ps.PrinterName = printer.Substring(printer.LastIndexOf("\\") + 1);
                pd.PrinterSettings = ps;
                pd.Print();
                pd.Dispose();
            }
            else
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Appends one result line to filename + ".csv". Without an OutputFormat it writes a fixed
        /// layout. A new file first gets a header of "Sample name" followed by each constituent
        /// name and "gH". Then comes a row with the sample name, each prediction to 3 decimals and
        /// each distance to HDecimals. With an OutputFormat, createOutput builds the header and the
        /// row. Returns -1 with a message when the file cannot be written, else 0. It reads row 0
        /// of l_erg and l_H, so calculate must have run.
        /// </summary>
        public int writeLIMS(string filename, string samplename, string sampleid, OutputFormat of, CalModel cm)
        {
            if (of == null)
            {

                string separator = ",";
                if (separator.Length==0) separator = " ";
                if (separator == "TAB") separator = "\t";
                // Where the current culture writes decimals with a comma, a comma separator
                // becomes ';' so each number stays in one field. Example: 12,345 with ',' as
                // separator would split into two columns.
                if (separator == "," && System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",") separator = ";";

                DateTime dt = DateTime.Now;

                filename += ".csv";
                bool fileexists = false;
                if (File.Exists(filename)) fileexists = true;

                int decimals = 3;

                string lf = "";

                try
                {
                    // Opened in append mode; the header is written only when the file did not
                    // exist before.
                    StreamWriter sw = new StreamWriter(filename, true);
                    string line = "";

                    if (!fileexists)
                    {
                        line = "Sample name" ;
                        for (int i = 0; i < l_erg[0].Length; i++)
                        {
                            line += separator + nameeqa[i] + lf;
                            line += separator + "gH" + lf;
                        }
                        sw.WriteLine(line);
                    }
 

                    line = samplename;
                        for (int i = 0; i < l_erg[0].Length; i++)
                        {
                            line += separator + l_erg[0][i].ToString("F" + decimals.ToString()) + lf;
                            // Each constituent contributes two columns, the value and then the
                            // distance, matching the header's name and "gH".
                            line += separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + lf;
                        }
                        sw.WriteLine(line);

                    sw.Close();
                }
                catch
                {
                    errormessage += "Close the program that uses the file " + filename + " before you continue.";
                    return -1;
                }
            }
            else
            {
                string separator = of.Separator;
                if (separator.Length == 0) separator = " ";
                if (separator == "TAB") separator = "\t";
                if (separator == "," && System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",") separator = ";";

                DateTime dt = DateTime.Now;


                // Fileformat 1 keeps the directory of filename and replaces the name with a
                // yyyyMMdd-HHmmss timestamp. Each call made in a different second therefore starts
                // a new file with its own header.
                if (of.Fileformat == 1) //data per flask in separater file based on time
                {
                    filename = filename.Substring(0, filename.LastIndexOf("\\") + 1) + String.Format("{0:yyyyMMdd-HHmmss}", dt);
                }

                filename += ".csv";
                bool fileexists = false;
                if (File.Exists(filename)) fileexists = true;

                // fileexists tells createOutput whether to build a header row.
                string line = createOutput(samplename, sampleid, of, cm, fileexists, false);

                try
                {
                    StreamWriter sw = new StreamWriter(filename, true);

                    sw.WriteLine(line);

                    sw.Close();
                }
                catch
                {
                    errormessage += "Close the program that uses the file " + filename + " before you continue.";
                    return -1;
                }
            }
            return 0;

        }



        /// <summary>
        /// Builds header and value text from of.Sequence, a ';'-separated list of item names
        /// matched against the fixed ofa list. Orientation 0 gives one separated row, preceded by a
        /// header row when exists is false. Orientation 1 puts each item on its own line, and 2
        /// writes "label&lt;separator&gt;value" lines. Orientations above 9 use the layout of the
        /// value minus 10 with units left off concentrations. printerflag switches concentrations
        /// to "Name:" lines for constituents marked Display. On an exception it appends a message
        /// and returns the text built so far.
        /// </summary>
        public string createOutput(string samplename, string sampleid, OutputFormat of, CalModel cm, bool exists, bool printerflag)
        {
            string a = "";
            //write header
            try
            {
                List<Const> consts = null;
                string productname = "";
                string pc = "";
                string modelfile = "";

                // With a model, constituent names, units, decimals and display flags come from its
                // first model file. Without one, constituents are built from nameeqa, so calculate
                // must have filled it.
                if (cm != null)
                {
                    consts = cm.ModelFiles[0].Constituents;
                    productname = cm.Name;
                    pc = cm.ModelFiles[0].Code;
                    modelfile = cm.ModelFiles[0].FileName;
                }
                else
                {
                    consts = new List<Const>();
                    for (int i = 0; i < nc; i++)
                        consts.Add(new Const(nameeqa[i], nameeqa[i], 0f, 1f, "", 2, true, i + 1, 0f, 0f, 0f, 0f));
                    productname = "";
                    pc = "";
                    modelfile = "";
                }

                // Item names in this order; the comparisons below refer to them by index, so
                // inserting or reordering entries changes every branch.
                List<string> ofa = new List<string>();
                ofa.Add("Sample - Sample name");
                ofa.Add("Sample - Sample description");
                ofa.Add("Product - Product name");
                ofa.Add("Product - Product code");
                ofa.Add("Product - Model file name");
                ofa.Add("User defined field 1");
                ofa.Add("User defined field 2");
                ofa.Add("User defined field 3");
                ofa.Add("User defined field 4");
                ofa.Add("User defined field 5");

                ofa.Add("Scan - Date");
                ofa.Add("Scan - Time");
                ofa.Add("Scan - Date Time");
                ofa.Add("Prediction - Constituent 1..n");
                ofa.Add("Prediction - gH 1..n");
                ofa.Add("Prediction - nH 1..n");
                ofa.Add("Prediction - Constituent, gH, nH 1..n");
                ofa.Add("PCA - gH");
                ofa.Add("PCA - nH");
                ofa.Add("Printing - Page feed");
                ofa.Add("Printing - Empty column");
                ofa.Add("Printing - Line feed");
                ofa.Add("Printing - Fixed string");

                string separator = of.Separator;
                if (separator.Length == 0) separator = " ";
                // The text "TAB" anywhere in the separator becomes a tab character.
                separator = separator.Replace("TAB", "\t");
                if (separator == "," && System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",") separator = ";";

                string linefeed = "";
                int orientation = of.Orientation;
                bool printerflag2 = false;
                // Orientation 10 and up keeps the layout of orientation − 10 and sets
                // printerflag2; for example, 12 is the label layout without units.
                if (orientation > 9)
                {
                    orientation = orientation - 10;
                    printerflag2 = true;
                }
                // Any orientation above 0 ends every item with a newline; 0 keeps all items on one
                // line.
                if (orientation > 0 && printerflag) linefeed = "\n"; //for printers, append like this
                else if (orientation > 0) linefeed = "\n";

                string[] values = of.Sequence.Split(';');

                // sampleid carries the description and up to five "Label: value" user fields. '~'
                // is removed first, so only "///" and newlines split it. Example: "S1\nBatch: 42"
                // splits into "S1" and "Batch: 42", and user field 1 gets header "Batch" and value
                // "42".
                sampleid = sampleid.Replace("~", "");
                sampleid = sampleid.Replace("///", "~");
                sampleid = sampleid.Replace("\n", "~");
                string[] aualias = sampleid.Split('~');


                // The header is built only for a new file in row layout. Each entry starts with
                // the separator, which is removed once at the end.
                if (!exists && orientation == 0)
                {
                    foreach (string value in values)
                    {
                        if (value == ofa[0])
                        {
                            a += separator + "Sample name";
                        }
                        else if (value == ofa[1])
                        {
                            a += separator + "Description";
                        }
                        else if (value == ofa[2])
                        {
                            a += separator + "Product name";
                        }
                        else if (value == ofa[3])
                        {
                            a += separator + "Product code";
                        }
                        else if (value == ofa[4])
                        {
                            a += separator + "Model name";
                        }
                        else if (value == ofa[5])
                        {
                            // User field headers are the text before ": ". A field without ": "
                            // makes Substring throw, which ends in the catch below.
                            if (aualias.Length > 1)
                                a += separator + aualias[1].Substring(0,aualias[1].IndexOf(": "));
                        }
                        else if (value == ofa[6])
                        {
                            if (aualias.Length > 2)
                            a += separator + aualias[2].Substring(0, aualias[2].IndexOf(": "));
                        }
                        else if (value == ofa[7])
                        {
                            if (aualias.Length > 3)
                            a += separator + aualias[3].Substring(0, aualias[3].IndexOf(": "));
                        }
                        else if (value == ofa[8])
                        {
                            if (aualias.Length > 4)
                            a += separator + aualias[4].Substring(0, aualias[4].IndexOf(": "));
                        }
                        else if (value == ofa[9])
                        {
                            if (aualias.Length > 5)
                            a += separator + aualias[5].Substring(0, aualias[5].IndexOf(": "));
                        }
                        else if (value == ofa[10])
                        {
                            a += separator + "Date";
                        }
                        else if (value == ofa[11])
                        {
                            a += separator + "Time";
                        }
                        else if (value == ofa[12])
                        {
                            a += separator + "Date Time";
                        }
                        else if (value == ofa[13])
                        {
                            for (int i = 0; i < nc; i++)
                            {
                                a += separator + consts[i].Name;
                            }
                        }
                        else if (value == ofa[14])
                        {
                            for (int i = 0; i < l_erg[0].Length; i++)
                            {
                                a += separator + consts[i].Name + "-gH";
                            }
                        }
                        else if (value == ofa[15])
                        {
                            for (int i = 0; i < l_erg[0].Length; i++)
                            {
                                a += separator + consts[i].Name + "-nH";
                            }
                        }
                        else if (value == ofa[16])
                        {
                            // Three header columns per constituent match the value, distance and
                            // empty column written per constituent below.
                            for (int i = 0; i < l_erg[0].Length; i++)
                            {
                                a += separator + consts[i].Name;
                                a += separator + consts[i].Name + "-gH";
                                a += separator + consts[i].Name + "-nH";

                            }
                        }
                        else if (value == ofa[17])//gH
                        {
                            a += separator + "gH";
                        }
                        else if (value == ofa[18])//nH
                        {
                            a += separator + "nH";
                        }
                        else if (value == ofa[20])//Empty column
                        {
                                a += separator;
                        }
                        else if (value == ofa[21])//Line feed
                        {
                                a += "\n";
                        }
                        else if (value.StartsWith(ofa[22]))//String
                        {
                                a += separator;
                        }
                    }
                    // Drops the leading separator, so ",Sample name,Date" becomes "Sample
                    // name,Date"; a newline then ends the header.
                    a = a.Substring(separator.Length)+"\n";
                }
                // s keeps the header; a is reused for the values, and s is put in front at the
                // end.
                string s = a;

                 a = "";

                foreach (string value in values)
                {

                    // Each item appends separator + value + linefeed; orientation 2 puts a label
                    // before the separator instead.
                    if (value == ofa[0])
                    {
                        if (orientation == 2)
                        {
                            a += "SampleName" + separator + samplename + linefeed;
                        }
                        else
                        {
                            a += separator + samplename + linefeed;
                        }
                    }
                    else if (value == ofa[1])
                    {
                        if (orientation == 2)
                        {
                            // Newlines inside the description are written as "///", so the
                            // description stays on one line.
                            a += "SampleID" + separator + sampleid.Replace("\n","///") + linefeed;
                        }
                        else
                        {
                            a += separator + sampleid.Replace("\n", "///") + linefeed;
                        }
                    }
                    else if (value == ofa[2])
                    {
                        if (orientation == 2)
                        {
                            a += "ProductName" + separator + productname + linefeed;
                        }
                        else
                        {
                            a += separator + productname + linefeed;
                        }
                    }
                    else if (value == ofa[3])
                    {
                        if (orientation == 2)
                        {
                            a += "PC" + separator + pc + linefeed;
                        }
                        else
                        {
                            a += separator + pc + linefeed;
                        }
                    }
                    else if (value == ofa[4])
                    {
                        if (orientation == 2)
                        {
                            a += "ModelFile" + separator + modelfile + linefeed;
                        }
                        else
                        {
                            a += separator + modelfile + linefeed;
                        }
                    }
                    else if (value == ofa[5])
                    {
                        if (aualias.Length > 1)
                        {
                            if (orientation == 2)
                            {
                                // Label and value are split at the first ": ", and the value
                                // starts two characters after it.
                                a += aualias[1].Substring(0, aualias[1].IndexOf(": ")) + separator + aualias[1].Substring(aualias[1].IndexOf(": ")+2) + linefeed;
                            }
                            else
                            {
                                a += separator + aualias[1].Substring(aualias[1].IndexOf(": ")+ 2) + linefeed;
                            }
                        }
                    }
                    else if (value == ofa[6])
                    {
                        if (aualias.Length > 2)
                        {
                            if (orientation == 2)
                            {
                                a += aualias[2].Substring(0, aualias[2].IndexOf(": ")) + separator + aualias[2].Substring(aualias[2].IndexOf(": ") + 2) + linefeed;
                            }
                            else
                            {
                                a += separator + aualias[2].Substring(aualias[2].IndexOf(": ") + 2) + linefeed;
                            }
                        }
                    }
                    else if (value == ofa[7])
                    {
                        if (aualias.Length > 3)
                        {
                            if (orientation == 2)
                            {
                                a += aualias[3].Substring(0, aualias[3].IndexOf(": ")) + separator + aualias[3].Substring(aualias[3].IndexOf(": ") + 2) + linefeed;
                            }
                            else
                            {
                                a += separator + aualias[3].Substring(aualias[3].IndexOf(": ") + 2) + linefeed;
                            }
                        }
                    }
                    else if (value == ofa[8])
                    {
                        if (aualias.Length > 4)
                        {
                            if (orientation == 2)
                            {
                                a += aualias[4].Substring(0, aualias[4].IndexOf(": ")) + separator + aualias[4].Substring(aualias[4].IndexOf(": ") + 2) + linefeed;
                            }
                            else
                            {
                                a += separator + aualias[4].Substring(aualias[4].IndexOf(": ") + 2) + linefeed;
                            }
                        }
                    }
                    else if (value == ofa[9])
                    {
                        if (aualias.Length > 5)
                        {
                            if (orientation == 2)
                            {
                                a += aualias[5].Substring(0, aualias[5].IndexOf(": ")) + separator + aualias[5].Substring(aualias[5].IndexOf(": ") + 2) + linefeed;
                            }
                            else
                            {
                                a += separator + aualias[5].Substring(aualias[5].IndexOf(": ") + 2) + linefeed;
                            }
                        }
                    }
                    else if (value == ofa[10])//Date
                    {
                        if (orientation == 2)
                        {
                            a += "Date" + separator + System.DateTime.Now.ToShortDateString() + linefeed;
                        }
                        else
                        { 
                            a += separator + System.DateTime.Now.ToShortDateString() + linefeed;
                        }
                    }
                    else if (value == ofa[11])//Time
                    {
                        if (orientation == 2)
                        {
                            a += "Time" + separator + System.DateTime.Now.ToShortTimeString() + linefeed;
                        }
                        else
                        {
                            a += separator + System.DateTime.Now.ToShortTimeString() + linefeed;
                        }
                    }
                    else if (value == ofa[12])//Date Time
                    {
                        if (orientation == 2)
                        {
                            a += "DateTime" + separator + System.DateTime.Now.ToString() + linefeed;
                        }
                        else
                        {
                            a += separator + System.DateTime.Now.ToString() + linefeed;
                        }
                    }
                    else if (value == ofa[13])//Concentrations
                    {
                        for (int i = 0; i < l_erg[0].Length; i++)
                        {
                            // There are four forms. Without a model the value gets 3 decimals.
                            // With units suppressed by printerflag2 it gets the constituent's
                            // decimals. Otherwise it gets decimals plus unit: 12.3456 with 2
                            // decimals and unit "%" gives "12.35 %". For printers it becomes
                            // "Name:" plus value and unit, only for Display constituents.
                            if (!printerflag && cm == null)
                                a += separator + l_erg[0][i].ToString("F" + 3.ToString()) + linefeed;
                            else if (!printerflag && printerflag2)
                                a += separator + l_erg[0][i].ToString("F" + consts[i].Decimals.ToString()) + linefeed;
                            else if (!printerflag)
                                a += separator + l_erg[0][i].ToString("F" + consts[i].Decimals.ToString()) + " "+consts[i].Unit+linefeed;
                            else if (printerflag && consts[i].Display)
                                a += consts[i].Name + ":" + separator + l_erg[0][i].ToString("F" + consts[i].Decimals.ToString()) + " " + consts[i].Unit + linefeed;
                        }
                    }
                    else if (value == ofa[14])//gH
                    {
                        for (int i = 0; i < l_erg[0].Length; i++)
                        {
                            // Distances always use HDecimals; the first two branches produce the
                            // same text.
                            if (!printerflag && cm==null)
                                a += separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + linefeed;
                            else if(!printerflag)
                                a += separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + linefeed;
                            else if (printerflag && consts[i].Display)
                                a += consts[i].Name + "-gH:" + separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + linefeed;
                        }
                    }
                    else if (value == ofa[15])//nH
                    {
                        for (int i = 0; i < l_erg[0].Length; i++)
                        {
                            // No nH value is produced here, so file output gets one empty column
                            // per constituent.
                            if (!printerflag) a += separator + linefeed;
                        }
                    }
                    else if (value == ofa[16])//Concentration, gH an nH
                    {
                        for (int i = 0; i < l_erg[0].Length; i++)
                        {
                            if (!printerflag && cm == null)
                            {
                                a += separator + l_erg[0][i].ToString("F" + 3.ToString()) + linefeed;
                                a += separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + linefeed;
                            }
                            else if (!printerflag && printerflag2)
                            {
                                a += separator + l_erg[0][i].ToString("F" + consts[i].Decimals.ToString()) + linefeed;
                                a += separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + linefeed;
                            }
                            else if (!printerflag)
                            {
                                a += separator + l_erg[0][i].ToString("F" + consts[i].Decimals.ToString()) + " " + consts[i].Unit + linefeed;
                                a += separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + linefeed;
                            }
                            else if (printerflag && consts[i].Display)
                            {
                                a += consts[i].Name + ":" + separator + l_erg[0][i].ToString("F" + consts[i].Decimals.ToString()) + " " + consts[i].Unit + linefeed;
                                a += consts[i].Name + "-gH:" + separator + l_H[0][i].ToString("F" + HDecimals.ToString()) + linefeed;
                            }
                            // An empty third column per constituent keeps rows aligned with the
                            // three-column header.
                            if (!printerflag) a += separator + linefeed;
                        }
                    }
                    else if (value == ofa[17])//gH
                    {
                        if (orientation == 2)
                        {
                            // Only the label layout prints H; other layouts leave the column
                            // empty.
                            a += "gH:" + separator + H.ToString("F" + HDecimals.ToString()) + linefeed;
                        }
                        else
                        {
                            a += separator + linefeed;
                        }
                    }
                    else if (value == ofa[18])//nH
                    {
                        if (orientation == 2)
                        {
                            a += "nH:" + separator + linefeed;
                        }
                        else
                        {
                            a += separator + linefeed;
                        }
                    }
                    else if (value == ofa[19])//Page feed
                    {
                        // Form feed character, which starts a new page on printers that honour it.
                        a += "\u000C";
                    }
                    else if (value==ofa[20])//Empty column
                    {
                        if (orientation == 2)
                        {
                            a += separator + linefeed;
                        }
                        else
                        {
                            a += separator + linefeed;
                        }
                    }
                    else if (value == ofa[21])//Line feed
                    {
                        a += "\n";
                    }
                    else if (value.StartsWith(ofa[22]))//String
                    {
                        if (orientation == 2)
                        {
                            // The text after "Fixed string: " (14 characters) is written, so
                            // "Printing - Fixed string: Lot A" gives "Lot A". Both orientations
                            // produce the same text.
                            a += separator + value.Substring(value.IndexOf("Fixed string: ") + 14) + linefeed;
                        }
                        else
                        {
                            a += separator + value.Substring(value.IndexOf("Fixed string: ") + 14) + linefeed;
                        }

                    }
                }
                // Row and line layouts start with a separator that is removed here; in orientation
                // 2 nothing is removed.
                if (orientation!=2) a= a.Substring(separator.Length);

                // The header, empty when none was built, goes first.
                a = s + a;

            }
            catch(Exception e2)
            {
                errormessage += "Output format not appropriate for given sample information. Information from model or sample missing.";
                return a;

            }


            return a;
        }
        /// <summary>
        /// Draws the text that printOut parked in epsonout on the page, one line below the other.
        /// </summary>
        static private void PrintReceiptPage(object sender, PrintPageEventArgs e)
        {
            // A monospaced font gives every character the same width, so spaced text stays aligned
            // on the receipt.
            using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9))
            {
                float y = e.MarginBounds.Top;
                // Lines start at the top margin and move down one font height each. HasMorePages
                // is never set, so all lines go to a single page.
                foreach (string line in epsonout.Split('\n'))
                {
                    // TrimEnd removes the \r of \r\n line ends left after splitting on \n.
                    e.Graphics.DrawString(line.TrimEnd('\r'), font, System.Drawing.Brushes.Black, e.MarginBounds.Left, y);
                    y += font.GetHeight(e.Graphics);
                }
            }
        }
        /// <summary>
        /// Predicts with the index position equal to the start wavelength, so nw1 becomes 0.
        /// </summary>
        public int predict(float[] spect, int wave, float sw, float ew,  string yUnit)
        {
            return predict(spect, wave,  sw,  ew, sw,  yUnit);
        }

        /// <summary>
        /// Validates a single spectrum given as values, point count and axis ends, then runs
        /// checknireqa and calculate. It copies row 0 of the results into results and Ms. Returns
        /// -101 for no points, -102 when the ends are less than 1 apart, -104 when spect is shorter
        /// than wave, checknireqa's or calculate's negative code, or 0. An exception is only
        /// logged, and the code reached so far is returned; that is -1 if the exception came before
        /// checknireqa.
        /// </summary>
        public int predict(float[] spect, int wave, float sw, float ew, float dc, string dyUnit)
        {
            int erno = -1;
            try
            {
                errormessage = "";
                errormessage2 = "";
                if (wave < 1)
                {
                    errormessage = "no of datapoints < 1";
                    errormessage2 = "no of datapoints < 1";
                    Console.Out.WriteLine(errormessage);
                    return -101;
                }
                if (Math.Abs(sw - ew) < 1)
                {
                    errormessage = "distance first wavelength and last wavelength < 1";
                    errormessage2 = "distance first wavelength and last wavelength < 1";
                    Console.Out.WriteLine(errormessage);
                    return -102;
                }
                if (spect.Length < wave)
                {
                    errormessage = "spectrum shorter than no of datappints specified";
                    errormessage2 = "spectrum shorter than no of datappints specified";
                    Console.Out.WriteLine(errormessage);
                    return -104;
                }
                Spectra spcss = new Spectra();
                spcss.nw = wave;
                spcss.sw = sw;
                spcss.ew = ew;
                spcss.ns = 1;
                // Interval from the ends: 1000 to 2500 with 751 points gives 1500 / 750 = 2, and a
                // descending axis gives a negative interval.
                spcss.wi = (ew - sw) / (wave - 1);
                spcss.spect = spect;
                // Index of dc on this grid, truncated toward zero: dc 1050, sw 1000 and wi 2 give
                // 25.
                spcss.nw1 = (int)((dc - spcss.sw) / spcss.wi);
                // calculate reads l_spect, not spect, so the values are copied into its single
                // row.
                spcss.l_spect = new float[1,spcss.nw];
                spcss.yUnit = dyUnit;
                // predict takes no x unit: the spectrum is taken on the calibration's x axis.
                spcss.xUnit = xUnit;
                for (int i = 0; i < spcss.nw; i++)
                {
                    spcss.l_spect[0,i]=spect[i];
                }
                erno = checknireqa(spcss);
                if (erno < 0)
                {
                    errormessage = "wavelength range or units spectrum and model don't match";
                    errormessage2 = "wavelength range or units spectrum and model don't match";
                    Console.Out.WriteLine(errormessage);
                    return erno;
                }
                erno = calculate(spcss);
                if (erno >= 0)
                {
                    results = new float[nc];
                    Ms = new float[nc];
                    for (int i = 0; i < nc; i++)
                    {
                        results[i] = l_erg[0][i];
                        Ms[i] = l_H[0][i];
                    }
                }
                else if (erno < 0)
                {
                    errormessage = "prediction failed";
                    errormessage2 = "prediction failed";
                    Console.Out.WriteLine(errormessage);
                }
            }
            catch (Exception e1)
            {
                Console.Out.WriteLine(e1.Message + "\n" + e1.StackTrace);
            }
            return erno;
        }

        /// <summary>
        /// Interpolates y(x) with a natural cubic spline and evaluates it at each xvalue; x must be
        /// ascending. A tridiagonal system for the quadratic coefficients c is solved with c = 0 at
        /// both ends, and b and d follow from c. Each segment j is m[j] + b[j]h + c[j]h² + d[j]h³
        /// with h = xvalue − x[j]. Points outside [x[0], x[last]] stay 0.
        /// </summary>
        public double[] NaturalCubicSpline(double[] x, double[] y, double[] xvalue)
        {
            int i, j, n;
            double yvalue = 0.0;
            double h = 0.0;

            n = x.Length;
            double[] yout = new double[xvalue.Length];
            double[] m = new double[n + 1];
            double[] b = new double[n + 1];
            double[] c = new double[n + 1];
            double[] d = new double[n + 1];
            double[] hh = new double[n + 1];
            double[] z = new double[n + 1];
            double[] uu = new double[n + 1];
            double[] vv = new double[n + 1];
            double[] ww = new double[n + 1];

            for (i = 0; i < n; i++)
            {
                m[i] = y[i];
            }

            // From here n counts intervals, one less than the points; hh[i] is the width of
            // interval i.
            n--;
            for (i = 0; i < n; i++)
            {
                hh[i] = x[i + 1] - x[i];
            }

            for (i = 1; i < n; i++)
            {
                // Right-hand side: three times the change in slope at knot i, 3·((m[i+1] −
                // m[i])/hh[i] − (m[i] − m[i−1])/hh[i−1]), written over a common denominator.
                z[i] = 3.0 * (m[i + 1] * hh[i - 1] - m[i] * (x[i + 1] - x[i - 1]) + m[i - 1] * hh[i]) / (hh[i] * hh[i - 1]);
            }

            // uu[0] = 1 with zero vv and ww pins c[0] to 0, the natural condition at the first
            // knot.
            uu[0] = 1.0;
            vv[0] = 0.0;
            ww[0] = 0.0;

            // Forward elimination of the tridiagonal system with diagonal 2(hh[i−1] + hh[i]),
            // since x[i+1] − x[i−1] equals hh[i−1] + hh[i]. vv and ww hold the reduced upper
            // diagonal and right-hand side.
            for (i = 1; i < n; i++)
            {
                uu[i] = 2.0 * (x[i + 1] - x[i - 1]) - hh[i - 1] * vv[i - 1];
                vv[i] = hh[i] / uu[i];
                ww[i] = (z[i] - hh[i - 1] * ww[i - 1]) / uu[i];
            }

            // ww[n] and vv[n] are never set in the loop and stay 0, so back substitution gives
            // c[n] = 0, the natural condition at the last knot.
            uu[n + 1] = 1.0;
            ww[n + 1] = 0.0;
            c[n + 1] = 0.0;

            // Back substitution runs from the last knot down; b and d come from the spline's
            // continuity conditions on each interval.
            for (j = 0; j <= n; j++)
            {
                i = n - j;
                c[i] = ww[i] - vv[i] * c[i + 1];
                b[i] = (m[i + 1] - m[i]) / hh[i] - hh[i] * (c[i + 1] + 2.0 * c[i]) / 3.0;
                d[i] = (c[i + 1] - c[i]) / (3.0 * hh[i]);
            }

            // Each target point scans all intervals, so the cost is points × intervals. A point
            // exactly on a knot x[j+1] gets the knot value, and the first knot is covered by the
            // >= test.
            for (int k = 0; k < yout.Length; k++)
            {
                for (j = 0; j < n; j++)
                {
                    if (xvalue[k] >= x[j] && xvalue[k] < x[j + 1])
                    {
                        h = xvalue[k] - x[j];
                        yvalue = m[j] + b[j] * h + c[j] * h * h + d[j] * h * h * h;
                        yout[k] = yvalue;
                    }
                    else if (xvalue[k] == x[j + 1])
                    {
                        yout[k] = m[j + 1];
                    }
                }
            }
            return yout;
        }
    }
}
