/*
 * Declares shared state for the PredictionNew partial class: public settings, string fields,
 * fixed-size float arrays, three data-carrying structs and the handlers for a background worker.
 * The completion handler rethrows a worker error and otherwise clears the running flag.
 */
using MathNet.Numerics.IntegralTransforms;
using System;
using System.ComponentModel;

namespace Alligator
{
    public partial class PredictionNew
    {
        public int nwp = 100;
        public string snp = "";
        public string mnp = "";
        public string sns = "";
        public string mns = "";
        public String fileid = "";
        public int[] pcader = new int[5];
        /// <summary>
        /// These float arrays all start zero-filled with the same fixed length of 4200, so any
        /// index into them must stay below 4200.
        /// </summary>
        public float[] pcamean = new float[4200];
        public float[] pcasd = new float[4200];
        public float[] pcamscmean = new float[4200];
        public float[] pcaemscmean = new float[4200];
        public float[] filestd = new float[4200];
        public float[] filestdb = new float[4200];
        public float[] filestdc = new float[4200];
        public float[] stdshift = new float[4200];
        public int HDecimals = 2;
        public String modelName = "";
        public String woutput = "";
        public string separator = ",";
        public String errormessage = "";
        public String errormessage2 = "";
        public String logdir = "";
        public PredictionNew()
        {
        }
        /// <summary>
        /// Progress reports from the worker arrive here but are ignored.
        /// </summary>
        private void localWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void localWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (debug)
            { Console.WriteLine("88"); }
            // The worker's exception becomes the inner exception, so its original message and
            // stack trace stay available to the caller.
            if (e.Error != null)
            {
                throw new System.Exception(
                    "Operation failed", e.Error);
            }
            // Reached only when the worker finished without an error, because the throw above
            // leaves the method first.
            running = false;
        }
        /// <summary>
        /// Holds two sets of input and output rows, suffixed 2 and 3, each with its own position
        /// array and count.
        /// </summary>
        public struct CVGroups
        {
            public Int32 x;
            public Int32 y;
            public double[][] inputs2;
            public double[][] outputs2;
            public double[][] inputs3;
            public double[][] outputs3;
            public double[] spec_mean3;
            public double lab_mean3;
            public Int32[] pos2;
            public Int32[] pos3;
            public Int32 count2;
            public Int32 count3;
        }
        public struct HValues
        {
            public Double[] gH;
            public Double[][] gHs;
            public Double[][] nH;
            public Double[][] nHs;
            public Int32[][] nN;
        }
        public struct STDans
        {
            public float[] specta;
            public float ssw;
            public float sew;
            public float swi;
            public Int32 wave;
            public Int32 dcj;
        }
        private static String epsonout = "";
    }
}
