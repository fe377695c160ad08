using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Accord.Math.Optimization.Losses;
using ClosedXML.Excel;

namespace Alligator
{
	public partial class PredictionNew
	{
		/// <summary>
		/// Background-worker body: for every sample and every constituent it selects the nearest
		/// library spectra, fits a local PLS model with outlier passes, and stores the prediction
		/// and distance values in l_erg, l_H, l_nH and l_Neighbor. Any exception is written to the
		/// console and ends the whole run, so the result arrays can be partly filled.
		/// </summary>
		private void localWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				running = true;
				Spectra spectra = (Spectra)e.Argument;
				float[] array = new float[spectra.nw];
				float[] array2 = new float[spectra.nw];
				float[] array4 = new float[spectra.nw];
				ablspecta = new float[spectra.nw];
				l_erg = new float[spectra.ns][][];
				l_H = new float[spectra.ns][][];
				l_nH = new float[spectra.ns][][];
				l_Neighbor = new string[spectra.ns][][];
				DateTime now = DateTime.Now;
				string text = "Start 0: " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
				XLWorkbook xLWorkbook = null;
				IXLWorksheet iXLWorksheet = null;
				if (b_DetailedLOCALOutput)
				{
					// With no log directory, the workbook goes to the temp folder.
					if (logdir == "")
					{
						logdir = System.IO.Path.GetTempPath();
					}
					xLWorkbook = new XLWorkbook();
					iXLWorksheet = xLWorkbook.Worksheets.Add("Summary");
					iXLWorksheet.Cell(1, 1).Value = "Constituent";
					iXLWorksheet.Cell(2, 1).Value = "Name:";
					iXLWorksheet.Cell(4, 1).Value = "Samples in cal set::";
					iXLWorksheet.Cell(6, 1).Value = "Outlier runs:";
					iXLWorksheet.Cell(7, 1).Value = "Start factor:";
					iXLWorksheet.Cell(8, 1).Value = "Stop factor:";
				}
				if (debug)
				{
					Console.Out.WriteLine("calculate LOCAL: ");
				}
				for (int i = 0; i < spectra.ns; i++)
				{
					if (debug)
					{
						Console.Out.WriteLine("calculate LOCAL sample " + (i + 1));
					}
					now = DateTime.Now;
					text = text + "Start Probe " + (i + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nread spectra from db\n";
					string text2 = "\n" + (i + 1) + "/" + spectra.ns + "\t";
					l_erg[i] = new float[nc][];
					l_H[i] = new float[nc][];
					l_nH[i] = new float[nc][];
					l_Neighbor[i] = new string[nc][];
					for (int j = 0; j < spectra.nw; j++)
					{
						array2[j] = spectra.l_spect[i, j];
					}
					Spectra spectra2 = null;
					Serie serie = null;
					float[,] array5 = null;
					for (int k = 0; k < nc; k++)
					{
						if (debug)
						{
							Console.Out.WriteLine("calculate LOCAL nc " + (k + 1) + " " + nameeqa[k]);
						}
						now = DateTime.Now;
						int num = 0;
						if (subtype[k] == "nPLS")
						{
							num = 2;
						}
						else if (subtype[k] == "mPLS")
						{
							num = 2;
						}
						text = text + "Start Merkmal " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nonly spectra with lab data from db\n";
						if (b_DetailedLOCALOutput)
						{
							iXLWorksheet = xLWorkbook.Worksheets.ElementAt(0);
							iXLWorksheet.Cell(1, k * 3 + 3).Value = k + 1;
							iXLWorksheet.Cell(2, k * 3 + 3).Value = nameeqa[k];
							iXLWorksheet.Cell(4, k * 3 + 3).Value = NoSamples[k];
							iXLWorksheet.Cell(6, k * 3 + 3).Value = OutlierPasses[k];
							iXLWorksheet.Cell(7, k * 3 + 3).Value = StartFactor[k];
							iXLWorksheet.Cell(8, k * 3 + 3).Value = StopFactor[k];
							// Each constituent gets its own sheet. Every sample uses five columns,
							// starting at i*5+1, so samples sit side by side.
							if (xLWorkbook.Worksheets.Count < k + 2)
							{
								iXLWorksheet = xLWorkbook.Worksheets.Add((k + 1).ToString() + " " + nameeqa[k]);
							}
							else
							{
								iXLWorksheet = xLWorkbook.Worksheets.ElementAt(k + 1);
							}
							iXLWorksheet.Cell(1, i * 5 + 1).Value = "To predict:";
							iXLWorksheet.Cell(1, i * 5 + 3).Value = "Ref:";
							iXLWorksheet.Cell(2, i * 5 + 3).Value = "Pre:";
							iXLWorksheet.Cell(3, i * 5 + 3).Value = "gH:";
							iXLWorksheet.Cell(4, i * 5 + 3).Value = "nH:";
							iXLWorksheet.Cell(2, i * 5 + 1).Value = spectra.samplename;
						}
						float[] array6 = new float[spectra.nw];
						for (int l = 0; l < spectra.nw; l++)
						{
							array6[l] = array2[l];
						}
						erg = new float[FStopFactor[k]];
						l_erg[i][k] = new float[FStopFactor[k]];
						l_H[i][k] = new float[FStopFactor[k]];
						l_nH[i][k] = new float[FStopFactor[k]];
						l_Neighbor[i][k] = new string[FStopFactor[k]];
						float sw = spectra.sw;
						float ew = spectra.ew;
						float wi = spectra.wi;
						int num2 = spectra.nw;
						int num3 = nw1[k];
						if (debug)
						{
							Console.Out.WriteLine("spc:   " + num2 + "\t" + sw + "\t" + ew + "\t" + wis + "\t" + num3 + "\t" + preskip + "\t" + postskip);
						}
						if (debug)
						{
							Console.Out.WriteLine("model: " + nw[k] + "\t" + this.sw[k] + "\t" + this.ew[k] + "\t" + this.wi[k] + "\t" + num3 + "\t" + preskip + "\t" + postskip);
						}
						if (debug && std_flag[k])
						{
							Console.Out.WriteLine("STD:   " + nws + "\t" + sws + "\t" + ews + "\t" + wis + "\t" + preskip_STD + "\t" + postskip_STD);
						}
						if (debug)
						{
							Console.Out.WriteLine("specta:   " + array6[0] + " " + array6[1] + " " + array6[2] + " " + array6[3] + " " + array6[4] + " " + array6[5] + " ");
						}
						if (std_flag[k])
						{
							STDans sTDans = matchstdspc(array2, spectra.sw, spectra.ew, spectra.wi, spectra.nw, k, num2, sw, ew, wi, num3);
							array6 = sTDans.specta;
							num2 = sTDans.wave;
							sw = sTDans.ssw;
							ew = sTDans.sew;
							wi = sTDans.swi;
							num3 = sTDans.dcj;
						}
						// The spectrum is re-splined onto the model grid when start, end or
						// interval differs by 0.01 or more. This must come after the optional
						// standardisation, because that step can change the grid.
						if (!(Math.Abs(this.sw[k] - sw) < 0.01) || !(Math.Abs(ew - this.ew[k]) < 0.01) || !(Math.Abs(wi - this.wi[k]) < 0.01))
						{
							STDans sTDans2 = SpLine(array6, sw, wi, num2, this.sw[k], this.wi[k], nw[k], num3);
							array6 = sTDans2.specta;
							num3 = sTDans2.dcj;
							num2 = nw[k];
							sw = this.sw[k];
							ew = this.ew[k];
							wi = this.wi[k];
						}
						if (debug)
						{
							Console.Out.WriteLine("spc:   " + num2 + "\t" + sw + "\t" + ew + "\t" + wi + "\t" + num3 + "\t" + preskip + "\t" + postskip);
						}
						if (debug)
						{
							Console.Out.WriteLine("Model: " + nw[k] + "\t" + this.sw[k] + "\t" + this.ew[k] + "\t" + this.wi[k] + "\t" + num3 + "\t" + preskip + "\t" + postskip);
						}
						if (debug)
						{
							Console.Out.WriteLine("1  2");
						}
						if (l_db[k] != null)
						{
							spectra2 = l_db[k];
						}
						bool flag = false;
						bool flag2 = false;
						if (debug)
						{
							Console.Out.WriteLine(spectra2.fileid + " " + spectra2.fileinfo);
						}
						// A pretreated library must match the model's math treatment exactly, or
						// the run stops. The header after the prefix is compared as text with
						// Derivative-rf, or with the five der values.
						if ((spectra2.fileinfo ?? "").StartsWith("pretreated+reduced:"))
						{
							flag = true;
							flag2 = true;
							if (spectra2.fileinfo.Substring(20) != Derivative[k] + "-" + rf[k])
							{
								throw new Exception("Math treatment of pretreated DB '" + spectra2.fileid + "' is: " + spectra2.fileinfo.Substring(20) + "\r\n\r\nIt does not fit to model settings: " + Derivative[k] + "-" + rf[k] + "\n\n");
							}
						}
						else if ((spectra2.fileinfo ?? "").StartsWith("pretreated:"))
						{
							flag = true;
							flag2 = false;
							if (spectra2.fileinfo.Substring(12) != der[k, 0] + "," + der[k, 1] + "," + der[k, 2] + "," + der[k, 3] + "," + der[k, 4])
							{
								throw new Exception("Math treatment of pretreated DB '" + spectra2.fileid + "' is: " + spectra2.fileinfo.Substring(12) + "\r\n\r\nIt does not fit to model settings: " + der[k, 0] + "," + der[k, 1] + "," + der[k, 2] + "," + der[k, 3] + "," + der[k, 4] + "n\n");
							}
						}
						// A constituent without a repeat series has none; one that shares the
						// previous constituent's series was handed the same one.
						serie = rserie[k];
						if (serie != null)
						{
							array5 = new float[serie.Ns, serie.Nw];
						}
						if (debug)
						{
							Console.Out.WriteLine("1");
						}
						List<CVSample> list = new List<CVSample>();
						int num4 = 0;
						int num5 = -1;
						for (int l = 0; l < spectra2.nc; l++)
						{
							if (nameeqa[k] == spectra2.const_name[l])
							{
								num5 = l;
							}
						}
						// A constituent that the library does not contain is skipped. Its l_erg
						// entries stay at 0, and it adds no value to the output line.
						if (num5 == -1)
						{
							continue;
						}
						for (int m = 0; m < spectra2.ns; m++)
						{
							// Only library samples with a positive lab value are used. Zero or
							// negative values are taken to mean the value is missing.
							if (!(spectra2.l_lab[m, num5] > 0.0))
							{
								continue;
							}
							CVSample cVSample = new CVSample();
							cVSample.Name = spectra2.l_samplename[m];
							cVSample.ID = spectra2.l_sampleid[m];
							cVSample.Inn = new double[spectra2.nw];
							for (int n = 0; n < spectra2.nw; n++)
							{
								cVSample.Inn[n] = spectra2.l_spect[m, n];
							}
							cVSample.Out = spectra2.l_lab[m, num5];
							num4++;
							cVSample.Position = num4;
							list.Add(cVSample);
						}
						float[,] array7 = new float[num4, spectra2.nw];
						for (int p = 0; p < num4; p++)
						{
							for (int q = 0; q < spectra2.nw; q++)
							{
								array7[p, q] = (float)list.ElementAt(p).Inn[q];
							}
						}
						if (serie != null)
						{
							for (int r = 0; r < serie.Ns; r++)
							{
								for (int s = 0; s < serie.Nw; s++)
								{
									array5[r, s] = (float)serie.samples[r].Spect[s];
								}
							}
						}
						if (debug)
						{
							Console.Out.WriteLine("1");
						}
						if (b_DetailedLOCALOutput)
						{
							iXLWorksheet.Cell(4, i * 5 + 2).Value = "Max";
							iXLWorksheet.Cell(5, i * 5 + 2).Value = "Min";
							iXLWorksheet.Cell(6, i * 5 + 1).Value = "Selected samples:";
							iXLWorksheet.Cell(6, i * 5 + 2).Value = "ID:";
							iXLWorksheet.Cell(6, i * 5 + 3).Value = "Value:";
							iXLWorksheet.Cell(6, i * 5 + 4).Value = "Correl:";
						}
						text = text + " " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nmath treatment spectra\n";
						if (debug)
						{
							Console.Out.WriteLine("specta:   " + array6[0] + " " + array6[1] + " " + array6[2] + " " + array6[3] + " " + array6[4] + " " + array6[5] + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("pretreat:   " + scatt[k] + " " + der[k, 0] + " " + der[k, 1] + " " + der[k, 2] + " " + der[k, 3] + " " + der[k, 4] + " " + signal[k] + " " + mscmean[k] + " " + emscmean[k] + " " + num3 + " ");
						}
						// A copy, since pretreat may hand back its input and array6 is reused for the library below.
						array4 = pretreat((float[])array6.Clone(), 1, num2, scatt[k], der[k, 0], der[k, 1], der[k, 2], der[k, 3], der[k, 4], signal[k], mscmean[k], emscmean[k], ww[k], num3);
						if (debug)
						{
							Console.Out.WriteLine("2");
						}
						// Library spectra are pretreated here only when the library is not already
						// pretreated. Results are written back into array7 for the first num2
						// points.
						if (!flag)
						{
							for (int t = 0; t < num4; t++)
							{
								for (int u = 0; u < spectra2.nw; u++)
								{
									array6[u] = (float)array7[t, u];
								}
								array = pretreat(array6, 1, spectra2.nw, scatt[k], der[k, 0], der[k, 1], der[k, 2], der[k, 3], der[k, 4], signal[k], mscmean[k], emscmean[k], ww[k], num3);
								for (int v = 0; v < num2; v++)
								{
									array7[t, v] = array[v];
								}
							}
						}
						if (serie != null)
						{
							for (int w = 0; w < serie.Ns; w++)
							{
								for (int x = 0; x < serie.Nw; x++)
								{
									array6[x] = (float)array5[w, x];
								}
								array = pretreat(array6, 1, serie.Nw, scatt[k], der[k, 0], der[k, 1], der[k, 2], der[k, 3], der[k, 4], signal[k], mscmean[k], emscmean[k], ww[k], num3);
								for (int y = 0; y < num2; y++)
								{
									array5[w, y] = array[y];
								}
							}
						}
						// num6 counts the reduced points: every rf[k]-th from preoffset, stopping
						// before nw - postoffset. num7 counts the same points that also lie inside
						// the range with its two gaps. For example, nw=700, preoffset=0,
						// postoffset=0, rf=2 gives num6=350.
						int num6 = 0;
						for (int z = preoffset; z < nw[k]; z++)
						{
							if ((z - preoffset) % rf[k] == 0 && z < nw[k] - postoffset)
							{
								num6++;
							}
						}
						int num7 = 0;
						for (int aa = preoffset; aa < nw[k]; aa++)
						{
							if ((aa - preoffset) % rf[k] == 0 && aa < nw[k] - postoffset && sw + (float)aa * wi >= (float)range[k][0] && sw + (float)aa * wi <= (float)range[k][5] && (!(sw + (float)aa * wi > (float)range[k][1]) || !(sw + (float)aa * wi < (float)range[k][2])) && (!(sw + (float)aa * wi > (float)range[k][3]) || !(sw + (float)aa * wi < (float)range[k][4])))
							{
								num7++;
							}
						}
						if (debug)
						{
							Console.Out.WriteLine("ablspect:   " + array4[0] + " " + array4[1] + " " + array4[2] + " " + array4[3] + " " + array4[4] + " " + array4[5] + " ");
						}
						if (debug)
						{
							for (int ab = 0; ab < 10; ab++)
							{
								Console.Out.Write(ab + 1 + "\t");
							}
						}
						float[] array9 = new float[num6];
						for (int ad = 0; ad < num6; ad++)
						{
							array9[ad] = array4[ad * rf[k] + preoffset];
						}
						if (debug)
						{
							Console.Out.WriteLine("specta:   " + array6[0] + " " + array6[1] + " " + array6[2] + " " + array6[3] + " " + array6[4] + " " + array6[5] + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("1");
						}
						float[] array10 = new float[num7];
						int num11 = 0;
						for (int ae = preoffset; ae < nw[k]; ae++)
						{
							if ((ae - preoffset) % rf[k] == 0 && ae < nw[k] - postoffset && sw + (float)ae * wi >= (float)range[k][0] && sw + (float)ae * wi <= (float)range[k][5] && (!(sw + (float)ae * wi > (float)range[k][1]) || !(sw + (float)ae * wi < (float)range[k][2])) && (!(sw + (float)ae * wi > (float)range[k][3]) || !(sw + (float)ae * wi < (float)range[k][4])))
							{
								array10[num11] = array4[ae];
								num11++;
							}
						}
						if (debug)
						{
							Console.Out.WriteLine("spectab:   " + array10[0] + " " + array10[1] + " " + array10[2] + " " + array10[3] + " " + array10[4] + " " + array10[5] + " ");
						}
						array4 = array9;
						if (debug)
						{
							ablspecta = array9;
						}
						if (debug)
						{
							Console.Out.WriteLine("1 " + flag2 + " " + flag);
						}
						if (debug)
						{
							Console.Out.WriteLine("2 ccount " + num6 + " " + num7);
						}
						if (debug)
						{
							Console.Out.WriteLine("3 nw " + nw[k] + " " + spectra2.nw);
						}
						for (int num12 = 0; num12 < list.Count; num12++)
						{
							CVSample cVSample2 = list.ElementAt(num12);
							cVSample2.Inn = new double[num6];
							cVSample2.Inn2 = new double[num7];
							int num13;
							// A fully pretreated and reduced library (flag2) already holds one
							// value per kept point. Otherwise every rf[k]-th point from preoffset
							// is taken. Points outside range[k][0..5], or inside the gaps (1,2)
							// and (3,4), are set to zero rather than removed, so vector lengths
							// stay num6.
							if (!flag2)
							{
								for (int ad = 0; ad < num6; ad++)
								{
									cVSample2.Inn[ad] = array7[num12, ad * rf[k] + preoffset];
									if (!((float)sw + (float)(ad * rf[k] + preoffset) * wi < (float)range[k][0]) && !((float)sw + (float)(ad * rf[k] + preoffset) * wi > (float)range[k][5]) && (!((float)sw + (float)(ad * rf[k] + preoffset) * wi > (float)range[k][1]) || !((float)sw + (float)(ad * rf[k] + preoffset) * wi < (float)range[k][2])) && (!((float)sw + (float)(ad * rf[k] + preoffset) * wi > (float)range[k][3]) || !((float)sw + (float)(ad * rf[k] + preoffset) * wi < (float)range[k][4])))
									{
										continue;
									}
									cVSample2.Inn[ad] = 0.0;
								}
							}
							else
							{
								for (int ad = 0; ad < num6; ad++)
								{
									cVSample2.Inn[ad] = array7[num12, ad];
									if (!((float)sw + (float)(ad * rf[k] + preoffset) * wi < (float)range[k][0]) && !((float)sw + (float)(ad * rf[k] + preoffset) * wi > (float)range[k][5]) && (!((float)sw + (float)(ad * rf[k] + preoffset) * wi > (float)range[k][1]) || !((float)sw + (float)(ad * rf[k] + preoffset) * wi < (float)range[k][2])) && (!((float)sw + (float)(ad * rf[k] + preoffset) * wi > (float)range[k][3]) || !((float)sw + (float)(ad * rf[k] + preoffset) * wi < (float)range[k][4])))
									{
										continue;
									}
									cVSample2.Inn[ad] = 0.0;
								}
							}
							num13 = 0;
							if (!flag2)
							{
								for (int ae = preoffset; ae < nw[k]; ae++)
								{
									if ((ae - preoffset) % rf[k] == 0 && ae < nw[k] - postoffset && sw + (float)ae * wi >= (float)range[k][0] && sw + (float)ae * wi <= (float)range[k][5] && (!(sw + (float)ae * wi > (float)range[k][1]) || !(sw + (float)ae * wi < (float)range[k][2])) && (!(sw + (float)ae * wi > (float)range[k][3]) || !(sw + (float)ae * wi < (float)range[k][4])))
									{
										cVSample2.Inn2[num13] = array7[num12, ae];
										num13++;
									}
								}
							}
							else
							{
								for (int ae = 0; ae < num6; ae++)
								{
									if (sw + (float)(ae * rf[k] + preoffset) * wi >= (float)range[k][0] && sw + (float)(ae * rf[k] + preoffset) * wi <= (float)range[k][5] && (!(sw + (float)(ae * rf[k] + preoffset) * wi > (float)range[k][1]) || !(sw + (float)(ae * rf[k] + preoffset) * wi < (float)range[k][2])) && (!(sw + (float)(ae * rf[k] + preoffset) * wi > (float)range[k][3]) || !(sw + (float)(ae * rf[k] + preoffset) * wi < (float)range[k][4])))
									{
										cVSample2.Inn2[num13] = array7[num12, ae];
										num13++;
									}
								}
							}
							// Any SelectionRule other than 0 or 1 leaves Pre at its default, so
							// the sort order is then arbitrary.
							if (SelectionRule[k] == 0)
							{
								list[num12].Pre = Correlation(list[num12].Inn2, array10);
							}
							else if (SelectionRule[k] == 1)
							{
								double pre = 0.0;
								for (int af = 0; af < num13; af++)
								{
									pre += (list[num12].Inn2[af] - array10[af]) * (list[num12].Inn2[af] - array10[af]);
								}
								list[num12].Pre = pre;
							}
						}
						text = text + " " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nselect spectra\n";
						if (debug)
						{
							Console.Out.WriteLine("2 " + SelectionRule[k]);
						}
						// The order depends on the selection rule. Rule 0 is correlation, so the
						// highest values come first. Rule 1 is the squared distance, which is
						// re-sorted so the smallest come first. A first match with correlation 1
						// or distance 0 is taken to be the unknown itself and is dropped, and only
						// the first one is dropped.
						List<CVSample> list2 = list.OrderByDescending((CVSample o) => o.Pre).ToList();
						if (SelectionRule[k] == 0)
						{
							if (Math.Abs(list2[0].Pre - 1.0) < 1E-06)
							{
								list2.RemoveAt(0);
							}
						}
						else if (SelectionRule[k] == 1)
						{
							list2 = list.OrderBy((CVSample o) => o.Pre).ToList();
							if (Math.Abs(list2[0].Pre) < 1E-06)
							{
								list2.RemoveAt(0);
							}
						}
						if (list2.Count > NoSamples[k])
						{
							list2.RemoveRange(NoSamples[k], list2.Count - NoSamples[k]);
						}
						if (debug)
						{
							Console.Out.WriteLine("spectab:   " + array10[0] + " " + array10[1] + " " + array10[2] + " " + array10[3] + " " + array10[4] + " " + array10[5] + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + list.Count + " " + list2.Count + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + list2[0].Name + " " + list2[1].Name + " " + list2[2].Name);
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + list2[0].Out + " " + list2[1].Out + " " + list2[2].Out);
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + list2[0].Pre + " " + list2[1].Pre + " " + list2[2].Pre);
						}
						double[][] array11 = new double[NoSamples[k]][];
						double[][] array12 = new double[NoSamples[k]][];
						double[][] array13 = null;
						double[][] array14 = null;
						for (int ag = 0; ag < list2.Count; ag++)
						{
							array11[ag] = list2.ElementAt(ag).Inn;
							array12[ag] = new double[1];
							array12[ag][0] = list2.ElementAt(ag).Out;
							if (b_DetailedLOCALOutput)
							{
								iXLWorksheet.Cell(ag + 7, i * 5 + 1).Value = list2.ElementAt(ag).Name;
								iXLWorksheet.Cell(ag + 7, i * 5 + 2).Value = list2.ElementAt(ag).ID;
								iXLWorksheet.Cell(ag + 7, i * 5 + 3).Value = Math.Round(list2.ElementAt(ag).Out, 3);
								iXLWorksheet.Cell(ag + 7, i * 5 + 4).Value = Math.Round(list2.ElementAt(ag).Pre, 5);
							}
						}
						if (serie != null)
						{
							array13 = new double[serie.Ns][];
							array14 = new double[serie.Ns][];
							for (int ah = 0; ah < serie.Ns; ah++)
							{
								array13[ah] = new double[num6];
								array14[ah] = new double[1];
								for (int ai = 0; ai < num6; ai++)
								{
									array13[ah][ai] = array5[ah, ai * rf[k] + preoffset];
									if ((float)sw + (float)(ai * rf[k] + preoffset) * wi < (float)range[k][0] || (float)sw + (float)(ai * rf[k] + preoffset) * wi > (float)range[k][5] || ((float)sw + (float)(ai * rf[k] + preoffset) * wi > (float)range[k][1] && (float)sw + (float)(ai * rf[k] + preoffset) * wi < (float)range[k][2]) || ((float)sw + (float)(ai * rf[k] + preoffset) * wi > (float)range[k][3] && (float)sw + (float)(ai * rf[k] + preoffset) * wi < (float)range[k][4]))
									{
										array13[ah][ai] = 0.0;
									}
								}
								array14[ah][0] = 0.0;
							}
							HashSet<string> hashSet = new HashSet<string>();
							for (int aj = 0; aj < serie.samples.Count; aj++)
							{
								hashSet.Add(serie.samples[aj].Name);
							}
							// Each repeat series is centred per sample name by subtracting that
							// name's mean spectrum, so only within-sample variation remains. The
							// targets array14 are zero.
							for (int ak = 0; ak < hashSet.Count; ak++)
							{
								double[] array15 = new double[num6];
								int num14 = 0;
								for (int al = 0; al < array13.GetLength(0); al++)
								{
									if (hashSet.ElementAt(ak) == serie.samples[al].Name)
									{
										for (int am = 0; am < num6; am++)
										{
											array15[am] += array13[al][am];
										}
										num14++;
									}
								}
								for (int an = 0; an < num6; an++)
								{
									array15[an] /= (double)num14;
								}
								for (int num15 = 0; num15 < array13.GetLength(0); num15++)
								{
									if (hashSet.ElementAt(ak) == serie.samples[num15].Name)
									{
										for (int num16 = 0; num16 < num6; num16++)
										{
											array13[num15][num16] -= array15[num16];
										}
									}
								}
							}
						}
						int num17 = 0;
						if (debug)
						{
							Console.Out.WriteLine("2");
						}
						// One pass more than OutlierPasses[k]. Passes before the last may drop
						// outliers and refit, and the loop ends early on the first pass that flags
						// nothing. The last pass only reports, because flagging is skipped when ao
						// equals OutlierPasses[k].
						for (int ao = 0; ao < OutlierPasses[k] + 1; ao++)
						{
							if (debug)
							{
								Console.Out.WriteLine("3");
							}
							text = text + "outlier " + (ao + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
							bool flag3 = false;
							// Each pass takes NoSamples[k] neighbours, or all that are left when the
							// library has fewer samples with lab data or removals took some.
							num4 = Math.Min(NoSamples[k], list2.Count);
							List<int> list3 = new List<int>();
							double[][] array16 = new double[1][];
							array16[0] = new double[num6];
							array11 = new double[num4][];
							array12 = new double[num4][];
							for (int ap = 0; ap < num4; ap++)
							{
								array11[ap] = new double[num6];
								for (int aq = 0; aq < num6; aq++)
								{
									array11[ap][aq] = (double)list2.ElementAt(ap).Inn[aq];
								}
								array12[ap] = new double[1];
								array12[ap][0] = list2.ElementAt(ap).Out;
							}
							for (int ar = 0; ar < num6; ar++)
							{
								array16[0][ar] = array9[ar];
							}
							double[][] array17 = new double[1][] { new double[1] };
							double[] item = null;
							double item2 = 0.0;
							CVGroups cVGroups = meanCenter(array11, array12, item, item2, num6);
							array11 = cVGroups.inputs3;
							array12 = cVGroups.outputs3;
							item = cVGroups.spec_mean3;
							item2 = cVGroups.lab_mean3;
							// inputs and outputs keep only the mean-centred neighbours. array11
							// and array12 may be extended below with the repeat-series rows, so
							// the PLS is fitted on the extended set, while losses, fitted values
							// and leverages use the neighbours only.
							double[][] inputs = array11;
							double[][] outputs = array12;
							if (serie != null)
							{
								double[][] array18 = new double[serie.Ns + array11.GetLength(0)][];
								double[][] array19 = new double[serie.Ns + array11.GetLength(0)][];
								for (int at = 0; at < array11.GetLength(0); at++)
								{
									array18[at] = new double[num6];
									array19[at] = new double[1];
									for (int au = 0; au < num6; au++)
									{
										array18[at][au] = array11[at][au];
									}
									array19[at][0] = array12[at][0];
								}
								for (int av = 0; av < serie.Ns; av++)
								{
									array18[av + array11.GetLength(0)] = new double[num6];
									array19[av + array11.GetLength(0)] = new double[1];
									for (int aw = 0; aw < num6; aw++)
									{
										// Repeat-series rows are scaled by rfactor[k] times
										// sqrt((neighbours - 11) / (series rows - 1)). For
										// example, with 40 neighbours and 9 series rows the factor
										// is rfactor * sqrt(28/8) ≈ 1.87 * rfactor. With 11 or
										// fewer neighbours the root is of zero or a negative
										// number, giving 0 or NaN.
										array18[av + array11.GetLength(0)][aw] = array13[av][aw] * (double)rfactor[k] * Math.Sqrt((double)(array11.GetLength(0) - 10 - 1) / (double)(array13.GetLength(0) - 1));
									}
									array19[av + array11.GetLength(0)][0] = array14[av][0];
								}
								array11 = array18;
								array12 = array19;
							}
							text = text + "PLS " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
							PLShome pLShome = null;
							double[][] array21 = new double[inputs.GetLength(0)][];
							for (int ax = 0; ax < inputs.GetLength(0); ax++)
							{
								array21[ax] = new double[FStopFactor[k]];
							}
							HValues hValues = default(HValues);
							HValues hValue = default(HValues);
							// Centres the single unknown spectrum with the neighbours' spectral
							// mean, item. The call's return value is ignored, so this relies on
							// meanCenter changing array16 in place.
							meanCenter(array16, array17, item, item2, num6);
							double num19 = 0.0;
							pLShome = new PLShome(array11, array12, FStopFactor[k], num);
							for (int ay = 0; ay < FStopFactor[k]; ay++)
							{
								double[][] array22 = pLShome.Transform(inputs, ay);
								double value = new SquareLoss(outputs).Loss(array22);
								double[][] array23 = pLShome.Transform(array16, ay);
								for (int az = 0; az < inputs.GetLength(0); az++)
								{
									array21[az][ay] = array22[az][0];
								}
								if (ay >= FStartFactor[k] - 1 && ay < FStopFactor[k])
								{
									num19 += value;
								}
								// Each factor count ay stores its own prediction, with the lab
								// mean item2 added back, because centring removed it. Slot 0 is
								// overwritten below by the averaged result.
								l_erg[i][k][ay] = (float)(array23[0][0] + item2);
							}
							hValue = getHValues(pLShome, array16, inputs, FStopFactor[k], FStartFactor[k]);
							hValues = getHValues(pLShome, inputs, FStopFactor[k], FStartFactor[k]);
							double num20 = 0.0;
							// The reported value averages the per-factor predictions from
							// StartFactor to StopFactor, both 1-based. For example, with start 3
							// and stop 5 it averages slots 2, 3 and 4. It then applies slope about
							// eqa_mean, then bias: y' = y*slope - mean*(slope-1) + bias.
							for (int ba = StartFactor[k] - 1; ba < StopFactor[k]; ba++)
							{
								num20 += (double)l_erg[i][k][ba];
							}
							l_erg[i][k][0] = (float)(num20 / (double)(StopFactor[k] - StartFactor[k] + 1));
							l_erg[i][k][0] = l_erg[i][k][0] * slope[k] - eqa_mean[k] * (slope[k] - 1f);
							l_erg[i][k][0] = l_erg[i][k][0] + bias[k];
							l_H[i][k][0] = 0f;
							l_nH[i][k][0] = 0f;
							for (int bb = StartFactor[k] - 1; bb < StopFactor[k]; bb++)
							{
								// gH and nH are combined as the RMS over the same factor range, so
								// one large factor dominates less than a maximum would.
								l_H[i][k][0] += (float)(hValue.gHs[0][bb] * hValue.gHs[0][bb]);
								l_nH[i][k][0] += (float)(hValue.nHs[0][bb] * hValue.nHs[0][bb]);
							}
							l_H[i][k][0] = (float)Math.Sqrt(l_H[i][k][0] / (float)(StopFactor[k] - StartFactor[k] + 1));
							l_nH[i][k][0] = (float)Math.Sqrt(l_nH[i][k][0] / (float)(StopFactor[k] - StartFactor[k] + 1));
							l_Neighbor[i][k][0] = list2[0].Name;
							for (int bc = 0; bc < StopFactor[k]; bc++)
							{
								if (debug)
								{
									Console.Out.WriteLine(l_erg[i][k][bc].ToString("F4") + "\t" + hValue.gHs[0][bc].ToString("F2"));
								}
							}
							if (debug)
							{
								Console.Out.WriteLine();
							}
							if (b_DetailedLOCALOutput)
							{
								iXLWorksheet.Cell(2, i * 5 + 4).Value = Math.Round((double)l_erg[i][k][0], 3);
								if (!float.IsInfinity(l_H[i][k][0]))
								{
									iXLWorksheet.Cell(3, i * 5 + 4).Value = Math.Round((double)l_H[i][k][0], 2);
								}
								if (!float.IsInfinity(l_nH[i][k][0]))
								{
									iXLWorksheet.Cell(4, i * 5 + 4).Value = Math.Round((double)l_nH[i][k][0], 2);
								}
							}
							// num19 is the mean squared fit error over the F-factor range, so
							// Math.Sqrt(num19) is the SEC shown in the report and the scale for
							// the t test below.
							num19 /= (double)(FStopFactor[k] - FStartFactor[k] + 1);
							for (int bd = 0; bd < inputs.GetLength(0); bd++)
							{
								double num22 = 0.0;
								for (int be = FStartFactor[k] - 1; be < FStopFactor[k]; be++)
								{
									num22 += array21[bd][be];
								}
								list2.ElementAt(bd).Pre = num22 / (FStopFactor[k] - FStartFactor[k] + 1) + item2;
								list2.ElementAt(bd).gH = hValues.gHs[bd][FStartFactor[k] - 1];
							}
							if (ao < OutlierPasses[k])
							{
								for (int num23 = 0; num23 < num4; num23++)
								{
									// A neighbour is an outlier when |lab - fitted| / SEC exceeds
									// TOutlier[k]. Otherwise it is an outlier when its gH at
									// factor FStartFactor exceeds HOutlier[k]. Each index is added
									// once.
									if (Math.Abs(list2.ElementAt(num23).Out - list2.ElementAt(num23).Pre) / Math.Sqrt(num19) > (double)TOutlier[k])
									{
										list3.Add(num23);
										flag3 = true;
									}
									else if (list2.ElementAt(num23).gH > (double)HOutlier[k])
									{
										list3.Add(num23);
										flag3 = true;
									}
								}
								list3.Sort();
								// Removal runs from the highest index down, so earlier removals do
								// not shift the positions of later ones in list2.
								for (int num24 = list3.Count - 1; num24 > -1; num24--)
								{
									int num25 = list3.ElementAt(num24) + 1;
									if (b_DetailedLOCALOutput)
									{
										// Outlier rows are placed below the selected list. num17
										// and ao push each pass's block down past the earlier
										// ones.
										iXLWorksheet.Cell(num24 + 17 + NoSamples[k] + num17 + ao, i * 5 + 1).Value = list2.ElementAt(num25 - 1).Name;
										iXLWorksheet.Cell(num24 + 17 + NoSamples[k] + num17 + ao, i * 5 + 2).Value = Math.Round(list2.ElementAt(num25 - 1).Out, 3);
										iXLWorksheet.Cell(num24 + 17 + NoSamples[k] + num17 + ao, i * 5 + 3).Value = Math.Round(list2.ElementAt(num25 - 1).Out - list2.ElementAt(num25 - 1).Pre, 3);
										iXLWorksheet.Cell(num24 + 17 + NoSamples[k] + num17 + ao, i * 5 + 4).Value = Math.Round(list2.ElementAt(num25 - 1).gH, 2);
									}
									list2.RemoveAt(num25 - 1);
									if (b_DetailedLOCALOutput)
									{
										iXLWorksheet.Cell(16 + NoSamples[k], i * 5 + 1).Value = "Outlier samples:";
										iXLWorksheet.Cell(16 + NoSamples[k], i * 5 + 2).Value = "Value:";
										iXLWorksheet.Cell(16 + NoSamples[k], i * 5 + 3).Value = "Diff:";
										iXLWorksheet.Cell(16 + NoSamples[k], i * 5 + 4).Value = "gH:";
									}
								}
								num17 += list3.Count;
							}
							if (b_DetailedLOCALOutput)
							{
								iXLWorksheet.Cell(9 + NoSamples[k], i * 5 + 2).Value = "Outl Pass";
								iXLWorksheet.Cell(9 + NoSamples[k], i * 5 + 3).Value = "SEC";
								iXLWorksheet.Cell(9 + NoSamples[k], i * 5 + 4).Value = "no.";
								iXLWorksheet.Cell(10 + ao + NoSamples[k], i * 5 + 2).Value = ao + 1;
								iXLWorksheet.Cell(10 + ao + NoSamples[k], i * 5 + 3).Value = Math.Round(Math.Sqrt(num19), 3);
								iXLWorksheet.Cell(10 + ao + NoSamples[k], i * 5 + 4).Value = list3.Count;
							}
							if (!flag3)
							{
								if (b_DetailedLOCALOutput)
								{
									iXLWorksheet.Cell(10 + ao + NoSamples[k], i * 5 + 2).Value = "final";
									iXLWorksheet.Cell(10 + ao + NoSamples[k] + 1, i * 5 + 4).Value = num4;
									iXLWorksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 2).Value = "Factor: ";
									iXLWorksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 3).Value = "Pred: ";
									iXLWorksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 4).Value = "gH: ";
									iXLWorksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 5).Value = "nH: ";
								}
								for (int num26 = 1; num26 < StopFactor[k]; num26++)
								{
									if (b_DetailedLOCALOutput)
									{
										iXLWorksheet.Cell(num26 + 18 + NoSamples[k] + 20, i * 5 + 2).Value = num26 + 1;
										iXLWorksheet.Cell(num26 + 18 + NoSamples[k] + 20, i * 5 + 3).Value = Math.Round((double)l_erg[i][k][num26], 2);
										if (!double.IsInfinity(hValue.gHs[0][num26]))
										{
											iXLWorksheet.Cell(num26 + 18 + NoSamples[k] + 20, i * 5 + 4).Value = Math.Round(hValue.gHs[0][num26], 2);
										}
										if (!double.IsInfinity(hValue.nHs[0][num26]))
										{
											iXLWorksheet.Cell(num26 + 18 + NoSamples[k] + 20, i * 5 + 5).Value = Math.Round(hValue.nHs[0][num26], 2);
										}
									}
								}
								break;
							}
						}
						text2 = text2 + "\t" + Math.Round((double)l_erg[i][k][0], 3);
					}
					woutput = text2;
					((BackgroundWorker)sender).ReportProgress(0, 0);
					text2 = "";
					// running is cleared elsewhere to cancel. The workbook collected so far is
					// still saved before returning. The timestamp in the file name comes from
					// `now`, which is the start time of the last constituent.
					if (!running)
					{
						if (b_DetailedLOCALOutput)
						{
							string text3 = logdir + "\\LOCAL_detailed_output_" + string.Format("{0:yyyyMMdd-HHmmss-fff}", now) + ".xlsx";
							xLWorkbook.SaveAs(text3);
						}
						return;
					}
				}
				e.Result = text;
				if (b_DetailedLOCALOutput)
				{
					string text4 = logdir + "\\LOCAL_detailed_output_" + string.Format("{0:yyyyMMdd-HHmmss-fff}", now) + ".xlsx";
					xLWorkbook.SaveAs(text4);
				}
			}
			catch (Exception ex)
			{
				Console.Out.WriteLine(ex.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace);
			}
		}
	}
}
