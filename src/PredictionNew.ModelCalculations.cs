/*
 * Turns measured spectra into model results: PCA scores and distances, linear-regression, SVM and
 * neural-network predictions, class decisions, and values computed from formulas. Each calculate
 * method walks the samples of a Spectra object and, for most, each model component in turn. It
 * copies the sample's row, fits it onto the model's wavelength grid by standard matching, trimming
 * or natural cubic spline, then applies pretreat, and finally combines selected points with the
 * model's stored coefficients. Results are written to shared fields such as l_erg, l_H, l_scores,
 * l_nH and l_Neighbor, which each such call allocates anew. The PCA, MLR, SVM and ANN methods
 * print and return -201 when they catch an exception, while calculateLOCAL hands its work to a
 * BackgroundWorker and returns at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using MathNet;
using System.Diagnostics;
using System.Management;
using Accord.Neuro;
using Ionic.Zip;
using Accord.Statistics.Analysis;
using Accord.MachineLearning.VectorMachines;
using Accord.Statistics.Kernels;
using Accord.Statistics;

namespace Alligator
{
    public partial class PredictionNew
    {
        /// <summary>
        /// For each sample, projects the pretreated spectrum onto every principal component to get
        /// scores, then builds a running distance from them. Only the first model's grid and
        /// settings (index 0) are used. l_scores[s][h] holds score h, and l_H[s][h] holds the sum
        /// of score squared over eigenvalue for components 0..h, divided by h + 1. Example: scores
        /// 2 and 1 with eigenvalues 4 and 1 give l_H 4/4 = 1 at h = 0, and (1 + 1)/2 = 1 at h = 1.
        /// </summary>
        public int calculatePCA(Spectra spc)
        {
            try
            {
                float[] spect = new float[spc.nw];
                float[] spectsg = new float[spc.nw];
                float[] specta = new float[spc.nw];
                int detectorChange = 0;
                if (spc.numseg > 1) detectorChange = spc.nw1;
                double[][] erg = new double[spc.ns][];
                // l_H is replaced on each call. Each of its [sample][component] entries becomes a
                // one-element array.
                l_H = new float[spc.ns][][];
                if (debug) System.Console.Out.WriteLine(" " + spc.ns.ToString() + "\tmn: " + spc.mn);
                for (int sk = 0; sk < spc.ns; sk++)
                {
                    erg[sk] = new double[Eigenvalues.Length];
                    l_H[sk] = new float[Eigenvalues.Length][];
                    float[] datb = new float[spc.nw];
                    // Copies row sk of the two-dimensional l_spect into specta, so the sample's
                    // measured values are never changed by the steps below.
                    for (int end = 0; end < spc.nw; end++) specta[end] = spc.l_spect[sk, end];
                    // ssw, sew, swi and cnw track the start, end, step and point count of whatever
                    // spect currently holds. Every resampling or trim below must update them,
                    // because the later grid comparisons read them.
                    float ssw = spc.sw, sew = spc.ew, swi = spc.wi;
                    int cnw = spc.nw;
                    if (debug) System.Console.Out.WriteLine(" " + spc.sw.ToString() + " - " + spc.ew.ToString() + ", " + spc.wi.ToString());
                    if (debug) System.Console.Out.WriteLine(" " + sws.ToString() + " - " + ews.ToString() + ", " + wis.ToString());
                    if (debug) System.Console.Out.WriteLine(" " + sw[0].ToString() + " - " + ew[0].ToString() + ", " + wi[0].ToString());
                    // z stays 0, so sw, ew, wi, nw, nw1, rf and transx are all taken from the
                    // first model entry.
                    int z = 0;
                    // When standardization is on, three cases are tried in order. The measured
                    // grid may already equal the standard grid sws..ews step wis. The standard
                    // range may lie inside a finer measured grid, in which case the spectrum is
                    // splined onto it. Or the standard grid may equal the model grid, in which
                    // case the spectrum is trimmed. Grid equality uses a 0.01 tolerance.
                    if (std_flag[z])
                    {
                        if ((Math.Abs(sws - spc.sw) < 0.01) && (Math.Abs(spc.ew - ews) < 0.01) && (Math.Abs(spc.wi - wis) < 0.01))
                        {
                            spect = stdspc(specta, spc.nw);
                        }
                        else if (((sws - spc.sw) > -0.001) && ((spc.ew - ews) > -0.001) && (spc.wi < wis) == true)
                        {
                            // interpolate spectrum
                            double[] wave1 = new double[spc.nw];
                            double[] spec1 = new double[spc.nw];
                            // zz first holds the target wavelengths, the nws points of the
                            // standard grid, and is then replaced by the spline values at those
                            // wavelengths.
                            double[] zz = new double[nws];
                            for (int dc = 0; dc < spc.nw; dc++)
                            {
                                // The measured wavelengths are rebuilt as evenly spaced values
                                // from spc.sw in steps of spc.wi, so the input is taken to be
                                // uniformly sampled.
                                wave1[dc] = spc.sw + dc * spc.wi;
                                spec1[dc] = specta[dc];
                            }
                            for (int dx = 0; dx < nws; dx++)
                            {
                                zz[dx] = sws + dx * wis;
                            }
                            zz = NaturalCubicSpline(wave1, spec1, zz);
                            for (int dx = 0; dx < nws; dx++)
                            {
                                spect[dx] = (float)zz[dx];
                            }

                            spect = stdspc(spect, nws);
                            // From here on, spect lies on the standard grid, and the grid trackers
                            // say so. That lets the model-grid check below compare against it.
                            cnw = nws;
                            ssw = sws;
                            sew = ews;
                            swi = wis;
                        }
                        else if ((Math.Abs(sws - sw[z]) < 0.01) && (Math.Abs(ew[z] - ews) < 0.01) && (Math.Abs(wi[z] - wis) < 0.01))
                        {
                            // Trimming is computed only when an end differs by at least one model
                            // step. Otherwise nothing is trimmed.
                            preskip = 0;
                            postskip = 0;
                            if ((Math.Abs(spc.ew - ew[z]) >= (float)wi[z]) || (Math.Abs(sw[z] - spc.sw) >= (float)wi[z]))
                            {
                                // The direction test keeps both skips non-negative for ascending
                                // and descending grids. Example: with ascending data, spc.sw 1000,
                                // sw[0] 1010 and wi[0] 2 give preskip 5. The int cast truncates,
                                // so a 3-step gap of 5.9 units at step 2 gives 2.
                                if (spc.sw < spc.ew)
                                {
                                    preskip = (int)((sw[z] - spc.sw) / wi[z]);
                                    postskip = (int)((spc.ew - ew[z]) / wi[z]);
                                }
                                else
                                {
                                    preskip = (int)((spc.sw - sw[z]) / wi[z]);
                                    postskip = (int)((ew[z] - spc.ew) / wi[z]);
                                }
                            }

                            if ((preskip + postskip) != 0)
                            {
                                // Drops preskip points from the front and postskip from the back.
                                // Example: 100 points with preskip 5 and postskip 3 keep indices
                                // 5..96 as 92 points.
                                for (int ik = 0; ik < (spc.nw - preskip - postskip); ik++) spect[ik] = specta[ik + preskip];
                                cnw = spc.nw - preskip - postskip;
                                // Only the start and end are reset to the model's values; swi
                                // keeps the measured step.
                                ssw = sw[z];
                                sew = ew[z];
                            }
                            // stdspc is given the trimmed copy in spect when points were dropped.
                            spect = stdspc((preskip + postskip) != 0 ? spect : specta, cnw);
                        }
                    }
                    else
                        for (int ik = 0; ik < cnw; ik++) spect[ik] = specta[ik];

                    if (debug) System.Console.Out.WriteLine(" 1 ");

                    // A second alignment, now against the model grid, runs whenever any of start,
                    // end or step still differs by 0.01 or more after standardization.
                    if ((Math.Abs(sw[z] - ssw) >= 0.01) || (Math.Abs(sew - ew[z]) >= 0.01) || (Math.Abs(swi - wi[z]) >= 0.01))
                    {
                        // Splining is chosen only when the model range lies inside the current
                        // range (with 0.001 slack) and the current step is finer than the model
                        // step. Otherwise the spectrum is trimmed.
                        if (((sw[z] - ssw) >= -0.001) && ((sew - ew[z]) >= -0.001) && (swi < wi[z]) == true)
                        {
                            // interpolate spectrum
                            double[] wave1 = new double[cnw];
                            double[] spec1 = new double[cnw];
                            // The nw[z] interpolated values are written back into spect, which was
                            // sized spc.nw. A model with more points than the measurement would
                            // make that write throw, and the catch below would then return -201.
                            double[] zz = new double[nw[z]];
                            for (int dc = 0; dc < cnw; dc++)
                            {
                                wave1[dc] = ssw + dc * swi;
                                spec1[dc] = spect[dc];
                            }
                            for (int dx = 0; dx < nw[z]; dx++)
                            {
                                zz[dx] = sw[z] + dx * wi[z];
                            }
                            zz = NaturalCubicSpline(wave1, spec1, zz);
                            for (int dx = 0; dx < nw[z]; dx++)
                            {
                                spect[dx] = (float)zz[dx];
                            }
                            cnw = nw[z];
                            ssw = sw[z];
                            sew = ew[z];

                        }
                        else
                        {
                            // preskip and postskip are class fields. When neither end is off by a
                            // whole model step, they are not reassigned here and keep the values
                            // they already held. The direction test reads the measured spc.sw and
                            // spc.ew, not the current ssw and sew.
                            if ((Math.Abs(sew - ew[z]) >= (float)wi[z]) || (Math.Abs(sw[z] - ssw) >= (float)wi[z]))
                            {
                                if (spc.sw < spc.ew)
                                {
                                    preskip = (int)((sw[z] - ssw) / wi[z]);
                                    postskip = (int)((sew - ew[z]) / wi[z]);
                                }
                                else
                                {
                                    preskip = (int)((ssw - sw[z]) / wi[z]);
                                    postskip = (int)((ew[z] - sew) / wi[z]);
                                }
                            }

                            if ((preskip + postskip) != 0)
                            {
                                // Shifting within the same array works front to back because the
                                // source index ik + preskip is never below the destination ik.
                                for (int ik = 0; ik < (cnw - preskip - postskip); ik++) spect[ik] = spect[ik + preskip];
                                cnw = cnw - preskip - postskip;
                                ssw = sw[z];
                                sew = ew[z];
                            }
                        }
                    }

                    if (debug) System.Console.Out.WriteLine(" 2 ");

                    // The model's own detector-change point replaces the value derived from the
                    // measurement before pretreat runs.
                    detectorChange = nw1[z];

                    // Raises each point to the power transx. Example: with transx 2, a value of
                    // 0.5 becomes 0.25, while transx 1 leaves the spectrum as it is.
                    for (int end = 0; end < cnw; end++)
                        spect[end] = (float)Math.Pow((double)spect[end], (double)transx[z]);

                    if (debug) System.Console.Out.WriteLine(" 3 ");
                    // Pretreats with the PCA-specific settings: scatter mode pcascatt, the five
                    // pcader values, pcamscmean and ww[0]. datb then holds the pretreated spectrum
                    // on the cnw-point grid.
                    datb = pretreat(spect, 1, cnw, pcascatt, pcader[0], pcader[1], pcader[2], pcader[3], pcader[4], 0, pcamscmean, null, ww[0], detectorChange);

                    if (debug) System.Console.Out.WriteLine(" 4 ");

                    //prepare graph for transient spectrum
                    for (int h = 0; h < Eigenvalues.Length; h++)
                    {
                        l_H[sk][h] = new float[1];

                        int p = 0;
                        // Selects every rf-th point from preoffset up to, but not including, cnw -
                        // postoffset. p counts the selected points and indexes pcamean, pcasd and
                        // weights. Example: cnw 10, preoffset 2, postoffset 1 and rf 3 select k =
                        // 2, 5, 8 as p = 0, 1, 2.
                        for (int k = preoffset; k < cnw - postoffset; k++)
                        {
                            if ((k - preoffset) % rf[z] == 0)
                            {
                                // A standard deviation at or below 1e-7 is treated as zero. That
                                // point is only centered, not divided, so the score cannot blow
                                // up.
                                if (Math.Abs(pcasd[p]) > 1e-7)
                                {
                                    // erg[sk][h] starts at 0 from its array allocation and
                                    // collects the weighted, standardized deviation of each
                                    // selected point.
                                    erg[sk][h] = erg[sk][h] + (datb[k] - pcamean[p]) / (double)pcasd[p] * weights[h][p][0];
                                }
                                else
                                {
                                    erg[sk][h] = erg[sk][h] + (datb[k] - pcamean[p]) * weights[h][p][0];
                                }
                                p++;
                                Console.WriteLine(p.ToString() + " " + k.ToString());
                            }
                        }
                    }
                }
                // A second pass runs once all raw scores exist. It stores them as floats and
                // builds the cumulative distance in component order.
                l_scores = new float[spc.ns][][];
                double[] ss = new double[spc.ns];
                for (int hy = 0; hy < spc.ns; hy++)
                {
                    l_scores[hy] = new float[Eigenvalues.Length][];
                    for (int h = 0; h < Eigenvalues.Length; h++)
                    {
                        l_scores[hy][h] = new float[1];
                        l_scores[hy][h][0] = (float)erg[hy][h];
                        // Each term divides the squared score by its eigenvalue, so a zero
                        // eigenvalue would give an infinite or NaN distance.
                        ss[hy] = ss[hy] + erg[hy][h] * erg[hy][h] / Eigenvalues[h];
                        l_H[hy][h][0] = (float)((ss[hy]) / (h + 1));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.Out.WriteLine(ex.Message + "\n" + ex.StackTrace);
                // Any exception along the way lands here. The fields assigned before the failure
                // keep their partly filled contents.
                return (-201);
            }
            return (0);
        }

        /// <summary>
        /// Produces one linear-regression prediction per sample and component in l_erg[s][c][0],
        /// and a leverage-like value in l_H[s][c][0]. For each component, a fresh copy of the
        /// spectrum is aligned to that component's grid and pretreated. The prediction is the
        /// intercept plus coefficient-weighted deviations of chosen points from their means. Or,
        /// when nr is set, it is built from ratios of two differently pretreated points. Log
        /// back-transform, slope pivot around eqa_mean, bias and optional zeroing follow in that
        /// order.
        /// </summary>
        public int calculateMLR(Spectra spc)   // Multiple Linear Regression
        {
            if (debug) System.Console.Out.WriteLine("calculate MLR");
            try
            {
                float[] spect = new float[spc.nw];
                float[] specta = new float[spc.nw];
                float[] spectsg = new float[spc.nw];
                float[] datb = new float[spc.nw];
                float[] datb1;
                l_erg = new float[spc.ns][][];
                l_H = new float[spc.ns][][];
                float[] dt1, dt2;
                int detectorChange;

                if (debug) System.Console.Out.WriteLine("ns: " + spc.ns.ToString() + "\t " + nc.ToString());
                for (int sk = 0; sk < spc.ns; sk++)
                {
                    l_erg[sk] = new float[nc][];
                    l_H[sk] = new float[nc][];
                    for (int end = 0; end < spc.nw; end++) specta[end] = spc.l_spect[sk, end];
                    for (int aa = 0; aa < nc; aa++)
                    {
                        float erg1 = 0;
                        l_erg[sk][aa] = new float[1];
                        l_H[sk][aa] = new float[1];
                        // Each component works on its own copy, so its standardization, splining
                        // and power transform do not carry into the next component.
                        float[] specta1 = new float[spc.nw];
                        for (int i = 0; i < spc.nw; i++) specta1[i] = specta[i];
                        float ssw = spc.sw, sew = spc.ew, swi = spc.wi;
                        int cnw = spc.nw;
                        detectorChange = spc.nw1;
                        if (debug) System.Console.Out.WriteLine("spc:   " + cnw.ToString() + "\t" + ssw.ToString() + "\t" + sew.ToString() + "\t" + wis.ToString() + "\t" + detectorChange.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                        if (debug) System.Console.Out.WriteLine("model: " + nw[aa].ToString() + "\t" + sw[aa].ToString() + "\t" + ew[aa].ToString() + "\t" + wi[aa].ToString() + "\t" + detectorChange.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                        if ((debug) && (std_flag[aa])) System.Console.Out.WriteLine("STD:   " + nws.ToString() + "\t" + sws.ToString() + "\t" + ews.ToString() + "\t" + wis.ToString() + "\t" + preskip_STD.ToString() + "\t" + postskip_STD.ToString());
                        // matchstdspc returns the standardized spectrum together with its point
                        // count, grid and detector-change index. All of them replace the local
                        // trackers.
                        if (std_flag[aa])
                        {
                            STDans res = matchstdspc(specta, spc.sw, spc.ew, spc.wi, spc.nw, aa, cnw, ssw, sew, swi, detectorChange);
                            specta1 = res.specta; cnw = res.wave; ssw = res.ssw; sew = res.sew; swi = res.swi; detectorChange = res.dcj;
                        }

                        // Resamples onto the component's grid when start, end or step still differ
                        // by 0.01 or more. The trackers are then set to the model grid.
                        if ((Math.Abs((sw[aa]) - ssw) >= 0.01) || (Math.Abs(sew - (ew[aa])) >= 0.01) || (Math.Abs(swi - wi[aa]) >= 0.01))
                        {
                            STDans res = SpLine(specta1, ssw, swi, cnw, sw[aa], wi[aa], nw[aa], detectorChange);
                            specta1 = res.specta; detectorChange = res.dcj;
                            cnw = nw[aa]; ssw = sw[aa]; sew = ew[aa]; swi = wi[aa]; 
                        }
                        if (debug) System.Console.Out.WriteLine("spc:   " + cnw.ToString() + "\t" + ssw.ToString() + "\t" + sew.ToString() + "\t" + swi.ToString() + "\t" + detectorChange.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                        if (debug) System.Console.Out.WriteLine("Model: " + nw[aa].ToString() + "\t" + sw[aa].ToString() + "\t" + ew[aa].ToString() + "\t" + wi[aa].ToString() + "\t" + detectorChange.ToString() + "\t" + preskip.ToString() + "\t" + postskip.ToString());
                        // datb1 is a zero-filled array of nw[aa] points. The ratio branch passes
                        // it to pretreat in the slot where the plain branch passes mscmean[aa].
                        datb1 = new float[nw[aa]];

                        detectorChange = nw1[aa];
                        if (!nr[aa])
                        {
                            for (int i = 0; i < cnw; i++) specta1[i] = (float)Math.Pow((double)specta1[i], (double)transx[aa]);
                            datb = specta1;
                            datb = pretreat(specta1, 1, cnw, scatt[aa], der[aa, 0], der[aa, 1], der[aa, 2], der[aa, 3], der[aa, 4], signal[aa], mscmean[aa], emscmean[aa], ww[aa], detectorChange);

                            H = 0;
                            // The sum starts from the intercept b0, and the leverage H is a field
                            // reset to 0 for each component.
                            erg1 = b0[aa][0];

                            for (int k = 0; k < fact[aa]; k++)
                            {
                                // dp holds 1-based point numbers, hence the - 1. Example: dp 1
                                // reads datb[0].
                                erg1 = erg1 + (datb[dp[aa][k] - 1] - XMean[aa][k]) * bs[aa][k][0];
                                // A point only adds to H when a standard deviation exists for it
                                // and is non-zero. So H is the sum of squared standardized
                                // deviations over those points only.
                                if ((XSd != null) && (XSd[aa] != null) && (XSd[aa][k] != 0))
                                {
                                    H = H + (datb[dp[aa][k] - 1] - XMean[aa][k]) * (datb[dp[aa][k] - 1] - XMean[aa][k]) / (XSd[aa][k] * XSd[aa][k]);
                                }
                            }
                        }
                        else
                        {
                            H = 0;
                            erg1 = b0[aa][0];
                            for (int i = 0; i < fact[aa]; i++)
                            {
                                // Numerator and denominator come from two pretreat runs with their
                                // own derivative order, gap and smoothing settings. No power
                                // transform is applied in this branch, and H stays 0.
                                dt1 = pretreat(specta1, 1, cnw, scatt[aa], 2, nder[aa][i], ngap[aa][i], nsm[aa][i], 0, 0, datb1, null, ww[aa], detectorChange);
                                dt2 = pretreat(specta1, 1, cnw, scatt[aa], 2, dnder[aa][i], dngap[aa][i], dnsm[aa][i], 0, 0, datb1, null, ww[aa], detectorChange);
                                erg1 = erg1 + (dt1[dp[aa][i] - 1] / dt2[dndp[aa][i] - 1] * bs[aa][i][0]);
                            }
                        }
                        // A log10-transformed y variable is taken back from the log: 10 ^ result.
                        if (logValue[aa]) erg1 = (float)Math.Pow(10, (double)erg1);

                        // Pivots the result around eqa_mean, so a value equal to the mean stays
                        // put. Example: result 12, mean 10, slope 1.5 give 18 - 5 = 13, while a
                        // result of 10 gives 15 - 5 = 10.
                        erg1 = erg1 * slope[aa] - eqa_mean[aa] * (slope[aa] - 1);
                        erg1 = erg1 + bias[aa];
                        // With zeroing on, a negative prediction is replaced by 0.0000001 rather
                        // than exactly zero.
                        if (zeroing && erg1 < 0) erg1 = 0.0000001F;
                        l_erg[sk][aa][0] = erg1;
                        // H is averaged over the fact[aa] terms. A fact of 0 would divide by zero
                        // and give NaN or infinity, not an exception.
                        l_H[sk][aa][0] = (float)H / fact[aa];
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.Out.WriteLine(ex.Message + "\n" + ex.StackTrace);
                return (-201);
            }
            return (0);
        }

        /// <summary>
        /// Fills the last formular.Count columns of ergb for each of nss rows, using formula
        /// strings that name earlier columns. Columns are computed left to right, so a formula may
        /// use any column before its own, including earlier formula columns of the same row.
        /// Example: ncc 5 with two formulas fills columns 3 and 4, and column 4 may use the value
        /// just computed for column 3. Always returns 0.
        /// </summary>
        public int calculateCalc(List<String> name, List<String> formular, int nss, int ncc, float[][] ergb)
        {
            for (int k = 0; k < nss; k++)
            {
                for (int i = (ncc - formular.Count); i < ncc; i++)
                {
                    // now calculate everything that is in special model
                    float c = 0;
                    string calcstring = formular[i - (ncc - formular.Count)];
                    calcstring = SY_Prepare(calcstring);
                    for (int j = 0; j < i; j++)
                    {
                        // Only names with a space on each side are replaced, as laid out by
                        // SY_Prepare. The values are written with float.ToString(), so the decimal
                        // separator follows the current culture.
                        calcstring = calcstring.Replace(" " + name[j] + " ", " " + ergb[k][j].ToString() + " ");
                    }
                    calcstring = SY_PrepareIF(calcstring);

                    try
                    {
                        c = (float)SY_Execute(calcstring);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while evaluating, such as a name that was never replaced,
                        // gives the value 999.999 for that cell instead of stopping the row.
                        c = 999.999F;
                    }
                    if (zeroing && c < 0) c = 0.0000001F;
                    // Results are written into the caller's ergb in place, so later columns of the
                    // same row read them.
                    ergb[k][i] = c;
                }
            }
            return (0);
        }

        public int calculateLOCAL(Spectra spc)
        {
            if (debug) System.Console.Out.WriteLine("calculate LOCAL");

            // spc is handed to RunWorkerAsync and reaches localWorker_DoWork as its argument. That
            // handler is where the local calculation itself happens.
            BackgroundWorker w = new BackgroundWorker();
            w.WorkerReportsProgress = true;
            w.DoWork += new DoWorkEventHandler(localWorker_DoWork);
            w.ProgressChanged += new ProgressChangedEventHandler(localWorker_ProgressChanged);
            w.RunWorkerCompleted += new RunWorkerCompletedEventHandler(localWorker_RunWorkerCompleted);
            // Returns at once. Results arrive through the localWorker event handlers, not through
            // this return value; running stays true until the worker has finished.
            running = true;
            w.RunWorkerAsync(spc);
            return 0;
        }

        /// <summary>
        /// Predicts each sample with each component's support vector machine: align, pretreat, take
        /// every rf-th point, score, then shift by eqa_mean and apply the slope pivot and bias.
        /// Only l_erg receives values. l_H, l_nH and l_Neighbor get one-element entries that this
        /// method leaves at their defaults. running is set true on entry and false only on the
        /// error path.
        /// </summary>
        public int calculateSVM(Spectra spc)
        {
            if (debug) System.Console.Out.WriteLine("calculate SVM");
            running = true;
            try
            {
                float[] spect = new float[spc.nw];
                float[] spectsg = new float[spc.nw];
                float[] specta = new float[spc.nw];
                int detectorChange;
                l_erg = new float[spc.ns][][];
                l_H = new float[spc.ns][][];
                l_nH = new float[spc.ns][][];
                l_Neighbor = new string[spc.ns][][];
                float[] dt1;

                for (int sk = 0; sk < spc.ns; sk++)
                {
                    l_erg[sk] = new float[nc][];
                    l_H[sk] = new float[nc][];
                    l_nH[sk] = new float[nc][];
                    l_Neighbor[sk] = new string[nc][];
                    for (int end = 0; end < spc.nw; end++) specta[end] = spc.l_spect[sk, end];
                    for (int m = 0; m < nc; m++)
                    {
                        // erg is a class field, reset to a one-element array for each component.
                        erg = new float[1];
                        l_erg[sk][m] = new float[1];
                        l_H[sk][m] = new float[1];
                        l_nH[sk][m] = new float[1];
                        l_Neighbor[sk][m] = new string[1];
                        float[] specta1 = new float[spc.nw];
                        for (int i = 0; i < spc.nw; i++) specta1[i] = specta[i];
                        float ssw = spc.sw, sew = spc.ew, swi = spc.wi;
                        int cnw = spc.nw;
                        detectorChange = spc.nw1;

                        if (std_flag[m])
                        {
                            // Standardization starts from the unmodified measured copy specta
                            // together with the measured grid.
                            STDans res = matchstdspc(specta, spc.sw, spc.ew, spc.wi, spc.nw, m, cnw, ssw, sew, swi, detectorChange);
                            specta1 = res.specta; cnw = res.wave; ssw = res.ssw; sew = res.sew; swi = res.swi; detectorChange = res.dcj;
                        }

                        if ((Math.Abs(sw[m] - ssw) >= 0.01) || (Math.Abs(sew - ew[m]) >= 0.01) || (Math.Abs(swi - wi[m]) >= 0.01))
                        {
                            STDans res = SpLine(specta1, ssw, swi, cnw, sw[m], wi[m], nw[m], detectorChange);
                            specta1 = res.specta; detectorChange = res.dcj;
                            cnw = nw[m]; ssw = sw[m]; sew = ew[m]; swi = wi[m];
                        }

                        detectorChange = nw1[m];
                        dt1 = pretreat(specta1, 1, cnw, scatt[m], der[m, 0], der[m, 1], der[m, 2], der[m, 3], der[m, 4], signal[m], mscmean[m], emscmean[m], ww[m], detectorChange);

                        int reducedCount = 0;
                        // Counts the points used as SVM inputs. Example: cnw 10, preoffset 1,
                        // postoffset 1, rf 2 selects k = 1, 3, 5, 7, so reducedCount = 4.
                        for (int k = preoffset; k < cnw; k++)
                        {
                            if ((k - preoffset) % rf[m] == 0 && k < (cnw - postoffset)) reducedCount++;
                        }
                        double[] intab = new double[reducedCount];
                        // Point k of the input is pretreated point k * rf + preoffset, so the
                        // input keeps the same point order as the counting loop above.
                        for (int k = 0; k < reducedCount; k++) intab[k] = dt1[k * rf[m] + preoffset];
                        // The SVM is fed the selected pretreated points in order, and its input
                        // length must equal reducedCount.
                        double erg1 = svm[m].Score(intab);

                        // The SVM score is shifted up by eqa_mean before the slope pivot, which
                        // treats the score as a deviation from the mean.
                        erg1 += eqa_mean[m];
                        erg1 = erg1 * slope[m] - eqa_mean[m] * (slope[m] - 1);
                        erg1 = erg1 + bias[m];
                        l_erg[sk][m][0] = (float)erg1;
                    }
                }
            }
            catch (Exception ex)
            {
                // running is reset only here. A successful run leaves it true.
                running = false;
                System.Console.Out.WriteLine(ex.Message + "\n" + ex.StackTrace);
                return (-201);
            }
            return (0);
        }

        /// <summary>
        /// Same alignment and point selection as calculateSVM, but the inputs go through a neural
        /// network. Each input is first scaled from its training range Minx..Maxx to 0..1. The
        /// network output is scaled from 0..1 back to YMin..YMax. Then the slope pivot and bias are
        /// applied, without the eqa_mean shift that the SVM path adds.
        /// </summary>
        public int calculateANN(Spectra spc)
        {
            if (debug) System.Console.Out.WriteLine("calculate ANN");
            running = true;
            try
            {
                float[] spect = new float[spc.nw];
                float[] spectsg = new float[spc.nw];
                float[] specta = new float[spc.nw];
                int detectorChange;
                l_erg = new float[spc.ns][][];
                l_H = new float[spc.ns][][];
                l_nH = new float[spc.ns][][];
                l_Neighbor = new string[spc.ns][][];
                float[] dt1;

                for (int sk = 0; sk < spc.ns; sk++)
                {
                    l_erg[sk] = new float[nc][];
                    l_H[sk] = new float[nc][];
                    l_nH[sk] = new float[nc][];
                    l_Neighbor[sk] = new string[nc][];
                    for (int end = 0; end < spc.nw; end++) specta[end] = spc.l_spect[sk, end];
                    for (int m = 0; m < nc; m++)
                    {
                        erg = new float[1];
                        l_erg[sk][m] = new float[1];
                        l_H[sk][m] = new float[1];
                        l_nH[sk][m] = new float[1];
                        l_Neighbor[sk][m] = new string[1];
                        float ssw = spc.sw, sew = spc.ew, swi = spc.wi;
                        int cnw = spc.nw;
                        double[] erg1;
                        detectorChange = spc.nw1;
                        float[] specta1 = new float[spc.nw];

                        for (int i = 0; i < cnw; i++) specta1[i] = specta[i];

                        if (std_flag[m])
                        {
                            STDans res = matchstdspc(specta, spc.sw, spc.ew, spc.wi, spc.nw, m, cnw, ssw, sew, swi, detectorChange);
                            specta1 = res.specta; cnw = res.wave; ssw = res.ssw; sew = res.sew; swi = res.swi; detectorChange = res.dcj;
                        }

                        if ((Math.Abs(sw[m] - ssw) >= 0.01) || (Math.Abs(sew - ew[m]) >= 0.01) || (Math.Abs(swi - wi[m]) >= 0.01))
                        {
                            STDans res = SpLine(specta1, ssw, swi, cnw, sw[m], wi[m], nw[m], detectorChange);
                            specta1 = res.specta; detectorChange = res.dcj;
                            cnw = nw[m]; ssw = sw[m]; sew = ew[m]; swi = wi[m];
                        }

                        detectorChange = nw1[m];
                        dt1 = pretreat(specta1, 1, cnw, scatt[m], der[m, 0], der[m, 1], der[m, 2], der[m, 3], der[m, 4], signal[m], mscmean[m], emscmean[m], ww[m], detectorChange);

                        double[] intab = null;
                        int reducedCount = 0;
                        // The loop runs up to spc.nw, but the k < cnw - postoffset test caps the
                        // count, so the model grid still bounds the selection.
                        for (int k = preoffset; k < spc.nw; k++)
                        {
                            if ((k - preoffset) % rf[m] == 0 && k < (cnw - postoffset)) reducedCount++;
                        }
                        intab = new double[reducedCount];
                        for (int k = 0; k < reducedCount; k++) intab[k] = dt1[k * rf[m] + preoffset];
                        // Linear rescale of each input. Example: Minx 0.2, Maxx 0.6 and a value of
                        // 0.4 give 0.5. Values outside the training range fall outside 0..1.
                        for (int k = 0; k < reducedCount; k++) intab[k] = Accord.Math.Vector.Scale(intab[k], new Accord.DoubleRange(Minx[m][k], Maxx[m][k]), new Accord.DoubleRange(0, 1));

                        // The first network output is mapped back to the y range. Example: YMin
                        // 10, YMax 20 and an output of 0.3 give 13.
                        erg1 = Accord.Math.Vector.Scale(network[m].Compute(intab), new Accord.DoubleRange(0, 1), new Accord.DoubleRange(YMin[m], YMax[m]));
                        erg1[0] = erg1[0] * slope[m] - eqa_mean[m] * (slope[m] - 1);
                        erg1[0] = erg1[0] + bias[m];
                        l_erg[sk][m][0] = (float)erg1[0];
                    }
                }
            }
            catch (Exception ex)
            {
                running = false;
                System.Console.Out.WriteLine(ex.Message + "\n" + ex.StackTrace);
                return (-201);
            }
            return (0);
        }

        /// <summary>
        /// Assigns each sample a class per component and stores the class number in l_erg, the
        /// per-class distances or range counts in l_H, and a class name in l_Neighbor. Inputs are
        /// either PCA scores or the selected pretreated points. An SVM subtype decides through mcs.
        /// Otherwise the class whose own PCA model gives the smallest mean
        /// squared-score-over-eigenvalue distance wins. There is no catch here, so exceptions,
        /// including from short.Parse, reach the caller. l_nH entries stay at their defaults.
        /// </summary>
        public int calculateDA(Spectra spc)
        {
            running = true;
            int detectorChange;
            float[] spect = new float[spc.nw];
            float[] spectsg = new float[spc.nw];
            float[] specta = new float[spc.nw];
            l_erg = new float[spc.ns][][];
            l_H = new float[spc.ns][][];
            l_nH = new float[spc.ns][][];
            l_Neighbor = new string[spc.ns][][];
            float[] dt1;
            string[][] neig = new string[nc][];
            // Each component's substitution text is split into lines. These are later searched to
            // turn a class number into a name.
            for (int i = 0; i < nc; i++) { neig[i] = substitution[i].Split('\n'); }

            for (int i = 0; i < spc.ns; i++)
            {
                l_erg[i] = new float[nc][];
                l_H[i] = new float[nc][];
                l_nH[i] = new float[nc][];
                l_Neighbor[i] = new string[nc][];
                for (int k = 0; k < spc.nw; k++) specta[k] = spc.l_spect[i, k];

                for (int m = 0; m < nc; m++)
                {
                    erg = new float[1];
                    l_erg[i][m] = new float[1];
                    l_nH[i][m] = new float[1];
                    l_Neighbor[i][m] = new string[1];

                    int cnw = spc.nw;
                    float ssw = spc.sw, sew = spc.ew, swi = spc.wi;
                    detectorChange = spc.nw1;
                    float[] specta1 = new float[spc.nw];

                    for (int k = 0; k < cnw; k++) specta1[k] = specta[k];

                    if (std_flag[m])
                    {
                        STDans res = matchstdspc(specta, spc.sw, spc.ew, spc.wi, spc.nw, m, cnw, ssw, sew, swi, detectorChange);
                        specta1 = res.specta; cnw = res.wave; ssw = res.ssw; sew = res.sew; swi = res.swi; detectorChange = res.dcj;
                    }

                    if ((Math.Abs(sw[m] - ssw) >= 0.01) || (Math.Abs(sew - ew[m]) >= 0.01) || (Math.Abs(swi - wi[m]) >= 0.01))
                    {
                        STDans res = SpLine(specta1, ssw, swi, cnw, sw[m], wi[m], nw[m], detectorChange);
                        specta1 = res.specta; detectorChange = res.dcj;
                        cnw = nw[m]; ssw = sw[m]; sew = ew[m]; swi = wi[m];
                    }

                    detectorChange = nw1[m];

                    dt1 = pretreat(specta1, 1, cnw, scatt[m], der[m, 0], der[m, 1], der[m, 2], der[m, 3], der[m, 4], signal[m], mscmean[m], emscmean[m], ww[m], detectorChange);

                    double[] intab = null;
                    // For models whose UID begins with "PCA scores", the inputs are the global PCA
                    // scores. A point is used when its pcaoi character is neither '0' nor NUL, and
                    // p counts the used points into pcamean, pcasd and weights.
                    if (UID[m].StartsWith("PCA scores"))
                    {
                        intab = new double[Eigenvalues.Length];
                        for (int k = 0; k < Eigenvalues.Length; k++)
                        {
                            int p = 0;
                            for (int j = 0; j < spc.nw; j++)
                            {
                                if (pcaoi[j] != '0' && pcaoi[j] != (char)0)
                                {
                                    if (Math.Abs(pcasd[p]) > 1e-7)
                                    {
                                        intab[k] = intab[k] + (dt1[j] - pcamean[p]) / pcasd[p] * weights[k][p][0];
                                    }
                                    else
                                    {
                                        intab[k] = intab[k] + (dt1[j] - pcamean[p]) * weights[k][p][0];
                                    }
                                    p++;
                                }
                            }
                        }
                    }
                    else
                    {
                        int reducedCount = 0;
                        for (int k = preoffset; k < spc.nw; k++)
                        {
                            if ((k - preoffset) % rf[m] == 0 && k < (cnw - postoffset)) reducedCount++;
                        }
                        intab = new double[reducedCount];
                        for (int k = 0; k < reducedCount; k++) intab[k] = dt1[k * rf[m] + preoffset];
                    }
                    if (subtype[m] == "SVM")
                    {
                        // For each class k, l_H counts how many inputs lie below
                        // d3array[m][k][j][0] or above d3array[m][k][j][4]. Example: with three
                        // inputs, one below its lower bound and one above its upper bound, the
                        // count is 2.
                        l_H[i][m] = new float[d3array[m].Length];
                        var decision = mcs[m].Decide(intab);
                        var log = mcs[m].LogLikelihoods(intab);
                        var pr = mcs[m].Probabilities(intab);
                        for (int k = 0; k < d3array[m].Length; k++)
                        {
                            int cc = 0;
                            for (int j = 0; j < intab.Length; j++)
                            {
                                if (d3array[m][k][j][0] > intab[j]) cc++;
                                if (d3array[m][k][j][4] < intab[j]) cc++;
                            }
                            l_H[i][m][k] = cc;
                        }
                        l_erg[i][m][0] = (float)decision;
                    }
                    else
                    {
                        // l_H is sized by d3array[m].Length but filled for each of the
                        // l_pca[m].Count class models. There must be at least as many d3array
                        // entries as class models.
                        l_H[i][m] = new float[d3array[m].Length];

                        for (int k = 0; k < l_pca[m].Count; k++)
                        {
                            double[] erg1 = new double[l_pca[m][k].Eigenvalues.Length];
                            for (int j = 0; j < l_pca[m][k].Eigenvalues.Length; j++)
                            {
                                for (int h = 0; h < eqa_nw[m]; h++)
                                {
                                    // Only the first eqa_nw[m] inputs are centered on the class
                                    // means and projected onto each component vector.
                                    erg1[j] = erg1[j] + (intab[h] - l_pca[m][k].Means[h]) * l_pca[m][k].ComponentVectors[j][h];
                                }
                            }
                            double ss = 0;
                            for (int j = 0; j < l_pca[m][k].NumberOfOutputs; j++)
                            {
                                ss = ss + erg1[j] * erg1[j] / l_pca[m][k].Eigenvalues[j];
                            }
                            // The distance is the mean of score squared over eigenvalue across the
                            // model's outputs.
                            l_H[i][m][k] = (float)(ss / l_pca[m][k].NumberOfOutputs);
                        }
                        // Picks the class with the smallest distance. Ties keep the lower index.
                        // Example: distances 1.2, 0.8, 0.8 give class 1.
                        int min = 0;
                        for (int k = 1; k < l_pca[m].Count; k++)
                        {
                            if (l_H[i][m][k] < l_H[i][m][min]) min = k;
                        }

                        l_erg[i][m][0] = min;
                    }
                    l_Neighbor[i][m][0] = "";
                    // The class number is cast from l_erg to match it against the number at the
                    // end of each substitution line.
                    int numin = (int)l_erg[i][m][0];
                    // Lines are checked in order with no early exit, so when several lines carry
                    // the same number, the last one sets the name. A line whose number part is not
                    // a valid short makes short.Parse throw.
                    for (int k = 0; k < neig[m].Length; k++)
                    {
                        // Splitting on both '-' and '>' turns each "->" into an empty piece.
                        // Example: "A->1->2" gives ["A", "", "1", "", "2"]. The class number is
                        // the text after the last "->" and the name the text before the first,
                        // so a name may hold a '-'.
                        string[] temp1 = neig[m][k].Split("->".ToCharArray());
                        if (temp1.Length > 2 && neig[m][k].LastIndexOf("->") == neig[m][k].IndexOf("->"))
                        {
                            if (numin == short.Parse(neig[m][k].Substring(neig[m][k].LastIndexOf("->") + 2)))
                            {
                                l_Neighbor[i][m][0] = neig[m][k].Substring(0, neig[m][k].IndexOf("->"));
                            }
                        }
                        else if (temp1.Length > 3 && numin == short.Parse(neig[m][k].Substring(neig[m][k].LastIndexOf("->") + 2)))
                        {
                            l_Neighbor[i][m][0] = neig[m][k].Substring(0, neig[m][k].IndexOf("->"));
                        }
                    }
                }
            }
            return (0);
        }

        /// <summary>
        /// Forwards with dc set to the start wavelength sw and with empty sn and stdname.
        /// </summary>
        public int predict(float[] spect, int wave, float sw, float ew, string xUnit, string yUnit, int type)
        {
            return (predict(spect, wave, sw, ew, sw, xUnit, yUnit, "", "", type));
        }

        /// <summary>
        /// Forwards with dc set to sw, keeping the given sn and stdname.
        /// </summary>
        public int predict(float[] spect, int wave, float sw, float ew, string xUnit, string yUnit, string sn, string stdname, int type)
        {
            return (predict(spect, wave, sw, ew, sw, xUnit, yUnit, sn, stdname, type));
        }

        /// <summary>
        /// Forwards with the given dc and with empty sn and stdname.
        /// </summary>
        public int predict(float[] spect, int wave, float sw, float ew, float dc, string xUnit, string yUnit, int type)
        {
            return (predict(spect, wave, sw, ew, dc, xUnit, yUnit, "", "", type));

        }
    }
}
