/*
 * Loads calibration models of the types PLSModel, MLRModel, LOCALModel, SVMModel, ANNModel,
 * PCAModel and DAModel from XML, gzip or password-protected zip files, checks machine-bound
 * licenses, and flattens each model collection into a PredictionNew object made of per-model
 * parallel arrays. A load starts with ReadModelset or ReadModel(string). These fill the static
 * machine key through getkey, check the DLL license, remember the model directory in modelfilepath
 * and call DeSerializeObject. ReadModel(object) then checks every model's own key with
 * ValidLicense and passes the collection to the matching converter. Failures return null and leave
 * the reason in the static errormessage, while progress text builds up in message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using System.IO.Compression;

using Ionic.Zip; // zipping of models and spectra
using System.ComponentModel;
using Accord.Math;
using System.Management; // for reading machine specific codes
using System.Security.Cryptography; // for encrypting strings
using System.Collections;
using System.Globalization;
using System.Linq;

namespace Alligator
{
    /// <summary>
    /// Every member is static, so the machine key, the model directory and the two message strings
    /// are shared by all callers in the process. Their values carry over from one call to the next.
    /// </summary>
    public class Alligator
    {
        /// <summary>
        /// Printed to the console by getkey before the machine key is read.
        /// </summary>
        public static string version = "1.4.2";
        /// <summary>
        /// Directory part of the last file name given to ReadModelset or ReadModel(string), without
        /// the trailing backslash, or empty when that name had none. LOCALModels2nmdl builds
        /// database paths as modelfilepath + "\\" + name. A model set must therefore be read
        /// through one of those two methods before its local models are converted.
        /// </summary>
        private static string modelfilepath = "";
        /// <summary>
        /// Machine key slots. getkey stores the first processor ID in slot 0 and the C: volume
        /// serial in slot 1, and GetMachineCode overwrites slots 2 and 3 with empty strings. The
        /// DLL license and every model key are compared against slots 0 and 1. Those stay null
        /// until getkey runs, and only ReadModelset and ReadModel(string) call it.
        /// </summary>
        private static string[] key = new string[5];
        /// <summary>
        /// Reason for the last null result. The public readers reset it on entry and ValidLicense
        /// appends to it, so after a failed model check the specific reason follows the model name
        /// that ReadModel(object) puts in front.
        /// </summary>
        public static string errormessage = "";
        /// <summary>
        /// Progress text built up during a read, such as the model kind, "free model" notes and
        /// "models valid". ReadModel(object) resets it on entry, ReadModel(string) resets it after
        /// its license check, and ReadModelset leaves it as it is.
        /// </summary>
        public static string message = "";

        /// <summary>
        /// Fallback credential. When the License string cannot be decrypted or split, a Password
        /// equal to a fixed decrypted constant lets ReadModelset and ReadModel(string) go on
        /// without applying the expiry date.
        /// </summary>
        public static string Password = "abc";
        /// <summary>
        /// Activation string. Once decrypted, it must split at '.' into parts whose first two equal
        /// key[0] and key[1]; otherwise the call is refused or falls back to the Password check.
        /// </summary>
        public static string License = "abc"; // dummy activation key
        /// <summary>
        /// A 32-byte array passed as both the second and the third argument of every SimpleDecrypt
        /// call in this class. The same bytes therefore decrypt the DLL license, the fallback
        /// constant, each model key and the archive password.
        /// </summary>
        static byte[] auth = Enumerable.Repeat((byte)(1 + 48), 32).ToArray();
        public static bool debug = false;
        /// <summary>
        /// Directory copied into PredictionNew.logdir by LOCALModels2nmdl.
        /// </summary>
        public static string log_dir = ".";
        /// <summary>
        /// Copied into PredictionNew.b_DetailedLOCALOutput by LOCALModels2nmdl, so it must be set
        /// before local models are converted to take effect.
        /// </summary>
        public static bool localoutput = false;

        /// <summary>
        /// Fills key[0] and key[1] from WMI. A processor ID that is not exactly 16 characters long,
        /// including the empty one left by a failed query, is replaced by a fixed 16-digit value,
        /// so key[0] always ends up 16 characters long. key[1] stays empty when the volume query
        /// throws a ManagementException.
        /// </summary>
        private static void getkey()
        {
            // The two timestamps, printed before and after the WMI queries, show how long the key
            // lookup took.
            Console.Out.WriteLine("Alligator: " + version);
            Console.Out.WriteLine("getKey: " + DateTime.Now.ToLongTimeString());

            string cpuID = string.Empty;
            try
            {
                // Reads processorID from the Win32_Processor instances. Both catch blocks below
                // leave cpuID empty on any failure, including a missing property whose null Value
                // makes ToString throw.
                ManagementClass mc = new ManagementClass("win32_processor");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if (cpuID == "")
                    {
                        //Get only the first CPU's ID
                        cpuID = mo.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }
            catch (ManagementException)
            {
                /* Do Nothing */
            }
            catch (Exception)
            {
                /* Do Nothing */
            }

            ArrayList list = new ArrayList();

            try
            {
                // Collects every property of every Win32_Processor instance into list, swallowing
                // any exception raised by the query.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                foreach (ManagementObject obj in searcher.Get())
                {
                    foreach (PropertyData data in obj.Properties)
                    {
                        list.Add(data);
                    }
                }
            }
            catch (Exception) { }

            // GetMachineCode parses key[0] as eight two-character hex pairs, so only a
            // 16-character ID is kept. Anything else becomes the fixed 16-digit fallback, which
            // still parses.
            if (cpuID.Length == 16)
            {
                key[0] = cpuID;
            }
            else
            {
                key[0] = "1234567887654321";
            }

            string volumeSerial = string.Empty;
            try
            {
                // Selects logical disk C: by DeviceID. GetMachineCode later reads the first eight
                // characters of its VolumeSerialNumber as four hex byte pairs.
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
                disk.Get();
                // Only ManagementException is caught. Any other exception, such as a null serial
                // value reaching ToString, leaves getkey and reaches the reader that called it.
                volumeSerial = disk["VolumeSerialNumber"].ToString();
            }
            catch (ManagementException)
            {
                /* Do Nothing */
            }

            // key[1] is set even when it is empty. After one complete run both slots are non-null,
            // so the readers' null test skips getkey on every later call.
            key[1] = volumeSerial;

            Console.Out.WriteLine("gotKey: " + DateTime.Now.ToLongTimeString());

        }

        /// <summary>
        /// Reads models-set
        /// </summary>
        /// <param name="modelname"> file-name with extension *.models or *.models-enc, the latter requires authentication with license activation key or Password</param>
        public static ModelSet ReadModelset(string modelname)
        {
            // Clears the previous error before the license checks. message is not touched by this
            // method.
            errormessage = "";
            // Reads the machine key only once per process; later calls reuse the cached slots.
            if (key[0] == null || key[1] == null)
            {
                getkey();
            }

            try
            {
                // DLL license check: License is decrypted and split at '.'. Any exception here is
                // caught below and handled by the Password and expiry fallback instead of
                // rejecting the call. That includes a decryption failure, or a decrypted text with
                // no '.', where ct[1] is out of range.
                string pwd = Encryption.SimpleDecrypt(Alligator.License, Alligator.auth, Alligator.auth, 0);
                string[] ct = pwd.Split('.');
                // A license that decrypts but names another processor ID or volume serial refuses
                // the call outright. The error text carries this machine's code from
                // GetMachineCode.
                if ((ct[0] != Alligator.key[0]) || (ct[1] != Alligator.key[1]))
                {
                    errormessage += "invalid license for DLL, get a correct license for the following machine code: " + GetMachineCode(Alligator.key);
                    return null;
                }
            }
            catch (Exception)
            {
                // Fallback path: unless Password equals the decrypted constant, a fixed expiry
                // date decides the outcome. After it the call returns null; before it a console
                // notice is printed and loading goes on.
                DateTime dtLicenseExpire = DateTime.Parse("2026-01-01");
                if (Alligator.Password != Encryption.SimpleDecrypt("gf6FiYHBKyWXI23HvkYFJX5D8PPeY787jAG6baqmssbFmvtChuinpgc2aEJv9DVDL4G3llh7DUEfKPseHjfEqY==", Alligator.auth, Alligator.auth, 0))
                {
                    if (dtLicenseExpire < DateTime.Now)
                    {
                        errormessage += "license for DLL expired\nget a license for machine code: " + GetMachineCode(Alligator.key);
                        return null;
                    }
                    else
                    {
                        Console.Out.WriteLine("DLL license will expire: " + dtLicenseExpire.ToShortDateString() + "\nYou might get a valid license for machine code: " + GetMachineCode(Alligator.key));
                    }
                }
            }
            // Remembers the directory for LOCALModels2nmdl, which loads spectra files next to the
            // model file. Example: "dir\\set.models" gives "dir", and "set.models" gives an empty
            // string. Only backslashes count as separators.
            if (modelname.Contains("\\"))
            {
                modelfilepath = modelname.Substring(0, modelname.LastIndexOf("\\"));
            }
            else
            {
                modelfilepath = "";
            }
            // Case-insensitive suffix check. DeSerializeObject picks its reader from the same
            // suffix, so ".models-enc" goes through the encrypted zip branch and ".models" is read
            // as plain XML.
            if (modelname.ToLower().EndsWith(".models") || modelname.ToLower().EndsWith(".models-enc"))
            {
                // The new ModelSet only supplies the type for XmlSerializer. DeSerializeObject
                // returns null on any read failure, which is reported just below. Per-model
                // license keys are not checked here; ReadModel(object) checks them when each
                // collection from the set is converted.
                ModelSet modelset = (ModelSet)Alligator.DeSerializeObject(modelname, new ModelSet());
                if (modelset == null)
                {
                    errormessage = "Model file cannot be read: " + modelname;
                    return null;
                }
                return modelset;
            }
            else
            {
                errormessage = "Wrong file format: " + modelname + "\n(required format: *.models, *.models-enc)";
                return null;
            }
        }


        /// <summary>
        /// Converts one deserialized collection, or a single PCAModel, into a PredictionNew by
        /// testing its runtime type in a fixed order. Each branch runs ValidLicense on every model
        /// and returns null at the first failure, with the model name placed in front of the reason
        /// ValidLicense appended. This overload does not call getkey, so key must already be filled
        /// by ReadModelset or ReadModel(string). An object of any other type returns null with
        /// errormessage left empty.
        /// </summary>
        public static PredictionNew ReadModel(object obj)
        {
            errormessage = "";
            message = "";

            #region PLS-Regression
            // PLS branch. ValidLicense receives the model's Ns and Mean, which must match fields 3
            // and 4 of the decrypted key.
            if (obj is ObservableCollection<PLSModel>)
            {
                message += "PLS models ";
                ObservableCollection<PLSModel> mods = obj as ObservableCollection<PLSModel>;
                if (mods == null)
                {
                    errormessage = "general error reading PLS models from modelset ";
                    return null;
                }
                for (int j = 0; j < mods.Count; j++)
                {
                    if (ValidLicense(mods[j].key, mods[j].Ns, mods[j].Mean) < 0)
                    {
                        errormessage = "invalid model license " + mods[j].Name + "\n" + errormessage;
                        return null;
                    }
                }
                message += "PLS models valid ";
                return Models2nmdl(mods);
            }
            #endregion

            #region Multiple linear regression
            // MLR branch: the same per-model key checks as for PLS, then the terms or nrterms are
            // flattened by MLRModels2nmdl.
            if (obj is ObservableCollection<MLRModel>)
            {
                message += "MLR models ";
                ObservableCollection<MLRModel> mlrs = obj as ObservableCollection<MLRModel>;
                if (mlrs == null)
                {
                    errormessage = "general error reading MLR models from modelset ";
                    return null;
                }
                for (int i = 0; i < mlrs.Count; i++)
                {
                    if (ValidLicense(mlrs[i].key, mlrs[i].Ns, mlrs[i].Mean) < 0)
                    {
                        errormessage = "invalid model license " + mlrs[i].Name + "\n" + errormessage;
                        return null;
                    }
                }
                message += "models valid ";
                return Alligator.MLRModels2nmdl(mlrs);
            }
            #endregion

            #region Local Regression

            if (obj is ObservableCollection<LOCALModel>)
            {
                message += "LOCAL models ";
                ObservableCollection<LOCALModel> loc = obj as ObservableCollection<LOCALModel>;
                if (loc == null)
                {
                    errormessage = "general error reading LOCAL models from modelset ";
                    return null;
                }
                for (int i = 0; i < loc.Count; i++)
                {
                    if (ValidLicense(loc[i].key, loc[i].Ns, loc[i].Mean) < 0)
                    {
                        errormessage = "invalid model license " + loc[i].Name + "\n" + errormessage;
                        return null;
                    }
                }
                message += @"models valid " + Environment.NewLine;
                // LOCALModels2nmdl also loads the spectra files each model names, relative to
                // modelfilepath. This branch can therefore still return null with a file error
                // after every license has passed.
                return Alligator.LOCALModels2nmdl(loc);
            }
            #endregion

            #region Support Vector Machine Regression

            if (obj is ObservableCollection<SVMModel>)
            {
                message += "SVM models ";
                ObservableCollection<SVMModel> loc = obj as ObservableCollection<SVMModel>;
                if (loc == null)
                {
                    errormessage = "general error reading SVM models from modelset ";
                    return null;
                }
                for (int i = 0; i < loc.Count; i++)
                {
                    if (ValidLicense(loc[i].key, loc[i].Ns, loc[i].Mean) < 0)
                    {
                        errormessage = "invalid model license " + loc[i].Name + "\n" + errormessage;
                        return null;
                    }
                }
                message += @"models valid" + Environment.NewLine;
                // SVMModels2nmdl keeps the trained machine of each model and copies only the first
                // preprocessing stage.
                return Alligator.SVMModels2nmdl(loc);
            }

            #endregion

            #region Artifical Neural Network Regression

            if (obj is ObservableCollection<ANNModel>)
            {
                message += "ANN models ";
                ObservableCollection<ANNModel> ann = obj as ObservableCollection<ANNModel>;
                if (ann == null)
                {
                    errormessage = "general error reading ANN models from modelset ";
                    return null;
                }
                for (int i = 0; i < ann.Count; i++)
                {
                    if (ValidLicense(ann[i].key, ann[i].Ns, ann[i].Mean) < 0)
                    {
                        errormessage = "invalid model license " + ann[i].Name + "\n" + errormessage;
                        return null;
                    }
                }
                message += @"models valid" + Environment.NewLine;
                // ANNModels2nmdl keeps each model's network object together with its Minx and Maxx
                // arrays.
                return Alligator.ANNModels2nmdl(ann);
            }

            #endregion

            #region PCA

            // PCAModel has no scalar Mean, so the first element of XMean, cast to float, is passed
            // as the mean that field 4 of the key must match.
            if (obj is ObservableCollection<PCAModel>)
            {
                message += "PCA models ";
                ObservableCollection<PCAModel> pca = obj as ObservableCollection<PCAModel>;
                if (pca == null)
                {
                    errormessage = "general error reading PCA models from modelset ";
                    return null;
                }
                for (int i = 0; i < pca.Count; i++)
                {
                    if (ValidLicense(pca[i].key, pca[i].Ns, (float)pca[i].XMean[0]) < 0)
                    {
                        errormessage = "invalid model license " + pca[i].Name + "\n" + errormessage;
                        return null;
                    }
                }
                message += @"models valid" + Environment.NewLine;
                // Only pca[0] is converted, because PCAModel2nmdl builds a single-model result.
                // Every model's key has still been checked, and the notice goes to both the
                // console and message.
                if (pca.Count > 1)
                {
                    Console.Out.WriteLine("There are more than one PCA model in the models set" + Environment.NewLine + "Please call them individually ReadModel(PCAmodel)" + Environment.NewLine);
                    message += "There are more than one PCA model in the models set" + Environment.NewLine + "Please call them individually ReadModel(PCAmodel)" + Environment.NewLine;
                }
                return Alligator.PCAModel2nmdl(pca[0]);
            }

            #endregion

            #region DA

            if (obj is ObservableCollection<DAModel>)
            {
                message += "DA models ";
                ObservableCollection<DAModel> da = obj as ObservableCollection<DAModel>;
                if (da == null)
                {
                    errormessage = "general error reading DA models from modelset ";
                    return null;
                }
                for (int i = 0; i < da.Count; i++)
                {
                    // DA models are checked like PCA models, with XMean[0] standing for the mean.
                    if (ValidLicense(da[i].key, da[i].Ns, (float)da[i].XMean[0]) < 0)
                    {
                        errormessage = "invalid model license " + da[i].Name + "\n" + errormessage;
                        return null;
                    }
                }
                message += @"models valid" + Environment.NewLine;
                return Alligator.DAModels2nmdl(da);
            }

            #endregion

            #region Individual PCA

            // A lone PCAModel, as the notice above suggests for sets holding several PCA models.
            // It is tested after all the collection types.
            if (obj is PCAModel)
            {
                Console.Out.WriteLine("");
                message += "PCA model ";
                PCAModel pca = obj as PCAModel;
                if (pca == null)
                {
                    errormessage = "general error reading PCA model from modelset ";
                    return null;
                }

                if (ValidLicense(pca.key, pca.Ns, (float)pca.XMean[0]) < 0)
                {
                    errormessage = "invalid model license " + pca.Name + "\n" + errormessage;
                    return null;
                }
                message += @"model valid" + Environment.NewLine;
                return Alligator.PCAModel2nmdl(pca);

            }

            #endregion

            return null;
        }

        /// <summary>
        /// Reads a PLS or MLR model collection directly from a file chosen by extension. It runs
        /// the same DLL license check as ReadModelset, but its error texts leave out the machine
        /// code. Each model's key is then checked with ValidLicense before conversion.
        /// </summary>
        public static PredictionNew ReadModel(string modelname)
        {
            errormessage = "";
            if (key[0] == null || key[1] == null)
            {
                getkey();
            }

            try
            {
                string pwd = Encryption.SimpleDecrypt(Alligator.License, Alligator.auth, Alligator.auth, 0);
                string[] ct = pwd.Split('.');
                // A decrypted license naming another machine returns null here without the machine
                // code that ReadModelset adds.
                if ((ct[0] != Alligator.key[0]) || (ct[1] != Alligator.key[1]))
                {
                    errormessage += "invalid license for DLL";
                    return null;
                }
            }
            catch (Exception)
            {
                DateTime dtLicenseExpire = DateTime.Parse("2026-01-01");
                if (Alligator.Password != Encryption.SimpleDecrypt("gf6FiYHBKyWXI23HvkYFJX5D8PPeY787jAG6baqmssbFmvtChuinpgc2aEJv9DVDL4G3llh7DUEfKPseHjfEqY==", Alligator.auth, Alligator.auth, 0))
                {
                    if (dtLicenseExpire < DateTime.Now)
                    {
                        errormessage += "license for DLL expired ";
                        return null;
                    }
                    else
                    {
                        Console.Out.WriteLine("DLL license will expire: " + dtLicenseExpire.ToShortDateString());
                    }
                }
            }
            // message is cleared only after the license check, so the model-kind notes start fresh
            // for this file.
            message = "";
            if (modelname.Contains("\\"))
            {
                modelfilepath = modelname.Substring(0, modelname.LastIndexOf("\\"));
            }
            else
            {
                modelfilepath = "";
            }
            // Both the plain and the "-enc" variant are accepted. DeSerializeObject reads the
            // "-enc" file from its encrypted zip and the plain one as XML.
            if (modelname.ToLower().EndsWith(".plsmodels") || modelname.ToLower().EndsWith(".plsmodels-enc"))
            {
                message += "PLS models ";
                ObservableCollection<PLSModel> p_models = (ObservableCollection<PLSModel>)Alligator.DeSerializeObject
                    (modelname, new ObservableCollection<PLSModel>());
                if (p_models == null)
                {
                    errormessage = "Model file cannot be read: " + modelname;
                    return null;
                }
                for (int i = 0; i < p_models.Count; i++)
                {
                    if (ValidLicense(p_models[i].key, p_models[i].Ns, p_models[i].Mean) < 0)
                    {
                        // Unlike ReadModel(object), errormessage is assigned here rather than
                        // prefixed, so the reason ValidLicense appended is replaced by the model
                        // name.
                        errormessage = "invalid model license " + p_models[i].Name + "\n";
                        return null;
                    }
                }
                message += "models valid\n";
                return Alligator.Models2nmdl(p_models);
            }
            if (modelname.ToLower().EndsWith(".mlrmodels") || modelname.ToLower().EndsWith(".mlrmodels-enc"))
            {
                message += "MLR models ";
                ObservableCollection<MLRModel> m_models = (ObservableCollection<MLRModel>)Alligator.DeSerializeObject
                    (modelname, new ObservableCollection<MLRModel>());
                if (m_models == null)
                {
                    errormessage = "Model file cannot be read: " + modelname;
                    return null;
                }

                for (int i = 0; i < m_models.Count; i++)
                {
                    if (ValidLicense(m_models[i].key, m_models[i].Ns, m_models[i].Mean) < 0)
                    {
                        errormessage = "invalid model license " + m_models[i].Name + "\n";
                        return null;
                    }
                }
                message += "models valid\n";
                return Alligator.MLRModels2nmdl(m_models);
            }
            // Every other extension is rejected with the list of accepted suffixes, including the
            // collection kinds that only ReadModel(object) converts.
            errormessage = "Wrong file format: " + modelname + "\n(required format: *.plsmodels, *.plsmodels-enc, *.mlrmodels, *.mlrmodels-enc)";
            return null;
        }

        /// <summary>
        /// Checks one model's protection key against this machine and the model itself. The key
        /// decrypts to at least five '.'-separated fields: processor IDs, volume serials, an expiry
        /// timestamp, Ns and the mean. The method returns 0 when every test passes and -1
        /// otherwise, appending the reason to errormessage. Any exception inside the try, whether
        /// from decryption, parsing or indexing, becomes "general error".
        /// </summary>
        private static int ValidLicense(string inkey, int Ns, float Mean)
        {
            // Keys shorter than five characters are refused before decryption. This test sits
            // outside the try, so a null inkey throws to the caller instead of returning -1.
            if (inkey.Length < 5) {
                errormessage += "calibration model: invalid or missing protection key";
                return -1; 
            }
            try
            {
                string pwd = Encryption.SimpleDecrypt(inkey, Alligator.auth, Alligator.auth, 0);
                string[] lic = pwd.Split('.');
                // Fewer than five fields cannot hold the expiry, Ns and mean, so the key is
                // refused.
                if (lic.Length < 5) {
                    errormessage += "calibration model: missing protection key ";
                    return -1;
                }
                // Free models skip the machine match but still go through the expiry, Ns and mean
                // tests below. Two empty first fields also count as free, for example a key whose
                // decrypted text starts with "..".
                if (lic[0] == "free model" || (lic[0] == "" && lic[1] == ""))
                {
                    message += "free model ";
                }
                else if (lic[0].Contains(";"))
                {
                    // Multi-machine key: fields 0 and 1 hold ';'-separated lists that are paired
                    // by position. Example: "A;B" and "X;Y" accept the machines A.X and B.Y but
                    // not A.Y. If field 1 has fewer entries than field 0, the indexing fails and
                    // the catch reports a general error.
                    bool validkey = false;
                    string[] lic0 = lic[0].Split(';');
                    string[] lic1 = lic[1].Split(';');
                    for (int l = 0; l < lic0.Length; l++)
                    {
                        if ((key[0] + "." + key[1] == (lic0[l] + "." + lic1[l]))) { validkey = true; }
                    }
                    if (!validkey)
                    {
                        errormessage += "calibration model: invalid license for this PC";
                        return -1;
                    }
                }
                else if (lic[0] != key[0] || lic[1] != key[1])
                {
                    // Single-machine key: fields 0 and 1 must equal key[0] and key[1] exactly,
                    // including letter case.
                    errormessage += "calibration model: invalid license for this PC ";
                    return -1;
                }

                // The expiry is parsed with a fixed format and the invariant culture, so it reads
                // the same under any system locale. A timestamp that does not fit the format
                // throws and ends in the general error.
                string format = "yyyyMMdd-HHmmss";
                CultureInfo culture = CultureInfo.InvariantCulture;
                // The expiry is compared with local time; once it is in the past, the model is
                // refused as outdated.
                if (DateTime.ParseExact(lic[2], format, culture) < DateTime.Now)
                {
                    errormessage += "calibration model: license outdated ";
                    return -1;
                }
                // Field 3 must parse as a short equal to the model's Ns, so a key taken from a
                // model with another Ns fails.
                if (short.Parse(lic[3]) != Ns)
                {
                    errormessage += "calibration model: broken license ";
                    return -1;
                }
                // Field 4 may differ from the model's Mean by at most 1.1. A field of 12 passes
                // with a mean of 12.9 (difference 0.9) and fails with 13.2 (difference 1.2).
                // Because the key is split at every '.', a number written with a '.' decimal point
                // reaches this field as its integer part only. float.Parse reads the field in the
                // current culture.
                if (System.Math.Abs(float.Parse(lic[4]) - Mean) > 1.1)
                {
                    errormessage += "calibration model: broken license ";
                    return -1;
                }
            }
            catch
            {
                // Parsing, indexing and decryption errors all end here with the same text, so the
                // exact cause is not kept.
                errormessage += "calibration model: general error ";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Builds the code shown in license errors. It takes eight bytes from the 16 hex characters
        /// of key[0] and four from the first eight characters of key[1], giving 12 bytes and a
        /// 16-character Base64 string. It writes empty strings into slots 2 and 3 of the array it
        /// is given, which at every call here is the shared static key. Non-hex characters, or a
        /// key[1] shorter than eight characters, make it throw.
        /// </summary>
        private static string GetMachineCode(string[] key)
        {
            key[2] = "";
            key[3] = "";
            string licensecode = string.Join(".", key);
            byte[] machCode = new byte[12];
            for (int i = 0; i < 8; i++)
            {
                // Example: a key[0] starting with "0A1F" yields the bytes 0x0A and 0x1F in the
                // first two slots.
                machCode[i] = Convert.ToByte(key[0].Substring(i * 2, 2), 16);
            }
            for (int i = 0; i < 4; i++)
            {
                machCode[i + 8] = Convert.ToByte(key[1].Substring(i * 2, 2), 16);
            }
            return Convert.ToBase64String(machCode);
        }


        #region main methods
        /// <summary>
        /// Flattens PLS models into a PredictionNew. Each per-model array is sized to the model
        /// count, and each model fills its own index i. A model with Eqa_nw above zero gets its
        /// full preprocessing and factor data. One with Eqa_nw of zero carries only its wavelength
        /// grid and Description, with fact and factor set to 1.
        /// </summary>
        public static PredictionNew Models2nmdl(ObservableCollection<PLSModel> plsmodels)
        {
            PredictionNew nmdl = new PredictionNew();
            message += "PLS models read: ";
            nmdl.nc = plsmodels.Count;
            nmdl.nw = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];
            nmdl.unit = new string[nmdl.nc];
            nmdl.eqaformular = new string[nmdl.nc];
            nmdl.eqa_ns = new int[nmdl.nc];
            nmdl.eqa_nw = new int[nmdl.nc];
            nmdl.scatt = new int[nmdl.nc];
            nmdl.scatt2 = new int[nmdl.nc];
            nmdl.signal = new int[nmdl.nc];
            nmdl.signal2 = new int[nmdl.nc];
            nmdl.fact = new int[nmdl.nc];
            nmdl.factor = new int[nmdl.nc];
            nmdl.cvg = new int[nmdl.nc];
            // Five derivative settings per model. The copy below reads Der[0] to Der[4] directly,
            // so Der must hold at least five entries, while a null Der2 leaves its row at zero.
            nmdl.der = new int[nmdl.nc, 5];
            nmdl.der2 = new int[nmdl.nc, 5];
            nmdl.mscmean = new float[nmdl.nc][];
            nmdl.emscmean = new float[nmdl.nc][];
            nmdl.V = new float[nmdl.nc][][];
            nmdl.mscmean2 = new float[nmdl.nc][];
            nmdl.emscmean2 = new float[nmdl.nc][];
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.oi = new char[nmdl.nc][];
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.eqa_mean = new float[nmdl.nc];
            nmdl.eqa_sd = new float[nmdl.nc];
            nmdl.eqa_sec = new float[nmdl.nc][];
            nmdl.eqa_r2 = new float[nmdl.nc][];
            nmdl.eqa_secv = new float[nmdl.nc][];
            nmdl.b0 = new float[nmdl.nc][];
            nmdl.bs = new float[nmdl.nc][][];
            nmdl.weights = new float[nmdl.nc][][];
            nmdl.loadings = new float[nmdl.nc][][];
            nmdl.calsamples = new string[nmdl.nc][];
            nmdl.cscores = new float[nmdl.nc][][];
            nmdl.pls1mean = new float[nmdl.nc][];
            nmdl.r = new float[nmdl.nc][];
            nmdl.bias = new float[nmdl.nc];
            nmdl.slope = new float[nmdl.nc];
            nmdl.YMin = new float[nmdl.nc];
            nmdl.YMax = new float[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            nmdl.logValue = new bool[nmdl.nc];
            nmdl.transx = new float[nmdl.nc];
            nmdl.Alligator_version = new string[nmdl.nc];
            for (int i = 0; i < plsmodels.Count; i++)
            {
                // Name, units, bias and slope adjustments, Min/Max range and version are copied
                // for every model, including those without calibration data.
                message += "PLS model " + plsmodels.ElementAt(i).Name + " ";
                nmdl.nameeqa[i] = plsmodels.ElementAt<PLSModel>(i).Name;
                nmdl.unit[i] = plsmodels.ElementAt<PLSModel>(i).Unit;
                nmdl.eqa_nw[i] = plsmodels.ElementAt<PLSModel>(i).Eqa_nw;
                nmdl.mn[i] = plsmodels.ElementAt<PLSModel>(i).Mn;
                nmdl.bias[i] = (float)plsmodels.ElementAt<PLSModel>(i).Bias_adjustment;
                nmdl.slope[i] = (float)plsmodels.ElementAt<PLSModel>(i).Slope_adjustment;
                nmdl.YMin[i] = plsmodels.ElementAt<PLSModel>(i).Min;
                nmdl.YMax[i] = plsmodels.ElementAt<PLSModel>(i).Max;
                nmdl.xUnit[i] = plsmodels.ElementAt<PLSModel>(i).xUnit;
                nmdl.yUnit[i] = plsmodels.ElementAt<PLSModel>(i).yUnit;
                nmdl.logValue[i] = plsmodels[i].LogValue;
                nmdl.transx[i] = plsmodels[i].TransformX;
                nmdl.Alligator_version[i] = plsmodels[i].Alligator_version;
                // An Eqa_nw above zero marks a model with calibration coefficients. The per-factor
                // arrays are sized by the factor count, the grid arrays by Nw and the coefficient
                // arrays by Eqa_nw.
                if (nmdl.eqa_nw[i] > 0)
                {
                    nmdl.bs[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count][];
                    nmdl.weights[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count][];
                    nmdl.loadings[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count][];
                    nmdl.cscores[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count][];
                    nmdl.eqa_sec[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count];
                    nmdl.eqa_secv[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count];
                    nmdl.eqa_r2[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count];
                    nmdl.b0[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count];
                    nmdl.r[i] = new float[plsmodels.ElementAt<PLSModel>(i).factors.Count];
                    nmdl.mscmean[i] = new float[plsmodels.ElementAt<PLSModel>(i).Nw];
                    nmdl.emscmean[i] = new float[plsmodels.ElementAt<PLSModel>(i).Nw];
                    nmdl.pls1mean[i] = new float[plsmodels.ElementAt<PLSModel>(i).Eqa_nw];
                    // oi gets one char per grid point. Only points whose Oi entry is 1 are set to
                    // '1' below; the rest keep the default '\0'.
                    nmdl.oi[i] = new char[plsmodels.ElementAt<PLSModel>(i).Nw];
                    nmdl.sw[i] = plsmodels.ElementAt<PLSModel>(i).Sw;
                    nmdl.ew[i] = plsmodels.ElementAt<PLSModel>(i).Ew;
                    nmdl.nw[i] = plsmodels.ElementAt<PLSModel>(i).Nw;
                    // nw1 takes Dc. Serie2spc treats a Dc above zero as the index where a second
                    // spectral segment begins.
                    nmdl.nw1[i] = plsmodels.ElementAt<PLSModel>(i).Dc;
                    nmdl.mn[i] = plsmodels.ElementAt<PLSModel>(i).Mn;
                    nmdl.nameeqa[i] = plsmodels.ElementAt<PLSModel>(i).Name;
                    nmdl.eqa_ns[i] = plsmodels.ElementAt<PLSModel>(i).Ns;
                    nmdl.eqa_mean[i] = plsmodels.ElementAt<PLSModel>(i).Mean;
                    nmdl.eqa_sd[i] = plsmodels.ElementAt<PLSModel>(i).Sd;
                    nmdl.factor[i] = plsmodels.ElementAt<PLSModel>(i).Factor;
                    nmdl.cvg[i] = plsmodels.ElementAt<PLSModel>(i).Cvg;
                    nmdl.eqa_nw[i] = plsmodels.ElementAt<PLSModel>(i).Eqa_nw;
                    nmdl.scatt[i] = plsmodels.ElementAt<PLSModel>(i).Scatter;
                    nmdl.scatt2[i] = plsmodels.ElementAt<PLSModel>(i).Scatter2;
                    nmdl.ww[i] = plsmodels.ElementAt<PLSModel>(i).ScatterWW;
                    nmdl.ww2[i] = plsmodels.ElementAt<PLSModel>(i).Scatter2WW;
                    nmdl.signal[i] = plsmodels.ElementAt<PLSModel>(i).Signal;
                    nmdl.signal2[i] = plsmodels.ElementAt<PLSModel>(i).Signal2;
                    // fact holds the number of factors stored, while factor keeps the model's own
                    // Factor value.
                    nmdl.fact[i] = plsmodels.ElementAt<PLSModel>(i).factors.Count;
                    for (int k = 0; k < 5; k++)
                    {
                        nmdl.der[i, k] = plsmodels.ElementAt<PLSModel>(i).Der[k];
                    }
                    if (plsmodels.ElementAt<PLSModel>(i).Der2 != null)
                    {
                        for (int k = 0; k < 5; k++)
                        {
                            nmdl.der2[i, k] = plsmodels.ElementAt<PLSModel>(i).Der2[k];
                        }
                    }
                    // Scatter correction reference: a model written with Mscmean uses it,
                    // otherwise row 0 of ScatterCorrection is taken. The EMSC variants also need
                    // Emscmean, or row 1. The arrays are assigned by reference and replace the
                    // empty ones allocated above.
                    if (nmdl.scatt[i] == (int)ScatterType.MSC)
                    {
                        if (plsmodels.ElementAt<PLSModel>(i).Mscmean != null)
                        {
                            nmdl.mscmean[i] = plsmodels.ElementAt<PLSModel>(i).Mscmean;
                        }
                        else
                        {
                            nmdl.mscmean[i] = plsmodels.ElementAt<PLSModel>(i).ScatterCorrection[0];
                        }
                    }
                    if (nmdl.scatt[i] == (int)ScatterType.EMSC || nmdl.scatt[i] == (int)ScatterType.EMSCw)
                    {
                        if (plsmodels.ElementAt<PLSModel>(i).Mscmean != null)
                        {
                            nmdl.mscmean[i] = plsmodels.ElementAt<PLSModel>(i).Mscmean;
                            nmdl.emscmean[i] = plsmodels.ElementAt<PLSModel>(i).Emscmean;
                        }
                        else
                        {
                            nmdl.mscmean[i] = plsmodels.ElementAt<PLSModel>(i).ScatterCorrection[0];
                            nmdl.emscmean[i] = plsmodels.ElementAt<PLSModel>(i).ScatterCorrection[1];
                        }
                    }
                    // The same choice for the second preprocessing stage, using Mscmean2 and
                    // ScatterCorrection2.
                    if (nmdl.scatt2[i] == (int)ScatterType.MSC)
                    {
                        if (plsmodels.ElementAt<PLSModel>(i).Mscmean2 != null)
                        {
                            nmdl.mscmean2[i] = plsmodels.ElementAt<PLSModel>(i).Mscmean2;
                        }
                        else
                        {
                            nmdl.mscmean2[i] = plsmodels.ElementAt<PLSModel>(i).ScatterCorrection2[0];
                        }
                    }
                    if (nmdl.scatt2[i] == (int)ScatterType.EMSC || nmdl.scatt2[i] == (int)ScatterType.EMSCw)
                    {
                        if (plsmodels.ElementAt<PLSModel>(i).Mscmean2 != null)
                        {
                            nmdl.mscmean2[i] = plsmodels.ElementAt<PLSModel>(i).Mscmean2;
                            nmdl.emscmean2[i] = plsmodels.ElementAt<PLSModel>(i).Emscmean2;
                        }
                        else
                        {
                            nmdl.mscmean2[i] = plsmodels.ElementAt<PLSModel>(i).ScatterCorrection2[0];
                            nmdl.emscmean2[i] = plsmodels.ElementAt<PLSModel>(i).ScatterCorrection2[1];
                        }
                    }
                    // For SNV, the rows of SignalCorrection are copied into V[i]. V keeps one
                    // table per model, so when the second stage is SNV as well, its rows replace
                    // the first stage's.
                    if (nmdl.signal[i] == (int)SignalType.SNV)
                    {
                        nmdl.V[i] = new float[plsmodels[i].SignalCorrection.GetLength(0)][];
                        for (int k = 0; k < plsmodels.ElementAt<PLSModel>(i).SignalCorrection.GetLength(0); k++)
                        {
                            nmdl.V[i][k] = plsmodels.ElementAt<PLSModel>(i).SignalCorrection[k];
                        }
                    }
                    if (nmdl.signal2[i] == (int)SignalType.SNV)
                    {
                        nmdl.V[i] = new float[plsmodels[i].SignalCorrection2.GetLength(0)][];
                        for (int k = 0; k < plsmodels.ElementAt<PLSModel>(i).SignalCorrection2.GetLength(0); k++)
                        {
                            nmdl.V[i][k] = plsmodels.ElementAt<PLSModel>(i).SignalCorrection2[k];
                        }
                    }
                    for (int k = 0; k < nmdl.nw[i]; k++)
                    {
                        if (plsmodels.ElementAt<PLSModel>(i).Oi[k] == 1) { nmdl.oi[i][k] = '1'; }
                    }
                    // Per factor, B, Weights and Loadings are read for Eqa_nw points, and the
                    // scores for as many entries as that factor's Scores array has. Sec, Rmsecv
                    // and R2 are kept separately for each factor.
                    for (int k = 0; k < plsmodels.ElementAt<PLSModel>(i).factors.Count; k++)
                    {
                        nmdl.bs[i][k] = new float[plsmodels.ElementAt<PLSModel>(i).Eqa_nw];
                        nmdl.weights[i][k] = new float[plsmodels.ElementAt<PLSModel>(i).Eqa_nw];
                        nmdl.loadings[i][k] = new float[plsmodels.ElementAt<PLSModel>(i).Eqa_nw];
                        nmdl.cscores[i][k] = new float[plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).Scores.Length];
                        nmdl.eqa_sec[i][k] = plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).Sec;
                        nmdl.eqa_secv[i][k] = plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).Rmsecv;
                        nmdl.eqa_r2[i][k] = plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).R2;
                        nmdl.b0[i][k] = plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).B0;
                        for (int j = 0; j < nmdl.eqa_nw[i]; j++)
                        {
                            nmdl.bs[i][k][j] = plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).B[j];
                            nmdl.weights[i][k][j] = (float)plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).Weights[j];
                            nmdl.loadings[i][k][j] = (float)plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).Loadings[j];
                            nmdl.pls1mean[i][j] = (float)plsmodels.ElementAt<PLSModel>(i).XMean[j];
                        }
                        for (int j = 0; j < plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).Scores.Length; j++)
                        {
                            nmdl.cscores[i][k][j] = (float)plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).Scores[j];
                        }
                        // r stores the reciprocal of PLSSS, computed in double and cast to float.
                        // For example, a PLSSS of 4 gives 0.25, and a zero PLSSS gives infinity
                        // rather than an exception.
                        nmdl.r[i][k] = (float)(1.0 / plsmodels.ElementAt<PLSModel>(i).factors.ElementAt<PLSFactor>(k).PLSSS);
                    }
                }
                else
                {
                    // no calibration model; the set's grid is handed on for the spectrum checks
                    nmdl.sw[i] = plsmodels.ElementAt<PLSModel>(i).Sw;
                    nmdl.ew[i] = plsmodels.ElementAt<PLSModel>(i).Ew;
                    nmdl.nw[i] = plsmodels.ElementAt<PLSModel>(i).Nw;
                    nmdl.eqaformular[i] = plsmodels.ElementAt<PLSModel>(i).Description;
                    // A model without calibration still reports one factor, so fact and factor are
                    // not zero for it.
                    nmdl.fact[i] = 1;
                    nmdl.factor[i] = 1;
                }
            }
            message += "PLS models read\n";
            return nmdl;
        }

        /// <summary>
        /// Flattens MLR models. A model uses either terms, single grid points each with
        /// coefficient, mean and Sd, or, when terms is empty, nrterms, each with Nom and Denom
        /// point, derivative, gap and smooth values. nr[i] records which kind was copied. The
        /// intercept, Sec and R2c go into one-element arrays, and eqa_secv is set to 0.
        /// </summary>
        public static PredictionNew MLRModels2nmdl(ObservableCollection<MLRModel> mlrmodels)
        {
            PredictionNew nmdl = new PredictionNew();
            message += "MLR models read: ";
            nmdl.nc = mlrmodels.Count;
            nmdl.nw = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];
            nmdl.unit = new string[nmdl.nc];
            nmdl.eqa_ns = new int[nmdl.nc];
            nmdl.eqa_nw = new int[nmdl.nc];
            nmdl.eqa_mean = new float[nmdl.nc];
            nmdl.eqa_sd = new float[nmdl.nc];
            nmdl.eqa_sec = new float[nmdl.nc][];
            nmdl.eqa_r2 = new float[nmdl.nc][];
            nmdl.eqa_secv = new float[nmdl.nc][];
            nmdl.scatt = new int[nmdl.nc];
            nmdl.scatt2 = new int[nmdl.nc];
            nmdl.signal = new int[nmdl.nc];
            nmdl.signal2 = new int[nmdl.nc];
            nmdl.der = new int[nmdl.nc, 5];
            nmdl.mscmean = new float[nmdl.nc][];
            nmdl.emscmean = new float[nmdl.nc][];
            nmdl.der2 = new int[nmdl.nc, 5];
            nmdl.mscmean2 = new float[nmdl.nc][];
            nmdl.emscmean2 = new float[nmdl.nc][];
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.rf = new int[nmdl.nc];
            nmdl.fact = new int[nmdl.nc];
            nmdl.factor = new int[nmdl.nc];
            nmdl.nr = new bool[nmdl.nc];
            nmdl.b0 = new float[nmdl.nc][];
            nmdl.bs = new float[nmdl.nc][][];
            nmdl.XMean = new float[nmdl.nc][];
            nmdl.XSd = new float[nmdl.nc][];
            nmdl.dp = new int[nmdl.nc][];
            nmdl.dndp = new int[nmdl.nc][];
            nmdl.nder = new int[nmdl.nc][];
            nmdl.dnder = new int[nmdl.nc][];
            nmdl.ngap = new int[nmdl.nc][];
            nmdl.dngap = new int[nmdl.nc][];
            nmdl.nsm = new int[nmdl.nc][];
            nmdl.dnsm = new int[nmdl.nc][];
            nmdl.logValue = new bool[nmdl.nc];
            nmdl.transx = new float[nmdl.nc];
            nmdl.bias = new float[nmdl.nc];
            nmdl.slope = new float[nmdl.nc];
            nmdl.YMin = new float[nmdl.nc];
            nmdl.YMax = new float[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            for (int i = 0; i < mlrmodels.Count; i++)
            {
                message += "MLR model " + mlrmodels.ElementAt(i).Name + "\n";
                if (mlrmodels.ElementAt(i).LogValue)
                {
                    nmdl.logValue[i] = true;
                }
                else { nmdl.logValue[i] = false; }
                nmdl.transx[i] = mlrmodels[i].TransformX;
                // terms takes precedence over nrterms. A model with neither leaves bs[i] and dp[i]
                // null and fact[i] at zero.
                if (mlrmodels.ElementAt(i).terms.Count > 0)
                {
                    nmdl.bs[i] = new float[mlrmodels.ElementAt(i).terms.Count][];
                    nmdl.dp[i] = new int[mlrmodels.ElementAt(i).terms.Count];
                    nmdl.XMean[i] = new float[mlrmodels.ElementAt(i).terms.Count];
                    nmdl.XSd[i] = new float[mlrmodels.ElementAt(i).terms.Count];
                    nmdl.fact[i] = mlrmodels.ElementAt(i).terms.Count;
                    nmdl.factor[i] = 1;
                }
                else if (mlrmodels.ElementAt(i).nrterms.Count > 0)
                {
                    nmdl.bs[i] = new float[mlrmodels.ElementAt(i).nrterms.Count][];
                    nmdl.dp[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.dndp[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.nder[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.dnder[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.ngap[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.dngap[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.nsm[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.dnsm[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    nmdl.fact[i] = mlrmodels.ElementAt(i).nrterms.Count;
                }
                nmdl.eqa_ns[i] = mlrmodels[i].Ns;
                nmdl.b0[i] = new float[1];
                nmdl.eqa_sec[i] = new float[1];
                nmdl.eqa_r2[i] = new float[1];
                nmdl.eqa_secv[i] = new float[1];
                nmdl.rf[i] = mlrmodels.ElementAt(i).Rf;
                nmdl.sw[i] = mlrmodels.ElementAt(i).Sw;
                nmdl.ew[i] = mlrmodels.ElementAt(i).Ew;
                nmdl.nw[i] = mlrmodels.ElementAt(i).Nw;
                nmdl.nw1[i] = mlrmodels.ElementAt(i).Dc;
                nmdl.mn[i] = mlrmodels.ElementAt(i).Mn;
                if (nmdl.mn[i] == null) { nmdl.mn[i] = ""; }
                nmdl.rf[i] = mlrmodels.ElementAt(i).Rf;
                nmdl.bias[i] = (float)mlrmodels.ElementAt(i).Bias_adjustment;
                nmdl.slope[i] = (float)mlrmodels.ElementAt(i).Slope_adjustment;
                nmdl.YMin[i] = mlrmodels.ElementAt(i).Min;
                nmdl.YMax[i] = mlrmodels.ElementAt(i).Max;
                nmdl.nameeqa[i] = mlrmodels.ElementAt(i).Name;
                nmdl.unit[i] = mlrmodels.ElementAt(i).Unit;
                nmdl.eqa_nw[i] = mlrmodels.ElementAt(i).Eqa_nw;
                nmdl.eqa_mean[i] = mlrmodels.ElementAt(i).Mean;
                nmdl.eqa_sd[i] = mlrmodels.ElementAt(i).Sd;
                nmdl.scatt[i] = mlrmodels.ElementAt(i).Scatter;
                nmdl.scatt2[i] = mlrmodels.ElementAt(i).Scatter2;
                nmdl.ww[i] = mlrmodels.ElementAt(i).ScatterWW;
                nmdl.ww2[i] = mlrmodels.ElementAt(i).Scatter2WW;
                nmdl.signal[i] = mlrmodels.ElementAt(i).Signal;
                nmdl.signal2[i] = mlrmodels.ElementAt(i).Signal2;
                nmdl.xUnit[i] = mlrmodels.ElementAt(i).xUnit;
                nmdl.yUnit[i] = mlrmodels.ElementAt(i).yUnit;
                for (int k = 0; k < 5; k++)
                {
                    nmdl.der[i, k] = mlrmodels.ElementAt(i).Der[k];
                }
                if (mlrmodels.ElementAt(i).Der2 != null)
                {
                    for (int k = 0; k < 5; k++)
                    {
                        nmdl.der2[i, k] = mlrmodels.ElementAt(i).Der2[k];
                    }
                }
                if (nmdl.scatt[i] == (int)ScatterType.MSC)
                {
                    if (mlrmodels.ElementAt(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = mlrmodels.ElementAt(i).Mscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = mlrmodels.ElementAt(i).ScatterCorrection[0];
                    }
                }
                if (nmdl.scatt[i] == (int)ScatterType.EMSC || nmdl.scatt[i] == (int)ScatterType.EMSCw)
                {
                    if (mlrmodels.ElementAt(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = mlrmodels.ElementAt(i).Mscmean;
                        nmdl.emscmean[i] = mlrmodels.ElementAt(i).Emscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = mlrmodels.ElementAt(i).ScatterCorrection[0];
                        nmdl.emscmean[i] = mlrmodels.ElementAt(i).ScatterCorrection[1];
                    }
                }
                if (nmdl.scatt2[i] == (int)ScatterType.MSC)
                {
                    if (mlrmodels.ElementAt(i).Mscmean2 != null)
                    {
                        nmdl.mscmean2[i] = mlrmodels.ElementAt(i).Mscmean2;
                    }
                    else
                    {
                        nmdl.mscmean2[i] = mlrmodels.ElementAt(i).ScatterCorrection2[0];
                    }
                }
                if (nmdl.scatt2[i] == (int)ScatterType.EMSC || nmdl.scatt2[i] == (int)ScatterType.EMSCw)
                {
                    if (mlrmodels.ElementAt(i).Mscmean2 != null)
                    {
                        nmdl.mscmean2[i] = mlrmodels.ElementAt(i).Mscmean2;
                        nmdl.emscmean2[i] = mlrmodels.ElementAt(i).Emscmean2;
                    }
                    else
                    {
                        nmdl.mscmean2[i] = mlrmodels.ElementAt(i).ScatterCorrection2[0];
                        nmdl.emscmean2[i] = mlrmodels.ElementAt(i).ScatterCorrection2[1];
                    }
                }
                nmdl.b0[i][0] = (float)mlrmodels.ElementAt(i).B0;
                nmdl.eqa_sec[i][0] = (float)mlrmodels.ElementAt(i).Sec;
                nmdl.eqa_r2[i][0] = (float)mlrmodels.ElementAt(i).R2c;
                nmdl.eqa_secv[i][0] = 0;
                bool nonequi = false;
                // wis is the grid step derived from the model's start, end and point count.
                // Example: Sw 1100, Ew 2498 and Nw 700 give (2498 - 1100) / 699 = 2.
                float wis = (nmdl.ew[i] - nmdl.sw[i]) / (nmdl.nw[i] - 1);
                for (int j = 0; j < mlrmodels.ElementAt(i).terms.Count; j++)
                {
                    // Each term's stored Dp is checked against its wavelength Wl, because point Dp
                    // should sit at (Dp - 1) * wis + Sw. On the example grid, Dp 51 expects 1200.
                    // If any term is off by more than 0.01, nonequi is set, and every term's point
                    // is recomputed from Wl below.
                    if (Math.Abs(((mlrmodels.ElementAt(i).terms.ElementAt(j).Dp - 1) * wis + nmdl.sw[i] - mlrmodels[i].terms[j].Wl)) > 0.01) { nonequi = true; }
                }
                for (int j = 0; j < mlrmodels.ElementAt(i).terms.Count; j++)
                {
                    // nr is false for a model with plain terms. It is written once per term, but
                    // holds only one flag per model.
                    nmdl.nr[i] = false;
                    nmdl.bs[i][j] = new float[1];
                    if (nonequi)
                    {
                        // The point index is recomputed from the wavelength, truncated toward zero
                        // and made 1-based. Wl 1201 gives (1201 - 1100) / 2 = 50.5, truncated to
                        // 50, plus 1 = 51.
                        nmdl.dp[i][j] = (int)((mlrmodels[i].terms[j].Wl - nmdl.sw[i]) / wis) + 1;
                    }
                    else
                    {
                        nmdl.dp[i][j] = mlrmodels.ElementAt(i).terms.ElementAt(j).Dp;
                    }
                    nmdl.bs[i][j][0] = (float)mlrmodels.ElementAt(i).terms.ElementAt(j).B;
                    nmdl.XMean[i][j] = (float)mlrmodels.ElementAt(i).terms.ElementAt(j).Mean;
                    nmdl.XSd[i][j] = (float)mlrmodels.ElementAt(i).terms.ElementAt(j).Sd;
                }
                // These terms copy their Nom and Denom point, derivative, gap and smooth values
                // unchanged. Unlike plain terms, their points are not checked against a
                // wavelength.
                for (int j = 0; j < mlrmodels.ElementAt(i).nrterms.Count; j++)
                {
                    nmdl.nr[i] = true;
                    nmdl.bs[i][j] = new float[1];
                    nmdl.bs[i][j][0] = (float)mlrmodels.ElementAt(i).nrterms.ElementAt(j).B;
                    nmdl.dp[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomDp;
                    nmdl.nder[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomDer;
                    nmdl.ngap[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomGap;
                    nmdl.nsm[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomSmooth;
                    nmdl.dndp[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomDp;
                    nmdl.dnder[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomDer;
                    nmdl.dngap[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomGap;
                    nmdl.dnsm[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomSmooth;
                }
            }
            message += "MLR models read\n";
            return nmdl;
        }

        /// <summary>
        /// Flattens local models. Besides copying settings, it loads each model's reference spectra
        /// file and optional repeat-set file from modelfilepath, trying ".spectra-enc",
        /// ".spectra.gz" and ".spectra" in that order. A read failure or a missing file returns
        /// null for the whole collection, with the path in errormessage.
        /// </summary>
        public static PredictionNew LOCALModels2nmdl(ObservableCollection<LOCALModel> localmodels)
        {
            PredictionNew nmdl = new PredictionNew();
            nmdl.b_DetailedLOCALOutput = localoutput;
            nmdl.logdir = log_dir;
            nmdl.nc = localmodels.Count;
            nmdl.nw = new int[nmdl.nc];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            nmdl.range = new float[nmdl.nc][];
            nmdl.l_db = new Spectra[nmdl.nc];
            nmdl.rserie = new Serie[nmdl.nc];
            nmdl.rfactor = new float[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];
            nmdl.unit = new string[nmdl.nc];
            nmdl.eqa_ns = new int[nmdl.nc];
            nmdl.eqa_nw = new int[nmdl.nc];
            nmdl.scatt = new int[nmdl.nc];
            nmdl.scatt2 = new int[nmdl.nc];
            nmdl.signal = new int[nmdl.nc];
            nmdl.signal2 = new int[nmdl.nc];
            nmdl.ScatterDesc = new string[nmdl.nc];
            nmdl.Derivative = new string[nmdl.nc];
            nmdl.NoSamples = new int[nmdl.nc];
            nmdl.SelectionRule = new int[nmdl.nc];
            nmdl.StartFactor = new int[nmdl.nc];
            nmdl.StopFactor = new int[nmdl.nc];
            nmdl.FStartFactor = new int[nmdl.nc];
            nmdl.FStopFactor = new int[nmdl.nc];
            nmdl.OutlierPasses = new int[nmdl.nc];
            nmdl.TOutlier = new double[nmdl.nc];
            nmdl.HOutlier = new double[nmdl.nc];
            nmdl.der = new int[nmdl.nc, 5];
            nmdl.mscmean = new float[nmdl.nc][];
            nmdl.emscmean = new float[nmdl.nc][];
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.rf = new int[nmdl.nc];
            nmdl.eqa_mean = new float[nmdl.nc];
            nmdl.eqa_sd = new float[nmdl.nc];
            nmdl.eqa_sec = new float[nmdl.nc][];
            nmdl.eqa_r2 = new float[nmdl.nc][];
            nmdl.eqa_secv = new float[nmdl.nc][];
            nmdl.b0 = new float[nmdl.nc][];
            nmdl.bs = new float[nmdl.nc][][];
            nmdl.weights = new float[nmdl.nc][][];
            nmdl.calsamples = new string[nmdl.nc][];
            nmdl.cscores = new float[nmdl.nc][][];
            nmdl.pls1mean = new float[nmdl.nc][];
            nmdl.r = new float[nmdl.nc][];
            nmdl.bias = new float[nmdl.nc];
            nmdl.slope = new float[nmdl.nc];
            nmdl.YMin = new float[nmdl.nc];
            nmdl.YMax = new float[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            nmdl.subtype = new string[nmdl.nc];
            for (int i = 0; i < localmodels.Count; i++)
            {
                nmdl.sw[i] = localmodels.ElementAt<LOCALModel>(i).Sw;
                nmdl.ew[i] = localmodels.ElementAt<LOCALModel>(i).Ew;
                nmdl.nw[i] = localmodels.ElementAt<LOCALModel>(i).Nw;
                nmdl.nw1[i] = localmodels.ElementAt<LOCALModel>(i).Dc;
                nmdl.mn[i] = localmodels.ElementAt<LOCALModel>(i).Mn;
                nmdl.rf[i] = localmodels.ElementAt<LOCALModel>(i).Rf;
                nmdl.range[i] = localmodels.ElementAt<LOCALModel>(i).Range;
                nmdl.bias[i] = (float)localmodels.ElementAt<LOCALModel>(i).Bias_adjustment;
                nmdl.slope[i] = (float)localmodels.ElementAt<LOCALModel>(i).Slope_adjustment;
                nmdl.YMin[i] = localmodels.ElementAt<LOCALModel>(i).Min;
                nmdl.YMax[i] = localmodels.ElementAt<LOCALModel>(i).Max;
                nmdl.xUnit[i] = localmodels.ElementAt<LOCALModel>(i).xUnit;
                nmdl.yUnit[i] = localmodels.ElementAt<LOCALModel>(i).yUnit;
                // When a model's Database equals the previous model's, no file is read and l_db[i]
                // stays null; the loaded spectra sit only in the earlier slot.
                if (i > 0 && localmodels.ElementAt<LOCALModel>(i).Database == localmodels.ElementAt<LOCALModel>(i - 1).Database)
                {
                    nmdl.l_db[i] = null;
                }
                else
                {
                    // Path example: modelfilepath "dir" and Source "cal" give
                    // "dir\\cal.spectra-enc". The Serie read from the file is converted to Spectra
                    // by Serie2spc before it is stored.
                    if (File.Exists(modelfilepath +
                    "\\" + localmodels.ElementAt<LOCALModel>(i).Source + ".spectra-enc"))
                    {
                        nmdl.l_db[i] = Serie2spc((Serie)DeSerializeObject(
                            modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).Source + ".spectra-enc"
                            , new Serie()));
                        if (nmdl.l_db[i] == null)
                        {
                            errormessage += "Error reading: \n\t'" + modelfilepath +
                    "\\" + localmodels.ElementAt<LOCALModel>(i).Source + "'";
                            // Returning here drops the models already converted earlier in the
                            // loop, because the partly filled result is discarded.
                            return null;
                        }
                    }
                    else
                    {
                        if (File.Exists(modelfilepath +
                    "\\" + localmodels.ElementAt<LOCALModel>(i).Source + ".spectra.gz"))
                        {
                            nmdl.l_db[i] = Serie2spc((Serie)DeSerializeObject(
                            modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).Source + ".spectra.gz"
                            , new Serie()));
                            if (nmdl.l_db[i] == null)
                            {
                                errormessage += "Error reading: \n\t'" + modelfilepath +
                        "\\" + localmodels.ElementAt<LOCALModel>(i).Source + "'";
                                return null;
                            }
                        }
                        else
                        {
                            if (File.Exists(modelfilepath +
                            "\\" + localmodels.ElementAt<LOCALModel>(i).Source + ".spectra"))
                            {
                                nmdl.l_db[i] = Serie2spc((Serie)DeSerializeObject(
                                modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).Source + ".spectra"
                                , new Serie()));
                                if (nmdl.l_db[i] == null)
                                {
                                    errormessage += "Error reading:\n\t'" + modelfilepath +
                            "\\" + localmodels.ElementAt<LOCALModel>(i).Source + "'";
                                    return null;
                                }
                            }
                            else
                            {
                                // None of the three files exists, so the whole conversion returns
                                // null.
                                nmdl.l_db[i] = null;
                                errormessage += "File not found:\n\t'" + modelfilepath +
                        "\\" + localmodels.ElementAt<LOCALModel>(i).Source + "'";
                                return null;
                            }
                        }
                    }
                }
                // A RepeatSet equal to the previous model's reuses that Serie reference. The
                // database slot in the same situation is left null.
                if (i > 0 && localmodels.ElementAt<LOCALModel>(i).RepeatSet == localmodels.ElementAt<LOCALModel>(i - 1).RepeatSet)
                {
                    nmdl.rserie[i] = nmdl.rserie[i - 1];
                }
                else
                {
                    if (File.Exists(modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + ".spectra-enc"))
                    {
                        // Repeat sets stay as Serie objects and are not converted by Serie2spc.
                        nmdl.rserie[i] = (Serie)DeSerializeObject(modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + ".spectra-enc", new Serie());
                        if (nmdl.rserie[i] == null)
                        {
                            errormessage = "Error reading: \n\t'" + modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + "'";
                            return null;
                        }
                    }
                    else
                    {
                        if (File.Exists(modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + ".spectra.gz"))
                        {
                            nmdl.rserie[i] = (Serie)DeSerializeObject(modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + ".spectra.gz", new Serie());
                            if (nmdl.rserie[i] == null)
                            {
                                errormessage = "Error reading: \n\t'" + modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + "'";
                                return null;
                            }
                        }
                        else
                        {
                            if (File.Exists(modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + ".spectra"))
                            {
                                nmdl.rserie[i] = (Serie)DeSerializeObject(modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + ".spectra", new Serie());
                                if (nmdl.rserie[i] == null)
                                {
                                    errormessage = "Error reading: \n\t'" + modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + "'";
                                    return null;
                                }
                            }
                            else
                            {
                                // Finding no repeat-set file is accepted only when RepeatSet is
                                // null or empty. A named set whose file is missing fails the
                                // conversion.
                                nmdl.rserie[i] = null;
                                if (localmodels.ElementAt<LOCALModel>(i).RepeatSet != null && localmodels.ElementAt<LOCALModel>(i).RepeatSet.Length > 0)
                                {
                                    errormessage = "File not found: \n\t'" + modelfilepath + "\\" + localmodels.ElementAt<LOCALModel>(i).RepeatSet + "'";
                                    return null;
                                }
                            }
                        }
                    }
                }
                nmdl.rfactor[i] = localmodels.ElementAt<LOCALModel>(i).RFactor;
                nmdl.nameeqa[i] = localmodels.ElementAt<LOCALModel>(i).Name;
                nmdl.unit[i] = localmodels.ElementAt<LOCALModel>(i).Unit;
                nmdl.eqa_ns[i] = localmodels.ElementAt<LOCALModel>(i).Ns;
                nmdl.eqa_mean[i] = localmodels.ElementAt<LOCALModel>(i).Mean;
                nmdl.eqa_sd[i] = localmodels.ElementAt<LOCALModel>(i).Sd;
                // Local models report one value per metric. Rmsep goes into the eqa_sec slot and
                // eqa_secv is 0.
                nmdl.eqa_sec[i] = new float[1];
                nmdl.eqa_sec[i][0] = localmodels.ElementAt<LOCALModel>(i).Rmsep;
                nmdl.eqa_r2[i] = new float[1];
                nmdl.eqa_r2[i][0] = localmodels.ElementAt<LOCALModel>(i).R2;
                nmdl.eqa_secv[i] = new float[1];
                nmdl.eqa_secv[i][0] = 0;
                nmdl.StartFactor[i] = localmodels.ElementAt<LOCALModel>(i).StartFactor;
                nmdl.StopFactor[i] = localmodels.ElementAt<LOCALModel>(i).StopFactor;
                nmdl.FStartFactor[i] = localmodels.ElementAt<LOCALModel>(i).FStartFactor;
                nmdl.FStopFactor[i] = localmodels.ElementAt<LOCALModel>(i).FStopFactor;
                nmdl.NoSamples[i] = localmodels.ElementAt<LOCALModel>(i).NoSamples;
                nmdl.SelectionRule[i] = localmodels.ElementAt<LOCALModel>(i).SelectionRule;
                nmdl.OutlierPasses[i] = localmodels.ElementAt<LOCALModel>(i).OutlierPasses;
                nmdl.TOutlier[i] = (float)localmodels.ElementAt<LOCALModel>(i).TOutlier;
                nmdl.HOutlier[i] = (float)localmodels.ElementAt<LOCALModel>(i).HOutlier;
                nmdl.eqa_nw[i] = localmodels.ElementAt<LOCALModel>(i).Eqa_nw;
                nmdl.scatt[i] = localmodels.ElementAt<LOCALModel>(i).Scatter;
                nmdl.ww[i] = localmodels.ElementAt<LOCALModel>(i).ScatterWW;
                nmdl.ww2[i] = localmodels.ElementAt<LOCALModel>(i).Scatter2WW;
                nmdl.ScatterDesc[i] = localmodels.ElementAt<LOCALModel>(i).ScatterDesc;
                nmdl.Derivative[i] = localmodels.ElementAt<LOCALModel>(i).Derivative;
                nmdl.subtype[i] = localmodels.ElementAt(i).SubType;
                // Der must hold at least five entries.
                for (int j = 0; j < 5; j++)
                {
                    nmdl.der[i, j] = localmodels.ElementAt<LOCALModel>(i).Der[j];
                }
                if (nmdl.scatt[i] == (int)ScatterType.MSC)
                {
                    if (localmodels.ElementAt<LOCALModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = localmodels.ElementAt<LOCALModel>(i).Mscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = localmodels.ElementAt<LOCALModel>(i).ScatterCorrection[0];
                    }
                }
                if (nmdl.scatt[i] == (int)ScatterType.EMSC || nmdl.scatt[i] == (int)ScatterType.EMSCw)
                {
                    if (localmodels.ElementAt<LOCALModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = localmodels.ElementAt<LOCALModel>(i).Mscmean;
                        nmdl.emscmean[i] = localmodels.ElementAt<LOCALModel>(i).Emscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = localmodels.ElementAt<LOCALModel>(i).ScatterCorrection[0];
                        nmdl.emscmean[i] = localmodels.ElementAt<LOCALModel>(i).ScatterCorrection[1];
                    }
                }
            }
            return nmdl;

        }

        /// <summary>
        /// Flattens SVM models. The trained machine object is stored by reference in svm[i]. Only
        /// the first preprocessing stage is copied, so scatt2, signal and signal2 are allocated but
        /// stay zero for every model.
        /// </summary>
        public static PredictionNew SVMModels2nmdl(ObservableCollection<SVMModel> svmmodels)
        {
            PredictionNew nmdl = new PredictionNew();

            nmdl.nc = svmmodels.Count;
            nmdl.nw = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.l_db = new Spectra[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];
            nmdl.unit = new string[nmdl.nc];
            nmdl.eqa_ns = new int[nmdl.nc];
            nmdl.eqa_nw = new int[nmdl.nc];
            nmdl.scatt = new int[nmdl.nc];
            nmdl.scatt2 = new int[nmdl.nc];
            nmdl.signal = new int[nmdl.nc];
            nmdl.signal2 = new int[nmdl.nc];
            nmdl.NoSamples = new int[nmdl.nc];
            nmdl.StartFactor = new int[nmdl.nc];
            nmdl.StopFactor = new int[nmdl.nc];
            nmdl.OutlierPasses = new int[nmdl.nc];
            nmdl.TOutlier = new double[nmdl.nc];
            nmdl.HOutlier = new double[nmdl.nc];
            nmdl.der = new int[nmdl.nc, 5];
            nmdl.mscmean = new float[nmdl.nc][];
            nmdl.emscmean = new float[nmdl.nc][];
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.rf = new int[nmdl.nc];
            nmdl.eqa_mean = new float[nmdl.nc];
            nmdl.eqa_sd = new float[nmdl.nc];
            nmdl.eqa_sec = new float[nmdl.nc][];
            nmdl.eqa_r2 = new float[nmdl.nc][];
            nmdl.eqa_secv = new float[nmdl.nc][];
            nmdl.b0 = new float[nmdl.nc][];
            nmdl.bs = new float[nmdl.nc][][];
            nmdl.weights = new float[nmdl.nc][][];
            nmdl.calsamples = new string[nmdl.nc][];
            nmdl.cscores = new float[nmdl.nc][][];
            nmdl.pls1mean = new float[nmdl.nc][];
            nmdl.r = new float[nmdl.nc][];
            nmdl.svm = new Accord.MachineLearning.VectorMachines.SupportVectorMachine<Accord.Statistics.Kernels.IKernel>[nmdl.nc];
            nmdl.bias = new float[nmdl.nc];
            nmdl.slope = new float[nmdl.nc];
            nmdl.YMin = new float[nmdl.nc];
            nmdl.YMax = new float[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            for (int i = 0; i < svmmodels.Count; i++)
            {
                nmdl.sw[i] = svmmodels.ElementAt<SVMModel>(i).Sw;
                nmdl.ew[i] = svmmodels.ElementAt<SVMModel>(i).Ew;
                nmdl.nw[i] = svmmodels.ElementAt<SVMModel>(i).Nw;
                nmdl.nw1[i] = svmmodels.ElementAt<SVMModel>(i).Dc;
                nmdl.mn[i] = svmmodels.ElementAt<SVMModel>(i).Mn;
                nmdl.rf[i] = svmmodels.ElementAt<SVMModel>(i).Rf;
                nmdl.svm[i] = svmmodels.ElementAt<SVMModel>(i).svm;
                nmdl.bias[i] = (float)svmmodels.ElementAt<SVMModel>(i).Bias_adjustment;
                nmdl.slope[i] = (float)svmmodels.ElementAt<SVMModel>(i).Slope_adjustment;
                nmdl.YMin[i] = svmmodels.ElementAt<SVMModel>(i).Min;
                nmdl.YMax[i] = svmmodels.ElementAt<SVMModel>(i).Max;
                nmdl.xUnit[i] = svmmodels.ElementAt<SVMModel>(i).xUnit;
                nmdl.yUnit[i] = svmmodels.ElementAt<SVMModel>(i).yUnit;
                nmdl.nameeqa[i] = svmmodels.ElementAt<SVMModel>(i).Name;
                nmdl.unit[i] = svmmodels.ElementAt<SVMModel>(i).Unit;
                nmdl.eqa_ns[i] = svmmodels.ElementAt<SVMModel>(i).Ns;
                nmdl.eqa_mean[i] = svmmodels.ElementAt<SVMModel>(i).Mean;
                nmdl.eqa_ns[i] = svmmodels.ElementAt<SVMModel>(i).Ns;
                nmdl.eqa_mean[i] = svmmodels.ElementAt<SVMModel>(i).Mean;
                nmdl.eqa_sd[i] = svmmodels.ElementAt<SVMModel>(i).Sd;
                nmdl.eqa_sec[i] = new float[1];
                nmdl.eqa_sec[i][0] = svmmodels.ElementAt<SVMModel>(i).Sec;
                nmdl.eqa_r2[i] = new float[1];
                nmdl.eqa_r2[i][0] = svmmodels.ElementAt<SVMModel>(i).R2c;
                nmdl.eqa_secv[i] = new float[1];
                nmdl.eqa_secv[i][0] = svmmodels.ElementAt<SVMModel>(i).Rmsecv;
                nmdl.b0[i] = new float[1];
                nmdl.b0[i][0] = (float)svmmodels.ElementAt<SVMModel>(i).B0;
                nmdl.NoSamples[i] = svmmodels.ElementAt<SVMModel>(i).NoSamples;
                nmdl.eqa_nw[i] = svmmodels.ElementAt<SVMModel>(i).Eqa_nw;
                nmdl.scatt[i] = svmmodels.ElementAt<SVMModel>(i).Scatter;
                nmdl.ww[i] = svmmodels.ElementAt<SVMModel>(i).ScatterWW;
                nmdl.ww2[i] = svmmodels.ElementAt<SVMModel>(i).Scatter2WW;
                for (int j = 0; j < 5; j++)
                {
                    nmdl.der[i, j] = svmmodels.ElementAt<SVMModel>(i).Der[j];
                }
                if (nmdl.scatt[i] == (int)ScatterType.MSC)
                {
                    if (svmmodels.ElementAt<SVMModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = svmmodels.ElementAt<SVMModel>(i).Mscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = svmmodels.ElementAt<SVMModel>(i).ScatterCorrection[0];
                    }
                }
                if (nmdl.scatt[i] == (int)ScatterType.EMSC || nmdl.scatt[i] == (int)ScatterType.EMSCw)
                {
                    if (svmmodels.ElementAt<SVMModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = svmmodels.ElementAt<SVMModel>(i).Mscmean;
                        nmdl.emscmean[i] = svmmodels.ElementAt<SVMModel>(i).Emscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = svmmodels.ElementAt<SVMModel>(i).ScatterCorrection[0];
                        nmdl.emscmean[i] = svmmodels.ElementAt<SVMModel>(i).ScatterCorrection[1];
                    }
                }
            }
            return nmdl;
        }

        /// <summary>
        /// Flattens ANN models. The network object and the Minx and Maxx arrays are stored by
        /// reference, b0 is a single zero and UID is an empty string. As with SVM, only the first
        /// scatter stage is copied, and scatt2, signal and signal2 stay zero.
        /// </summary>
        public static PredictionNew ANNModels2nmdl(ObservableCollection<ANNModel> annmodels)
        {
            PredictionNew nmdl = new PredictionNew();
            nmdl.nc = annmodels.Count;
            nmdl.nw = new int[nmdl.nc];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            nmdl.l_db = new Spectra[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];
            nmdl.unit = new string[nmdl.nc];
            nmdl.eqa_ns = new int[nmdl.nc];
            nmdl.eqa_nw = new int[nmdl.nc];
            nmdl.scatt = new int[nmdl.nc];
            nmdl.scatt2 = new int[nmdl.nc];
            nmdl.signal = new int[nmdl.nc];
            nmdl.signal2 = new int[nmdl.nc];
            nmdl.OutlierPasses = new int[nmdl.nc];
            nmdl.TOutlier = new double[nmdl.nc];
            nmdl.der = new int[nmdl.nc, 5];
            nmdl.mscmean = new float[nmdl.nc][];
            nmdl.emscmean = new float[nmdl.nc][];
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.rf = new int[nmdl.nc];
            nmdl.eqa_mean = new float[nmdl.nc];
            nmdl.eqa_sd = new float[nmdl.nc];
            nmdl.eqa_sec = new float[nmdl.nc][];
            nmdl.eqa_r2 = new float[nmdl.nc][];
            nmdl.eqa_secv = new float[nmdl.nc][];
            nmdl.Minx = new double[nmdl.nc][];
            nmdl.Maxx = new double[nmdl.nc][];
            nmdl.YMin = new float[nmdl.nc];
            nmdl.YMax = new float[nmdl.nc];
            nmdl.b0 = new float[nmdl.nc][];
            nmdl.bs = new float[nmdl.nc][][];
            nmdl.weights = new float[nmdl.nc][][];
            nmdl.calsamples = new string[nmdl.nc][];
            nmdl.cscores = new float[nmdl.nc][][];
            nmdl.pls1mean = new float[nmdl.nc][];
            nmdl.r = new float[nmdl.nc][];
            nmdl.network = new Accord.Neuro.ActivationNetwork[nmdl.nc];
            nmdl.UID = new string[nmdl.nc];
            nmdl.bias = new float[nmdl.nc];
            nmdl.slope = new float[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];

            for (int i = 0; i < annmodels.Count; i++)
            {
                nmdl.sw[i] = annmodels.ElementAt<ANNModel>(i).Sw;
                nmdl.ew[i] = annmodels.ElementAt<ANNModel>(i).Ew;
                nmdl.nw[i] = annmodels.ElementAt<ANNModel>(i).Nw;
                nmdl.nw1[i] = annmodels.ElementAt<ANNModel>(i).Dc;
                nmdl.mn[i] = annmodels.ElementAt<ANNModel>(i).Mn;
                nmdl.rf[i] = annmodels.ElementAt<ANNModel>(i).Rf;
                nmdl.network[i] = annmodels.ElementAt<ANNModel>(i).network;
                nmdl.YMin[i] = annmodels.ElementAt<ANNModel>(i).Min;
                nmdl.YMax[i] = annmodels.ElementAt<ANNModel>(i).Max;
                nmdl.bias[i] = (float)annmodels.ElementAt<ANNModel>(i).Bias_adjustment;
                nmdl.slope[i] = (float)annmodels.ElementAt<ANNModel>(i).Slope_adjustment;
                nmdl.xUnit[i] = annmodels.ElementAt<ANNModel>(i).xUnit;
                nmdl.yUnit[i] = annmodels.ElementAt<ANNModel>(i).yUnit;
                nmdl.b0[i] = new float[1];
                nmdl.b0[i][0] = 0;
                nmdl.scatt[i] = annmodels.ElementAt<ANNModel>(i).Scatter;
                nmdl.ww[i] = annmodels.ElementAt<ANNModel>(i).ScatterWW;
                nmdl.ww2[i] = annmodels.ElementAt<ANNModel>(i).Scatter2WW;
                for (int j = 0; j < 5; j++)
                {
                    nmdl.der[i, j] = annmodels.ElementAt<ANNModel>(i).Der[j];
                }
                if (nmdl.scatt[i] == (int)ScatterType.MSC)
                {
                    if (annmodels.ElementAt<ANNModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = annmodels.ElementAt<ANNModel>(i).Mscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = annmodels.ElementAt<ANNModel>(i).ScatterCorrection[0];
                    }
                }
                if (nmdl.scatt[i] == (int)ScatterType.EMSC || nmdl.scatt[i] == (int)ScatterType.EMSCw)
                {
                    if (annmodels.ElementAt<ANNModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = annmodels.ElementAt<ANNModel>(i).Mscmean;
                        nmdl.emscmean[i] = annmodels.ElementAt<ANNModel>(i).Emscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = annmodels.ElementAt<ANNModel>(i).ScatterCorrection[0];
                        nmdl.emscmean[i] = annmodels.ElementAt<ANNModel>(i).ScatterCorrection[1];
                    }
                }
                nmdl.UID[i] = "";

                nmdl.nameeqa[i] = annmodels.ElementAt<ANNModel>(i).Name;
                nmdl.unit[i] = annmodels.ElementAt<ANNModel>(i).Unit;
                nmdl.eqa_ns[i] = annmodels.ElementAt<ANNModel>(i).Ns;
                nmdl.eqa_mean[i] = annmodels.ElementAt<ANNModel>(i).Mean;
                nmdl.eqa_sd[i] = annmodels.ElementAt<ANNModel>(i).Sd;
                nmdl.eqa_sec[i] = new float[1];
                nmdl.eqa_sec[i][0] = annmodels.ElementAt<ANNModel>(i).Sec;
                nmdl.eqa_r2[i] = new float[1];
                nmdl.eqa_r2[i][0] = annmodels.ElementAt<ANNModel>(i).R2c;
                nmdl.eqa_secv[i] = new float[1];
                nmdl.eqa_secv[i][0] = annmodels.ElementAt<ANNModel>(i).Rmsecv;
                nmdl.OutlierPasses[i] = annmodels.ElementAt<ANNModel>(i).OutlierPasses;
                nmdl.TOutlier[i] = (float)annmodels.ElementAt<ANNModel>(i).TOutlier;
                nmdl.eqa_nw[i] = annmodels.ElementAt<ANNModel>(i).Eqa_nw;
                nmdl.Minx[i] = annmodels.ElementAt<ANNModel>(i).Minx;
                nmdl.Maxx[i] = annmodels.ElementAt<ANNModel>(i).Maxx;
            }
            return nmdl;
        }

        /// <summary>
        /// Converts one PCA model into a single-slot PredictionNew with nc = 1. Preprocessing goes
        /// into the scalar pca* fields rather than the per-model arrays. Each factor's weight
        /// vector becomes a column of one-element arrays in weights[factor][point][0].
        /// </summary>
        public static PredictionNew PCAModel2nmdl(PCAModel pmodel)
        {
            PredictionNew nmdl = new PredictionNew();
            nmdl.nc = 1;
            nmdl.nw = new int[nmdl.nc];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            nmdl.l_db = new Spectra[nmdl.nc];
            nmdl.rf = new int[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.sn = new string[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];

            nmdl.ew[0] = pmodel.Ew;
            nmdl.sw[0] = pmodel.Sw;
            nmdl.nw[0] = pmodel.Nw;
            nmdl.nw1[0] = pmodel.Dc;
            nmdl.mn[0] = pmodel.Mn;
            nmdl.sn[0] = pmodel.Sn;
            nmdl.rf[0] = pmodel.Rf;
            // A stored Rf of 0 is derived from the grid by integer division. Nw 700 with Eqa_nw
            // 350 gives 2, and Nw 700 with Eqa_nw 300 also gives 2. An Eqa_nw of 0 here throws
            // DivideByZeroException.
            if (nmdl.rf[0] == 0) { nmdl.rf[0] = pmodel.Nw / pmodel.Eqa_nw; }
            nmdl.xUnit[0] = pmodel.xUnit;
            nmdl.yUnit[0] = pmodel.yUnit;
            nmdl.transx = new float[nmdl.nc];
            nmdl.nameeqa[0] = pmodel.Name;
            nmdl.pcascatt = pmodel.Scatter;
            nmdl.pcader = pmodel.Der;
            if (nmdl.pcascatt == (int)ScatterType.MSC)
            {
                if (pmodel.Mscmean != null)
                {
                    nmdl.pcamscmean = pmodel.Mscmean;
                }
                else
                {
                    nmdl.pcamscmean = pmodel.ScatterCorrection[0];
                }
            }
            if (nmdl.pcascatt == (int)ScatterType.EMSC || nmdl.pcascatt == (int)ScatterType.EMSCw)
            {
                if (pmodel.Mscmean != null)
                {
                    nmdl.pcamscmean = pmodel.Mscmean;
                    nmdl.pcaemscmean = pmodel.Emscmean;
                }
                else
                {
                    nmdl.pcamscmean = pmodel.ScatterCorrection[0];
                    nmdl.pcaemscmean = pmodel.ScatterCorrection[1];

                }
            }
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww[0] = pmodel.ScatterWW;
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.ww2[0] = pmodel.Scatter2WW;
            nmdl.Eigenvalues = new float[pmodel.factors.Count];
            nmdl.weights = new float[pmodel.factors.Count][][];
            nmdl.transx[0] = pmodel.TransformX;
            // pcamean and pcasd are not allocated here, so PredictionNew must already provide
            // arrays at least as long as XMean and XSd.
            for (int i = 0; i < pmodel.XMean.Length; i++)
            {
                nmdl.pcamean[i] = (float)pmodel.XMean[i];
            }
            for (int i = 0; i < pmodel.XSd.Length; i++)
            {
                nmdl.pcasd[i] = (float)pmodel.XSd[i];
            }
            for (int i = 0; i < pmodel.factors.Count; i++)
            {
                nmdl.weights[i] = new float[pmodel.factors.ElementAt(i).Weights.Length][];
                // pcafactor takes the model's Factor value whenever any factor is flagged
                // Selected. With no selected factor, it keeps its default.
                if (pmodel.factors.ElementAt(i).Selected) { nmdl.pcafactor = pmodel.Factor; }
                nmdl.Eigenvalues[i] = (float)pmodel.factors.ElementAt(i).Eigenvalue;
                for (int j = 0; j < pmodel.factors.ElementAt(i).Weights.Length; j++)
                {
                    nmdl.weights[i][j] = new float[1];
                    nmdl.weights[i][j][0] = (float)pmodel.factors.ElementAt(i).Weights[j];
                }
            }
            // pcaoi is sized by Nw but filled for Oi.Length entries, so Oi must not be longer than
            // Nw. Each filled entry is '1' for a nonzero flag and '0' otherwise, whereas the PLS
            // conversion leaves unset points at '\0'.
            nmdl.pcaoi = new char[pmodel.Nw];
            for (int i = 0; i < pmodel.Oi.Length; i++)
            {
                nmdl.pcaoi[i] = '0'; if (pmodel.Oi[i] != 0) { nmdl.pcaoi[i] = '1'; }
            }
            return nmdl;
        }

        /// <summary>
        /// Flattens DA models. The trained multiclass machine, d3array and l_pca list are stored by
        /// reference. Both preprocessing stages are copied, but the second stage always reads
        /// ScatterCorrection2, with no preference for a Mscmean2 field. bias comes from the model's
        /// Bias, and slope stays zero.
        /// </summary>
        public static PredictionNew DAModels2nmdl(ObservableCollection<DAModel> damodels)
        {
            PredictionNew nmdl = new PredictionNew();
            message += "DA models read: ";
            nmdl.nc = damodels.Count;
            nmdl.nw = new int[nmdl.nc];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            nmdl.l_db = new Spectra[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];
            nmdl.eqa_ns = new int[nmdl.nc];
            nmdl.eqa_nw = new int[nmdl.nc];
            nmdl.scatt = new int[nmdl.nc];
            nmdl.scatt2 = new int[nmdl.nc];
            nmdl.signal = new int[nmdl.nc];
            nmdl.signal2 = new int[nmdl.nc];
            nmdl.OutlierPasses = new int[nmdl.nc];
            nmdl.TOutlier = new double[nmdl.nc];
            nmdl.der = new int[nmdl.nc, 5];
            nmdl.der2 = new int[nmdl.nc, 5];
            nmdl.mscmean = new float[nmdl.nc][];
            nmdl.emscmean = new float[nmdl.nc][];
            nmdl.mscmean2 = new float[nmdl.nc][];
            nmdl.emscmean2 = new float[nmdl.nc][];
            nmdl.V = new float[nmdl.nc][][];
            nmdl.ww = new int[nmdl.nc];
            nmdl.ww2 = new int[nmdl.nc];
            nmdl.rf = new int[nmdl.nc];
            nmdl.eqa_mean = new float[nmdl.nc];
            nmdl.eqa_sec = new float[nmdl.nc][];
            nmdl.eqa_r2 = new float[nmdl.nc][];
            nmdl.eqa_secv = new float[nmdl.nc][];
            nmdl.d3array = new double[nmdl.nc][][][];
            nmdl.YMin = new float[nmdl.nc];
            nmdl.YMax = new float[nmdl.nc];
            nmdl.bias = new float[nmdl.nc];
            nmdl.b0 = new float[nmdl.nc][];
            nmdl.bs = new float[nmdl.nc][][];
            nmdl.weights = new float[nmdl.nc][][];
            nmdl.calsamples = new string[nmdl.nc][];
            nmdl.cscores = new float[nmdl.nc][][];
            nmdl.pls1mean = new float[nmdl.nc][];
            nmdl.r = new float[nmdl.nc][];
            nmdl.mcs = new Accord.MachineLearning.VectorMachines.MulticlassSupportVectorMachine<Accord.Statistics.Kernels.Gaussian>[nmdl.nc];
            nmdl.UID = new string[nmdl.nc];
            nmdl.bias = new float[nmdl.nc];
            nmdl.slope = new float[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            nmdl.substitution = new string[nmdl.nc];
            nmdl.subtype = new string[nmdl.nc];
            nmdl.l_pca = new List<Accord.Statistics.Analysis.PrincipalComponentAnalysis>[nmdl.nc];
            for (int i = 0; i < damodels.Count; i++)
            {
                nmdl.sw[i] = damodels.ElementAt<DAModel>(i).Sw;
                nmdl.ew[i] = damodels.ElementAt<DAModel>(i).Ew;
                nmdl.nw[i] = damodels.ElementAt<DAModel>(i).Nw;
                nmdl.nw1[i] = damodels.ElementAt<DAModel>(i).Dc;
                nmdl.mn[i] = damodels.ElementAt<DAModel>(i).Mn;
                nmdl.rf[i] = damodels.ElementAt<DAModel>(i).Rf;
                nmdl.mcs[i] = damodels.ElementAt<DAModel>(i).mcs;
                nmdl.YMin[i] = damodels.ElementAt<DAModel>(i).Min;
                nmdl.YMax[i] = damodels.ElementAt<DAModel>(i).Max;
                nmdl.bias[i] = (float)damodels.ElementAt<DAModel>(i).Bias;
                nmdl.subtype[i] = damodels[i].SubType;
                nmdl.substitution[i] = damodels[i].Substitution;
                nmdl.d3array[i] = damodels[i].d3array;
                nmdl.l_pca[i] = damodels[i].l_pca;
                nmdl.scatt[i] = damodels.ElementAt<DAModel>(i).Scatter;
                nmdl.scatt2[i] = damodels.ElementAt<DAModel>(i).Scatter2;
                nmdl.ww[i] = damodels.ElementAt<DAModel>(i).ScatterWW;
                nmdl.ww2[i] = damodels.ElementAt<DAModel>(i).Scatter2WW;
                nmdl.signal[i] = damodels.ElementAt<DAModel>(i).Signal;
                nmdl.signal2[i] = damodels.ElementAt<DAModel>(i).Signal2;
                for (int j = 0; j < 5; j++)
                {
                    nmdl.der[i, j] = damodels.ElementAt<DAModel>(i).Der[j];
                }
                if (damodels.ElementAt<DAModel>(i).Der2 != null)
                {
                    for (int j = 0; j < 5; j++)
                    {
                        nmdl.der2[i, j] = damodels.ElementAt<DAModel>(i).Der2[j];
                    }
                }
                if (nmdl.scatt[i] == (int)ScatterType.MSC)
                {
                    if (damodels.ElementAt<DAModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = damodels.ElementAt<DAModel>(i).Mscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = damodels.ElementAt<DAModel>(i).ScatterCorrection[0];
                    }
                }
                if (nmdl.scatt[i] == (int)ScatterType.EMSC || nmdl.scatt[i] == (int)ScatterType.EMSCw)
                {
                    if (damodels.ElementAt<DAModel>(i).Mscmean != null)
                    {
                        nmdl.mscmean[i] = damodels.ElementAt<DAModel>(i).Mscmean;
                        nmdl.emscmean[i] = damodels.ElementAt<DAModel>(i).Emscmean;
                    }
                    else
                    {
                        nmdl.mscmean[i] = damodels.ElementAt<DAModel>(i).ScatterCorrection[0];
                        nmdl.emscmean[i] = damodels.ElementAt<DAModel>(i).ScatterCorrection[1];
                    }
                }
                if (nmdl.scatt2[i] == (int)ScatterType.MSC)
                {
                    // The second stage takes its reference rows only from ScatterCorrection2, so
                    // that array must be present whenever scatt2 is MSC or EMSC.
                    nmdl.mscmean2[i] = damodels.ElementAt<DAModel>(i).ScatterCorrection2[0];
                }
                if (nmdl.scatt2[i] == (int)ScatterType.EMSC || nmdl.scatt2[i] == (int)ScatterType.EMSCw)
                {
                    nmdl.mscmean2[i] = damodels.ElementAt<DAModel>(i).ScatterCorrection2[0];
                    nmdl.emscmean2[i] = damodels.ElementAt<DAModel>(i).ScatterCorrection2[1];
                }
                if (nmdl.signal[i] == (int)SignalType.SNV)
                {
                    nmdl.V[i] = new float[damodels[i].SignalCorrection.GetLength(0)][];
                    for (int j = 0; j < damodels.ElementAt<DAModel>(i).SignalCorrection.GetLength(0); j++)
                    {
                        nmdl.V[i][j] = damodels.ElementAt<DAModel>(i).SignalCorrection[j];
                    }
                }
                // As in Models2nmdl, a second SNV stage replaces the table V[i] that the first
                // stage filled.
                if (nmdl.signal2[i] == (int)SignalType.SNV)
                {
                    nmdl.V[i] = new float[damodels[i].SignalCorrection2.GetLength(0)][];
                    for (int j = 0; j < damodels.ElementAt<DAModel>(i).SignalCorrection2.GetLength(0); j++)
                    {
                        nmdl.V[i][j] = damodels.ElementAt<DAModel>(i).SignalCorrection2[j];
                    }
                }
                nmdl.UID[i] = "";

                nmdl.nameeqa[i] = damodels.ElementAt<DAModel>(i).Name;
                nmdl.eqa_ns[i] = damodels.ElementAt<DAModel>(i).Ns;
                nmdl.OutlierPasses[i] = damodels.ElementAt<DAModel>(i).OutlierPasses;
                nmdl.eqa_nw[i] = damodels.ElementAt<DAModel>(i).Eqa_nw;
                nmdl.xUnit[i] = damodels[i].xUnit;
                nmdl.yUnit[i] = damodels[i].yUnit;
            }
            return nmdl;
        }

        /// <summary>
        /// Writes a transfer model into the sns, mns, sws, ews, nws, wis and filestd fields of an
        /// existing PredictionNew. Types containing "PDS" are refused with an empty return and
        /// errormessage set; otherwise the model's Name is returned. filestd, filestdb and filestdc
        /// are written for Nw entries without allocation, so they must already be that long.
        /// </summary>
        public static string TModel2Nmdl(TModel tmodel, PredictionNew nmdl, int pos)
        {
            if (tmodel.Type.Contains("PDS"))
            {
                errormessage = "PDS algorithm for transfer model not supported yet.";
                return "";
            }
            nmdl.sns = tmodel.Sn;
            nmdl.mns = tmodel.Mn;
            nmdl.ews = tmodel.Ew;
            nmdl.sws = tmodel.Sw;
            nmdl.nws = tmodel.Nw;
            // Transfer grid step, for example Sw 1100, Ew 2498 and Nw 700 give 2.
            nmdl.wis = ((nmdl.ews - nmdl.sws) / (nmdl.nws - 1));
            for (int i = 0; i < nmdl.nws; i++)
            {
                nmdl.filestd[i] = (float)tmodel.Bias[i];
            }
            for (int i = 0; i < nmdl.nws; i++)
            {
                nmdl.filestdb[i] = (float)tmodel.Slope[i];
            }
            for (int i = 0; i < nmdl.nws; i++)
            {
                nmdl.filestdc[i] = (float)tmodel.Sq[i];
            }
            return tmodel.Name;
        }

        /// <summary>
        /// Converts a deserialized Serie into a Spectra with row i per sample and column j per grid
        /// point. On the example grid of Sw 1100, Ew 2498 and Nw 700, wi is 2.
        /// </summary>
        public static Spectra Serie2spc(Serie serie)
        {
            Spectra spec = new Spectra(serie.samples.Count, serie.Nw, serie.Nc);
            spec.nc = serie.Nc;
            spec.nw = serie.Nw;
            spec.mn = serie.Mn;
            spec.sw = serie.Sw;
            spec.ew = serie.Ew;
            spec.wi = (serie.Ew - serie.Sw) / (serie.Nw - 1);
            spec.fileid = serie.Name;
            spec.fileinfo = serie.Description;
            spec.xUnit = serie.xUnit;
            spec.yUnit = serie.yUnit;
            // A Dc above zero splits the grid into two segments, the second starting Dc steps
            // after Sw. For example, Dc 350 with step 2 gives sw2 = 1100 + 700 = 1800.
            if (serie.Dc > 0)
            {
                spec.numseg = 2;
                spec.nw1 = serie.Dc;
                spec.sw2 = spec.sw + serie.Dc * (serie.Ew - serie.Sw) / (serie.Nw - 1);
            }
            for (int i = 0; i < serie.constituents.Count; i++)
            {
                spec.const_name[i] = serie.constituents.ElementAt<Constituent>(i).Name;
            }
            for (int i = 0; i < serie.samples.Count; i++)
            {
                for (int j = 0; j < serie.Nw; j++)
                {
                    spec.l_spect[i, j] = serie.samples.ElementAt<Sample>(i).Spect[j];
                }
                // Lab values are copied up to the smaller of Nc and the sample's Lab length. With
                // a shorter Lab array, the remaining columns of that row are not written.
                for (int j = 0; j < Math.Min(serie.Nc, serie.samples.ElementAt<Sample>(i).Lab.Length); j++)
                {
                    spec.l_lab[i, j] = serie.samples.ElementAt<Sample>(i).Lab[j];
                }
                spec.l_samplename[i] = serie.samples.ElementAt<Sample>(i).Name;
                spec.l_sampleid[i] = serie.samples.ElementAt<Sample>(i).Id;
                // Deleted samples are flagged with 1; l_delete is not written for the others.
                if (serie.samples.ElementAt<Sample>(i).Deleted) { spec.l_delete[i] = 1; }
            }
            return spec;
        }


        /// <summary>
        /// Writes obj as XML, gzip-compressed when the name ends in ".gz". FileMode.Create
        /// truncates an existing file. DeSerializeObject reads both forms back using the same
        /// suffix test.
        /// </summary>
        public static void SerializeObject(string filename, object obj)
        {
            if (filename.ToLower().EndsWith(".gz"))
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                FileStream fs = new FileStream(filename, System.IO.FileMode.Create);
                // With leaveOpen false, disposing the GZipStream also closes fs, so the compressed
                // data is complete before the method returns.
                using (GZipStream gzip = new GZipStream(fs, CompressionMode.Compress, false))
                {
                    serializer.Serialize(gzip, obj);
                    gzip.Flush();
                    gzip.Close();
                }
                fs.Close();
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                using (FileStream fs = new FileStream(filename, System.IO.FileMode.Create))
                {
                    serializer.Serialize(fs, obj);
                    fs.Flush();
                    fs.Position = 0;
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Reads a file into an object of obj's type. obj only supplies the type for XmlSerializer
        /// and is then replaced by the result. The reader is picked by suffix: ".gz" means gzip
        /// XML, a name ending in "-enc" means a password-protected zip, and any other name means
        /// plain XML. Any exception not handled inside the zip branch makes the method return null.
        /// </summary>
        public static object DeSerializeObject(string filename, object obj)
        {
            try
            {
                #region gz
                if (filename.ToLower().EndsWith(".gz"))
                {
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());
                    // The FileStream is closed when the GZipStream is disposed, since leaveOpen is
                    // false.
                    FileStream fs = new FileStream(filename, System.IO.FileMode.Open);
                    using (GZipStream gzip = new GZipStream(fs, CompressionMode.Decompress, false))
                    {
                        obj = serializer.Deserialize(gzip);
                    }
                    return obj;
                }
                #endregion

                #region spectra-enc and models-enc
                // Covers ".models-enc", ".spectra-enc", ".plsmodels-enc" and any other name ending
                // in "-enc".
                if (filename.ToLower().EndsWith("-enc"))
                {
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());
                    MemoryStream mem = new MemoryStream();
                    // The archive password is decrypted from a fixed constant on each call, and
                    // the same password is applied to every entry.
                    string password = Encryption.SimpleDecrypt("dgI81FYqEHIbqNSpil/k6LQUFSgEYg3blO0uN8dw/BM3kFXWH4qOJYcztm8Bx7JyunU5g0zC2MTsCW3E8ct7zZ==", auth, auth, 0);
                    try
                    {
                        ZipFile zip = ZipFile.Read(filename);
                        string str = zip.Comment;
                        // Entries are matched by suffix in this order. The specific suffixes must
                        // come before the plain "models" and "spectra" tests, because names such
                        // as "x.plsmodels" also end in "models". Entries matching no suffix are
                        // skipped.
                        foreach (Ionic.Zip.ZipEntry e in zip)
                        {
                            if (e.FileName.ToLower().EndsWith("plsmodels"))
                            {
                                // The password is set on the entry before Extract, which decrypts
                                // into the memory stream. The stream is rewound before
                                // deserializing, because Extract leaves its position at the end.
                                e.Password = password; e.Encryption = EncryptionAlgorithm.WinZipAes256;
                                e.Extract(mem);
                                mem.Seek(0, System.IO.SeekOrigin.Begin); obj = serializer.Deserialize(mem);
                                }
                            else if (e.FileName.ToLower().EndsWith("mlrmodels"))
                            {
                                e.Password = password; e.Encryption = EncryptionAlgorithm.WinZipAes256;
                                e.Extract(mem);
                                mem.Seek(0, System.IO.SeekOrigin.Begin); obj = serializer.Deserialize(mem);
                                }
                            else if (e.FileName.ToLower().EndsWith("localmodels"))
                            {
                                e.Password = password; e.Encryption = EncryptionAlgorithm.WinZipAes256;
                                e.Extract(mem);
                                mem.Seek(0, System.IO.SeekOrigin.Begin); obj = serializer.Deserialize(mem);
                                }
                            else if (e.FileName.ToLower().EndsWith("pcamodels"))
                            {
                                e.Password = password; e.Encryption = EncryptionAlgorithm.WinZipAes256;
                                e.Extract(mem);
                                mem.Seek(0, System.IO.SeekOrigin.Begin); obj = serializer.Deserialize(mem);
                                }
                            else if (e.FileName.ToLower().EndsWith("tmodel"))
                            {
                                e.Password = password; e.Encryption = EncryptionAlgorithm.WinZipAes256;
                                e.Extract(mem);
                                mem.Seek(0, System.IO.SeekOrigin.Begin); obj = serializer.Deserialize(mem);
                                }
                            else if (e.FileName.ToLower().EndsWith("models"))
                            {
                                // A generic models entry is first tried as XML. If that throws, it
                                // is read again from the start with Accord's binary Serializer as
                                // a ModelSet, using ModelBinder, and the memory stream is closed
                                // either way.
                                e.Password = password; e.Encryption = EncryptionAlgorithm.WinZipAes256;
                                e.Extract(mem);
                                mem.Seek(0, System.IO.SeekOrigin.Begin);
                                try
                                {
                                    mem.Seek(0, System.IO.SeekOrigin.Begin); obj = serializer.Deserialize(mem);
                                    }
                                catch (Exception) { mem.Seek(0, System.IO.SeekOrigin.Begin); obj = Accord.IO.Serializer.Load<ModelSet>(mem, new ModelBinder(), Accord.IO.SerializerCompression.None); }
                                finally { mem.Close(); }
                            }
                            else if (e.FileName.ToLower().EndsWith("spectra"))
                            {
                                // Spectra entries follow the same pattern: XML first, then
                                // Accord's binary Serializer as a Serie, with the stream closed in
                                // the finally block.
                                e.Password = password; e.Encryption = EncryptionAlgorithm.WinZipAes256;
                                e.Extract(mem);
                                mem.Seek(0, System.IO.SeekOrigin.Begin);
                                try
                                {
                                    mem.Seek(0, System.IO.SeekOrigin.Begin); obj = serializer.Deserialize(mem);
                                    }
                                catch (Exception)
                                {
                                    mem.Seek(0, System.IO.SeekOrigin.Begin); obj = Accord.IO.Serializer.Load<Serie>(mem, new ModelBinder(), Accord.IO.SerializerCompression.None);
                                }
                                finally { mem.Close(); }
                            }
                        }
                        mem.Close();
                        zip.Dispose();
                        return obj;
                    }
                    catch (Exception ex)
                    {
                        // The zip error text and stack trace stay in errormessage even when the
                        // fallback below succeeds.
                        errormessage = ex.Message + "\n" + ex.StackTrace;
                        // A "bad signature" message from the zip reader, in the exception itself
                        // or in its inner exception, is taken to mean the file is not a zip
                        // archive. The file is then read as a raw Deflate stream holding XML. Any
                        // other zip failure returns null, and an error in the Deflate fallback
                        // reaches the outer catch, which also gives null.
                        if (ex.Message.ToLower().Contains("bad signature") ||
                            (ex.InnerException != null && (ex.InnerException.Message.ToLower().Contains("bad signature") || ex.InnerException.ToString().ToLower().Contains("bad signature"))))
                        {
                            XmlSerializer serializer2 = new XmlSerializer(obj.GetType());
                            FileStream fs2 = new FileStream(filename, System.IO.FileMode.Open);
                            using (DeflateStream gzip = new DeflateStream(fs2, CompressionMode.Decompress, false))
                            {
                                obj = serializer2.Deserialize(gzip);
                            }
                            return obj;
                        }
                        return null;
                    }
                }
                #endregion

                // Plain XML for every other suffix, such as ".models", ".plsmodels", ".mlrmodels"
                // or ".spectra".
                XmlSerializer serializer3 = new XmlSerializer(obj.GetType());
                using (FileStream fs3 = new FileStream(filename, System.IO.FileMode.Open))
                {
                    obj = serializer3.Deserialize(fs3);
                    fs3.Close();
                }
            }
            catch (Exception) { obj = null; }
            return obj;
        }

        #endregion
    }
}
