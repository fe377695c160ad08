using System;

namespace Alligator
{
    /// <summary>
    /// A set of spectra on one wavelength grid, with their lab values and sample names.
    /// </summary>
    public class Spectra
    {
        public int ns, nw, nc, nw1, numseg;
        /// <summary>
        /// First and last wavelength, point spacing (ew - sw) / (nw - 1), and the start of the second segment.
        /// </summary>
        public float sw, ew, wi, sw2;
        public float[] spect;
        public float[,] l_spect, l_lab;
        public string[] l_samplename, l_sampleid, const_name;
        public int[] l_delete;
        public string xUnit, yUnit, fileid, fileinfo, mn, sn, samplename;

        public Spectra()
        {
        }

        public Spectra(int ns, int nw, int nc)
        {
            this.ns = ns;
            this.nw = nw;
            this.nc = nc;
            l_spect = new float[ns, nw];
            l_lab = new float[ns, nc];
            l_samplename = new string[ns];
            l_sampleid = new string[ns];
            l_delete = new int[ns];
            const_name = new string[nc];
        }
    }

    public enum ScatterType
    {
        MSC = 4,
        EMSC = 5,
        EMSCw = 12
    }

    public enum SignalType
    {
        SNV = 1
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Replaces the first occurrence of search in text only.
        /// </summary>
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            int pos = text.IndexOf(search, StringComparison.Ordinal);
            if (pos < 0) return text;
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
