/*
 * Runs a LOCAL prediction on a background worker, once for each unknown spectrum and each
 * constituent. It brings the unknown to the model's wavelength grid, pretreats it and the
 * constituent's library spectra, and picks the most similar library samples that have lab values.
 * It then fits a PLS model on those neighbours, optionally extended with centred repeat-series
 * rows, and averages the predictions over a factor range. Results go into the shared arrays l_erg,
 * l_H, l_nH and l_Neighbor, indexed [sample][constituent][factor], with slot 0 holding the final
 * corrected value. Progress is reported through woutput after each unknown. An optional ClosedXML
 * workbook records the details and is saved at the end, or when running is cleared.
 */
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
		/// Expects e.Argument to be a Spectra and puts the accumulated timing log into e.Result.
		/// Any exception ends the whole run in the catch block below, so e.Result stays unset and
		/// later unknowns are not predicted.
		/// </summary>
		private void localWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// The loop below checks this flag after each unknown and returns early once it is
				// false, so clearing it stops the run after the current sample has finished.
				running = true;
				Spectra spectra = (Spectra)e.Argument;
				// Scratch buffers sized to the unknown's point count; pretreatedRow and
				// pretreatedUnknown are later replaced by the arrays that pretreat returns.
				float[] pretreatedRow = new float[spectra.nw];
				float[] unknownSpectrum = new float[spectra.nw];
				float[] pretreatedUnknown = new float[spectra.nw];
				ablspecta = new float[spectra.nw];
				// The result arrays are reallocated on every run, so values from a previous run
				// are dropped; the inner levels are filled per sample and per constituent.
				l_erg = new float[spectra.ns][][];
				l_H = new float[spectra.ns][][];
				l_nH = new float[spectra.ns][][];
				l_Neighbor = new string[spectra.ns][][];
				DateTime now = DateTime.Now;
				// Plain-text timing log with mm:ss.ff stamps, extended at each stage and handed
				// back as e.Result.
				string timings = "Start 0: " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
				XLWorkbook workbook = null;
				IXLWorksheet sheet = null;
				if (b_DetailedLOCALOutput)
				{
					// With no log directory, the workbook goes to the temp folder.
					if (logdir == "")
					{
						logdir = System.IO.Path.GetTempPath();
					}
					// The Summary sheet holds row labels in column 1; constituent k fills column
					// k*3+3, so k=0 uses column 3 and k=1 uses column 6.
					workbook = new XLWorkbook();
					sheet = workbook.Worksheets.Add("Summary");
					sheet.Cell(1, 1).Value = "Constituent";
					sheet.Cell(2, 1).Value = "Name:";
					sheet.Cell(4, 1).Value = "Samples in cal set::";
					sheet.Cell(6, 1).Value = "Outlier runs:";
					sheet.Cell(7, 1).Value = "Start factor:";
					sheet.Cell(8, 1).Value = "Stop factor:";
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
					timings = timings + "Start Probe " + (i + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nread spectra from db\n";
					// Starts each console result line with the position, for example "\n1/5\t" for
					// the first of five unknowns; one rounded value per computed constituent is
					// appended below.
					string resultLine = "\n" + (i + 1) + "/" + spectra.ns + "\t";
					// Slots for constituents skipped further down still receive zero-filled
					// arrays, because the allocation at the per-factor level happens before the
					// skip.
					l_erg[i] = new float[nc][];
					l_H[i] = new float[nc][];
					l_nH[i] = new float[nc][];
					l_Neighbor[i] = new string[nc][];
					// unknownSpectrum holds row i unchanged for all constituents; each constituent
					// works on its own copy.
					for (int j = 0; j < spectra.nw; j++)
					{
						unknownSpectrum[j] = spectra.l_spect[i, j];
					}
					Spectra library = null;
					Serie serie = null;
					float[,] serieSpectra = null;
					for (int k = 0; k < nc; k++)
					{
						if (debug)
						{
							Console.Out.WriteLine("calculate LOCAL nc " + (k + 1) + " " + nameeqa[k]);
						}
						now = DateTime.Now;
						// Mode handed to PLShome: 0 by default, and 2 for both the nPLS and the
						// mPLS subtype.
						int plsMode = 0;
						if (subtype[k] == "nPLS")
						{
							plsMode = 2;
						}
						else if (subtype[k] == "mPLS")
						{
							plsMode = 2;
						}
						timings = timings + "Start Merkmal " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nonly spectra with lab data from db\n";
						if (b_DetailedLOCALOutput)
						{
							// The Summary sheet is reselected here because sheet is left pointing
							// at a constituent sheet from the previous pass.
							sheet = workbook.Worksheets.ElementAt(0);
							sheet.Cell(1, k * 3 + 3).Value = k + 1;
							sheet.Cell(2, k * 3 + 3).Value = nameeqa[k];
							sheet.Cell(4, k * 3 + 3).Value = NoSamples[k];
							sheet.Cell(6, k * 3 + 3).Value = OutlierPasses[k];
							sheet.Cell(7, k * 3 + 3).Value = StartFactor[k];
							sheet.Cell(8, k * 3 + 3).Value = StopFactor[k];
							// Constituent sheets are created on the first unknown in the order
							// k=0..nc-1 and found again by position k+1 later; for example, on the
							// first unknown k=0 sees Count 1 < 2 and adds "1 <name>".
							if (workbook.Worksheets.Count < k + 2)
							{
								sheet = workbook.Worksheets.Add((k + 1).ToString() + " " + nameeqa[k]);
							}
							else
							{
								sheet = workbook.Worksheets.ElementAt(k + 1);
							}
							// Each unknown gets a five-column block starting at column i*5+1, so
							// the third unknown (i=2) starts at column 11.
							sheet.Cell(1, i * 5 + 1).Value = "To predict:";
							sheet.Cell(1, i * 5 + 3).Value = "Ref:";
							sheet.Cell(2, i * 5 + 3).Value = "Pre:";
							sheet.Cell(3, i * 5 + 3).Value = "gH:";
							sheet.Cell(4, i * 5 + 3).Value = "nH:";
							sheet.Cell(2, i * 5 + 1).Value = spectra.samplename;
						}
						// A fresh copy per constituent, so that standardization and resampling
						// never change unknownSpectrum.
						float[] workSpectrum = new float[spectra.nw];
						for (int l = 0; l < spectra.nw; l++)
						{
							workSpectrum[l] = unknownSpectrum[l];
						}
						// All four per-factor arrays hold FStopFactor[k] slots, one per PLS
						// factor; slot f belongs to factor f+1.
						erg = new float[FStopFactor[k]];
						l_erg[i][k] = new float[FStopFactor[k]];
						l_H[i][k] = new float[FStopFactor[k]];
						l_nH[i][k] = new float[FStopFactor[k]];
						l_Neighbor[i][k] = new string[FStopFactor[k]];
						// These locals describe the grid of workSpectrum (start, end, increment,
						// point count, detector change index). They shadow the model arrays of the
						// same names, which are reached through this.
						float sw = spectra.sw;
						float ew = spectra.ew;
						float wi = spectra.wi;
						int pointCount = spectra.nw;
						int detectorChange = nw1[k];
						if (debug)
						{
							Console.Out.WriteLine("spc:   " + pointCount + "\t" + sw + "\t" + ew + "\t" + wis + "\t" + detectorChange + "\t" + preskip + "\t" + postskip);
						}
						if (debug)
						{
							Console.Out.WriteLine("model: " + nw[k] + "\t" + this.sw[k] + "\t" + this.ew[k] + "\t" + this.wi[k] + "\t" + detectorChange + "\t" + preskip + "\t" + postskip);
						}
						if (debug && std_flag[k])
						{
							Console.Out.WriteLine("STD:   " + nws + "\t" + sws + "\t" + ews + "\t" + wis + "\t" + preskip_STD + "\t" + postskip_STD);
						}
						if (debug)
						{
							Console.Out.WriteLine("specta:   " + workSpectrum[0] + " " + workSpectrum[1] + " " + workSpectrum[2] + " " + workSpectrum[3] + " " + workSpectrum[4] + " " + workSpectrum[5] + " ");
						}
						if (std_flag[k])
						{
							// With standardization on, the spectrum and its whole grid description
							// are replaced by what matchstdspc returns.
							STDans standardized = matchstdspc(unknownSpectrum, spectra.sw, spectra.ew, spectra.wi, spectra.nw, k, pointCount, sw, ew, wi, detectorChange);
							workSpectrum = standardized.specta;
							pointCount = standardized.wave;
							sw = standardized.ssw;
							ew = standardized.sew;
							wi = standardized.swi;
							detectorChange = standardized.dcj;
						}
						// Resampling happens only when start, end or increment differ from the
						// model's by 0.01 or more; for example, 1100.005 against 1100 is close
						// enough. After this block the grid matches the model exactly, with nw[k]
						// points.
						if (!(Math.Abs(this.sw[k] - sw) < 0.01) || !(Math.Abs(ew - this.ew[k]) < 0.01) || !(Math.Abs(wi - this.wi[k]) < 0.01))
						{
							STDans resampled = SpLine(workSpectrum, sw, wi, pointCount, this.sw[k], this.wi[k], nw[k], detectorChange);
							workSpectrum = resampled.specta;
							detectorChange = resampled.dcj;
							pointCount = nw[k];
							sw = this.sw[k];
							ew = this.ew[k];
							wi = this.wi[k];
						}
						if (debug)
						{
							Console.Out.WriteLine("spc:   " + pointCount + "\t" + sw + "\t" + ew + "\t" + wi + "\t" + detectorChange + "\t" + preskip + "\t" + postskip);
						}
						if (debug)
						{
							Console.Out.WriteLine("Model: " + nw[k] + "\t" + this.sw[k] + "\t" + this.ew[k] + "\t" + this.wi[k] + "\t" + detectorChange + "\t" + preskip + "\t" + postskip);
						}
						if (debug)
						{
							Console.Out.WriteLine("1  2");
						}
						// When l_db[k] is null, library keeps the database used by the previous
						// constituent for the same unknown, because it is reset only once per
						// unknown.
						if (l_db[k] != null)
						{
							library = l_db[k];
						}
						bool libraryPretreated = false;
						bool libraryReduced = false;
						if (debug)
						{
							Console.Out.WriteLine(library.fileid + " " + library.fileinfo);
						}
						// The prefix of fileinfo records the treatment already applied to the
						// stored spectra. Substring(20) skips the 19-character prefix plus one
						// more character, and any mismatch with the model throws, which ends the
						// whole run.
						if ((library.fileinfo ?? "").StartsWith("pretreated+reduced:"))
						{
							libraryPretreated = true;
							libraryReduced = true;
							if (library.fileinfo.Substring(20) != Derivative[k] + "-" + rf[k])
							{
								throw new Exception("Math treatment of pretreated DB '" + library.fileid + "' is: " + library.fileinfo.Substring(20) + "\r\n\r\nIt does not fit to model settings: " + Derivative[k] + "-" + rf[k] + "\n\n");
							}
						}
						else if ((library.fileinfo ?? "").StartsWith("pretreated:"))
						{
							libraryPretreated = true;
							libraryReduced = false;
							// For a library that is pretreated but not reduced, the text after
							// "pretreated:" plus one character must equal the five der values
							// joined by commas.
							if (library.fileinfo.Substring(12) != der[k, 0] + "," + der[k, 1] + "," + der[k, 2] + "," + der[k, 3] + "," + der[k, 4])
							{
								throw new Exception("Math treatment of pretreated DB '" + library.fileid + "' is: " + library.fileinfo.Substring(12) + "\r\n\r\nIt does not fit to model settings: " + der[k, 0] + "," + der[k, 1] + "," + der[k, 2] + "," + der[k, 3] + "," + der[k, 4] + "n\n");
							}
						}
						// A constituent without a repeat series has none; one that shares the
						// previous constituent's series was handed the same one.
						serie = rserie[k];
						if (serie != null)
						{
							serieSpectra = new float[serie.Ns, serie.Nw];
						}
						if (debug)
						{
							Console.Out.WriteLine("1");
						}
						List<CVSample> librarySamples = new List<CVSample>();
						int sampleCount = 0;
						// If several constituent names match, the last matching column wins.
						int labColumn = -1;
						for (int l = 0; l < library.nc; l++)
						{
							if (nameeqa[k] == library.const_name[l])
							{
								labColumn = l;
							}
						}
						// Without a matching lab column the constituent is skipped: its l_erg
						// slots stay zero, no value is appended to resultLine, and no sheet
						// results are written.
						if (labColumn == -1)
						{
							continue;
						}
						for (int m = 0; m < library.ns; m++)
						{
							// Only rows with a lab value above zero become candidates; zero,
							// negative and NaN values fail the test and are left out.
							if (!(library.l_lab[m, labColumn] > 0.0))
							{
								continue;
							}
							CVSample librarySample = new CVSample();
							librarySample.Name = library.l_samplename[m];
							librarySample.ID = library.l_sampleid[m];
							librarySample.Inn = new double[library.nw];
							for (int n = 0; n < library.nw; n++)
							{
								librarySample.Inn[n] = library.l_spect[m, n];
							}
							librarySample.Out = library.l_lab[m, labColumn];
							sampleCount++;
							// Position is 1-based and counts only the kept rows.
							librarySample.Position = sampleCount;
							librarySamples.Add(librarySample);
						}
						// Dense copy of the candidates' spectra so that pretreatment and reduction
						// can index them by row and point.
						float[,] librarySpectra = new float[sampleCount, library.nw];
						for (int p = 0; p < sampleCount; p++)
						{
							for (int q = 0; q < library.nw; q++)
							{
								librarySpectra[p, q] = (float)librarySamples.ElementAt(p).Inn[q];
							}
						}
						if (serie != null)
						{
							for (int r = 0; r < serie.Ns; r++)
							{
								for (int s = 0; s < serie.Nw; s++)
								{
									serieSpectra[r, s] = (float)serie.samples[r].Spect[s];
								}
							}
						}
						if (debug)
						{
							Console.Out.WriteLine("1");
						}
						if (b_DetailedLOCALOutput)
						{
							sheet.Cell(4, i * 5 + 2).Value = "Max";
							sheet.Cell(5, i * 5 + 2).Value = "Min";
							sheet.Cell(6, i * 5 + 1).Value = "Selected samples:";
							sheet.Cell(6, i * 5 + 2).Value = "ID:";
							sheet.Cell(6, i * 5 + 3).Value = "Value:";
							sheet.Cell(6, i * 5 + 4).Value = "Correl:";
						}
						timings = timings + " " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nmath treatment spectra\n";
						if (debug)
						{
							Console.Out.WriteLine("specta:   " + workSpectrum[0] + " " + workSpectrum[1] + " " + workSpectrum[2] + " " + workSpectrum[3] + " " + workSpectrum[4] + " " + workSpectrum[5] + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("pretreat:   " + scatt[k] + " " + der[k, 0] + " " + der[k, 1] + " " + der[k, 2] + " " + der[k, 3] + " " + der[k, 4] + " " + signal[k] + " " + mscmean[k] + " " + emscmean[k] + " " + detectorChange + " ");
						}
						// A copy, since pretreat may hand back its input and workSpectrum is reused for the library below.
						pretreatedUnknown = pretreat((float[])workSpectrum.Clone(), 1, pointCount, scatt[k], der[k, 0], der[k, 1], der[k, 2], der[k, 3], der[k, 4], signal[k], mscmean[k], emscmean[k], ww[k], detectorChange);
						if (debug)
						{
							Console.Out.WriteLine("2");
						}
						// Library spectra are pretreated here only when the library is not already
						// pretreated. Results are written back into librarySpectra for the first pointCount
						// points.
						if (!libraryPretreated)
						{
							for (int t = 0; t < sampleCount; t++)
							{
								for (int u = 0; u < library.nw; u++)
								{
									workSpectrum[u] = librarySpectra[t, u];
								}
								pretreatedRow = pretreat(workSpectrum, 1, library.nw, scatt[k], der[k, 0], der[k, 1], der[k, 2], der[k, 3], der[k, 4], signal[k], mscmean[k], emscmean[k], ww[k], detectorChange);
								// Only the first pointCount values of each row are written back;
								// any columns beyond that keep their raw values.
								for (int v = 0; v < pointCount; v++)
								{
									librarySpectra[t, v] = pretreatedRow[v];
								}
							}
						}
						if (serie != null)
						{
							// Repeat-series spectra are pretreated whenever a series exists,
							// whatever the state of the library.
							for (int w = 0; w < serie.Ns; w++)
							{
								for (int x = 0; x < serie.Nw; x++)
								{
									workSpectrum[x] = serieSpectra[w, x];
								}
								pretreatedRow = pretreat(workSpectrum, 1, serie.Nw, scatt[k], der[k, 0], der[k, 1], der[k, 2], der[k, 3], der[k, 4], signal[k], mscmean[k], emscmean[k], ww[k], detectorChange);
								for (int y = 0; y < pointCount; y++)
								{
									serieSpectra[w, y] = pretreatedRow[y];
								}
							}
						}
						// reducedCount counts the reduced points: every rf[k]-th from preoffset, stopping
						// before nw - postoffset. inRangeCount counts the same points that also lie inside
						// the range with its two gaps. For example, nw=700, preoffset=0,
						// postoffset=0, rf=2 gives reducedCount=350.
						int reducedCount = 0;
						for (int z = preoffset; z < nw[k]; z++)
						{
							if ((z - preoffset) % rf[k] == 0 && z < nw[k] - postoffset)
							{
								reducedCount++;
							}
						}
						int inRangeCount = 0;
						// A point's wavelength is sw + point*wi; with sw=1100 and wi=2, point 50
						// lies at 1200. A point counts if it lies within [range0, range5] and not
						// strictly inside (range1, range2) or (range3, range4), so the gap edges
						// themselves are kept.
						for (int point = preoffset; point < nw[k]; point++)
						{
							if ((point - preoffset) % rf[k] == 0 && point < nw[k] - postoffset && sw + point * wi >= range[k][0] && sw + point * wi <= range[k][5] && (!(sw + point * wi > range[k][1]) || !(sw + point * wi < range[k][2])) && (!(sw + point * wi > range[k][3]) || !(sw + point * wi < range[k][4])))
							{
								inRangeCount++;
							}
						}
						if (debug)
						{
							Console.Out.WriteLine("ablspect:   " + pretreatedUnknown[0] + " " + pretreatedUnknown[1] + " " + pretreatedUnknown[2] + " " + pretreatedUnknown[3] + " " + pretreatedUnknown[4] + " " + pretreatedUnknown[5] + " ");
						}
						if (debug)
						{
							for (int column = 0; column < 10; column++)
							{
								Console.Out.Write(column + 1 + "\t");
							}
						}
						// The full-length reduced vector used for PLS; with rf=2 and preoffset=4
						// it takes pretreated points 4, 6, 8 and so on.
						float[] reducedUnknown = new float[reducedCount];
						for (int point = 0; point < reducedCount; point++)
						{
							reducedUnknown[point] = pretreatedUnknown[point * rf[k] + preoffset];
						}
						if (debug)
						{
							Console.Out.WriteLine("specta:   " + workSpectrum[0] + " " + workSpectrum[1] + " " + workSpectrum[2] + " " + workSpectrum[3] + " " + workSpectrum[4] + " " + workSpectrum[5] + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("1");
						}
						// A compact vector holding only the in-range points, used solely to
						// measure similarity against each library sample's Inn2.
						float[] unknownInRange = new float[inRangeCount];
						int inRangePosition = 0;
						for (int point = preoffset; point < nw[k]; point++)
						{
							if ((point - preoffset) % rf[k] == 0 && point < nw[k] - postoffset && sw + point * wi >= range[k][0] && sw + point * wi <= range[k][5] && (!(sw + point * wi > range[k][1]) || !(sw + point * wi < range[k][2])) && (!(sw + point * wi > range[k][3]) || !(sw + point * wi < range[k][4])))
							{
								unknownInRange[inRangePosition] = pretreatedUnknown[point];
								inRangePosition++;
							}
						}
						if (debug)
						{
							Console.Out.WriteLine("spectab:   " + unknownInRange[0] + " " + unknownInRange[1] + " " + unknownInRange[2] + " " + unknownInRange[3] + " " + unknownInRange[4] + " " + unknownInRange[5] + " ");
						}
						// From here on pretreatedUnknown is the reduced vector; ablspecta is
						// updated only in debug mode.
						pretreatedUnknown = reducedUnknown;
						if (debug)
						{
							ablspecta = reducedUnknown;
						}
						if (debug)
						{
							Console.Out.WriteLine("1 " + libraryReduced + " " + libraryPretreated);
						}
						if (debug)
						{
							Console.Out.WriteLine("2 ccount " + reducedCount + " " + inRangeCount);
						}
						if (debug)
						{
							Console.Out.WriteLine("3 nw " + nw[k] + " " + library.nw);
						}
						for (int sampleIndex = 0; sampleIndex < librarySamples.Count; sampleIndex++)
						{
							CVSample librarySample = librarySamples.ElementAt(sampleIndex);
							// Inn is replaced by the reduced vector, so the full spectrum read
							// from the library is no longer held; Inn2 will hold the compact
							// in-range values.
							librarySample.Inn = new double[reducedCount];
							librarySample.Inn2 = new double[inRangeCount];
							int sampleInRangeCount;
							// A fully pretreated and reduced library (libraryReduced) already holds one
							// value per kept point. Otherwise every rf[k]-th point from preoffset
							// is taken. Points outside range[k][0..5], or inside the gaps (1,2)
							// and (3,4), are set to zero rather than removed, so vector lengths
							// stay reducedCount.
							if (!libraryReduced)
							{
								for (int point = 0; point < reducedCount; point++)
								{
									librarySample.Inn[point] = librarySpectra[sampleIndex, point * rf[k] + preoffset];
									if (!(sw + (point * rf[k] + preoffset) * wi < range[k][0]) && !(sw + (point * rf[k] + preoffset) * wi > range[k][5]) && (!(sw + (point * rf[k] + preoffset) * wi > range[k][1]) || !(sw + (point * rf[k] + preoffset) * wi < range[k][2])) && (!(sw + (point * rf[k] + preoffset) * wi > range[k][3]) || !(sw + (point * rf[k] + preoffset) * wi < range[k][4])))
									{
										continue;
									}
									librarySample.Inn[point] = 0.0;
								}
							}
							else
							{
								for (int point = 0; point < reducedCount; point++)
								{
									// In a reduced library the column index is already the reduced
									// point index, so no rf stepping is applied.
									librarySample.Inn[point] = librarySpectra[sampleIndex, point];
									if (!(sw + (point * rf[k] + preoffset) * wi < range[k][0]) && !(sw + (point * rf[k] + preoffset) * wi > range[k][5]) && (!(sw + (point * rf[k] + preoffset) * wi > range[k][1]) || !(sw + (point * rf[k] + preoffset) * wi < range[k][2])) && (!(sw + (point * rf[k] + preoffset) * wi > range[k][3]) || !(sw + (point * rf[k] + preoffset) * wi < range[k][4])))
									{
										continue;
									}
									librarySample.Inn[point] = 0.0;
								}
							}
							sampleInRangeCount = 0;
							// Inn2 is filled with the same wavelength test as unknownInRange, so
							// position p in both vectors refers to the same wavelength.
							if (!libraryReduced)
							{
								for (int point = preoffset; point < nw[k]; point++)
								{
									if ((point - preoffset) % rf[k] == 0 && point < nw[k] - postoffset && sw + point * wi >= range[k][0] && sw + point * wi <= range[k][5] && (!(sw + point * wi > range[k][1]) || !(sw + point * wi < range[k][2])) && (!(sw + point * wi > range[k][3]) || !(sw + point * wi < range[k][4])))
									{
										librarySample.Inn2[sampleInRangeCount] = librarySpectra[sampleIndex, point];
										sampleInRangeCount++;
									}
								}
							}
							else
							{
								for (int point = 0; point < reducedCount; point++)
								{
									// For reduced rows the wavelength of point p is rebuilt as sw
									// + (p*rf + preoffset)*wi, because the stored columns no
									// longer carry their original index.
									if (sw + (point * rf[k] + preoffset) * wi >= range[k][0] && sw + (point * rf[k] + preoffset) * wi <= range[k][5] && (!(sw + (point * rf[k] + preoffset) * wi > range[k][1]) || !(sw + (point * rf[k] + preoffset) * wi < range[k][2])) && (!(sw + (point * rf[k] + preoffset) * wi > range[k][3]) || !(sw + (point * rf[k] + preoffset) * wi < range[k][4])))
									{
										librarySample.Inn2[sampleInRangeCount] = librarySpectra[sampleIndex, point];
										sampleInRangeCount++;
									}
								}
							}
							// Rule 0 scores by the correlation of the in-range vectors, where
							// higher means closer; rule 1 scores by the sum of squared
							// differences, where lower means closer.
							if (SelectionRule[k] == 0)
							{
								librarySamples[sampleIndex].Pre = Correlation(librarySamples[sampleIndex].Inn2, unknownInRange);
							}
							else if (SelectionRule[k] == 1)
							{
								double pre = 0.0;
								for (int point = 0; point < sampleInRangeCount; point++)
								{
									pre += (librarySamples[sampleIndex].Inn2[point] - unknownInRange[point]) * (librarySamples[sampleIndex].Inn2[point] - unknownInRange[point]);
								}
								librarySamples[sampleIndex].Pre = pre;
							}
						}
						timings = timings + " " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nselect spectra\n";
						if (debug)
						{
							Console.Out.WriteLine("2 " + SelectionRule[k]);
						}
						// The descending order suits the correlation rule; for rule 1 the list is
						// re-sorted in ascending order below.
						List<CVSample> neighbours = librarySamples.OrderByDescending((CVSample o) => o.Pre).ToList();
						if (SelectionRule[k] == 0)
						{
							// Only the top candidate is checked: a correlation within 1e-6 of 1,
							// or a distance within 1e-6 of 0, marks a spectrum identical to the
							// unknown, and that sample is removed.
							if (Math.Abs(neighbours[0].Pre - 1.0) < 1E-06)
							{
								neighbours.RemoveAt(0);
							}
						}
						else if (SelectionRule[k] == 1)
						{
							neighbours = librarySamples.OrderBy((CVSample o) => o.Pre).ToList();
							if (Math.Abs(neighbours[0].Pre) < 1E-06)
							{
								neighbours.RemoveAt(0);
							}
						}
						// Keeps the NoSamples[k] best; for example, 300 candidates with NoSamples
						// 100 lose the 200 entries from index 100 onward.
						if (neighbours.Count > NoSamples[k])
						{
							neighbours.RemoveRange(NoSamples[k], neighbours.Count - NoSamples[k]);
						}
						if (debug)
						{
							Console.Out.WriteLine("spectab:   " + unknownInRange[0] + " " + unknownInRange[1] + " " + unknownInRange[2] + " " + unknownInRange[3] + " " + unknownInRange[4] + " " + unknownInRange[5] + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + librarySamples.Count + " " + neighbours.Count + " ");
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + neighbours[0].Name + " " + neighbours[1].Name + " " + neighbours[2].Name);
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + neighbours[0].Out + " " + neighbours[1].Out + " " + neighbours[2].Out);
						}
						if (debug)
						{
							Console.Out.WriteLine("selected:   " + neighbours[0].Pre + " " + neighbours[1].Pre + " " + neighbours[2].Pre);
						}
						// These arrays are rebuilt at the start of every outlier pass; the loop
						// here mainly writes the selected list into the sheet starting at row 7,
						// with Name, ID, lab value and similarity score.
						double[][] plsInputs = new double[NoSamples[k]][];
						double[][] plsOutputs = new double[NoSamples[k]][];
						double[][] serieInputs = null;
						double[][] serieOutputs = null;
						for (int neighbour = 0; neighbour < neighbours.Count; neighbour++)
						{
							plsInputs[neighbour] = neighbours.ElementAt(neighbour).Inn;
							plsOutputs[neighbour] = new double[1];
							plsOutputs[neighbour][0] = neighbours.ElementAt(neighbour).Out;
							if (b_DetailedLOCALOutput)
							{
								sheet.Cell(neighbour + 7, i * 5 + 1).Value = neighbours.ElementAt(neighbour).Name;
								sheet.Cell(neighbour + 7, i * 5 + 2).Value = neighbours.ElementAt(neighbour).ID;
								sheet.Cell(neighbour + 7, i * 5 + 3).Value = Math.Round(neighbours.ElementAt(neighbour).Out, 3);
								sheet.Cell(neighbour + 7, i * 5 + 4).Value = Math.Round(neighbours.ElementAt(neighbour).Pre, 5);
							}
						}
						if (serie != null)
						{
							// Series rows are reduced with the same stepping as the neighbours,
							// and points outside the range or inside a gap are set to zero so the
							// columns line up; the targets are all zero.
							serieInputs = new double[serie.Ns][];
							serieOutputs = new double[serie.Ns][];
							for (int row = 0; row < serie.Ns; row++)
							{
								serieInputs[row] = new double[reducedCount];
								serieOutputs[row] = new double[1];
								for (int point = 0; point < reducedCount; point++)
								{
									serieInputs[row][point] = serieSpectra[row, point * rf[k] + preoffset];
									if (sw + (point * rf[k] + preoffset) * wi < range[k][0] || sw + (point * rf[k] + preoffset) * wi > range[k][5] || (sw + (point * rf[k] + preoffset) * wi > range[k][1] && sw + (point * rf[k] + preoffset) * wi < range[k][2]) || (sw + (point * rf[k] + preoffset) * wi > range[k][3] && sw + (point * rf[k] + preoffset) * wi < range[k][4]))
									{
										serieInputs[row][point] = 0.0;
									}
								}
								serieOutputs[row][0] = 0.0;
							}
							HashSet<string> serieNames = new HashSet<string>();
							for (int row = 0; row < serie.samples.Count; row++)
							{
								serieNames.Add(serie.samples[row].Name);
							}
							// Each repeat series is centred per sample name by subtracting that
							// name's mean spectrum, so only within-sample variation remains. The
							// targets serieOutputs are zero.
							for (int nameIndex = 0; nameIndex < serieNames.Count; nameIndex++)
							{
								double[] nameMean = new double[reducedCount];
								int nameCount = 0;
								// Rows are matched to names through serie.samples[row]; for
								// example, names A, A, B give A the mean of rows 0 and 1 and give
								// B row 2 alone.
								for (int row = 0; row < serieInputs.GetLength(0); row++)
								{
									if (serieNames.ElementAt(nameIndex) == serie.samples[row].Name)
									{
										for (int point = 0; point < reducedCount; point++)
										{
											nameMean[point] += serieInputs[row][point];
										}
										nameCount++;
									}
								}
								for (int point = 0; point < reducedCount; point++)
								{
									nameMean[point] /= nameCount;
								}
								for (int row = 0; row < serieInputs.GetLength(0); row++)
								{
									if (serieNames.ElementAt(nameIndex) == serie.samples[row].Name)
									{
										for (int point = 0; point < reducedCount; point++)
										{
											serieInputs[row][point] -= nameMean[point];
										}
									}
								}
							}
						}
						// Running total of neighbours removed over all passes; it is used only to
						// place the outlier rows in the sheet.
						int removedCount = 0;
						if (debug)
						{
							Console.Out.WriteLine("2");
						}
						// One pass more than OutlierPasses[k]. Passes before the last may drop
						// outliers and refit, and the loop ends early on the first pass that flags
						// nothing. The last pass only reports, because flagging is skipped when pass
						// equals OutlierPasses[k].
						for (int pass = 0; pass < OutlierPasses[k] + 1; pass++)
						{
							if (debug)
							{
								Console.Out.WriteLine("3");
							}
							timings = timings + "outlier " + (pass + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
							bool outlierFound = false;
							// Each pass takes NoSamples[k] neighbours, or all that are left when the
							// library has fewer samples with lab data or removals took some.
							sampleCount = Math.Min(NoSamples[k], neighbours.Count);
							List<int> outlierIndices = new List<int>();
							double[][] unknownInputs = new double[1][];
							unknownInputs[0] = new double[reducedCount];
							plsInputs = new double[sampleCount][];
							plsOutputs = new double[sampleCount][];
							// Fresh copies of each neighbour's reduced spectrum and lab value for
							// the first sampleCount entries of neighbours.
							for (int neighbour = 0; neighbour < sampleCount; neighbour++)
							{
								plsInputs[neighbour] = new double[reducedCount];
								for (int point = 0; point < reducedCount; point++)
								{
									plsInputs[neighbour][point] = neighbours.ElementAt(neighbour).Inn[point];
								}
								plsOutputs[neighbour] = new double[1];
								plsOutputs[neighbour][0] = neighbours.ElementAt(neighbour).Out;
							}
							for (int point = 0; point < reducedCount; point++)
							{
								unknownInputs[0][point] = reducedUnknown[point];
							}
							double[][] unknownOutputs = new double[1][] { new double[1] };
							double[] spectralMean = null;
							double labMean = 0.0;
							// meanCenter returns the centred neighbour data with its spectral and
							// lab means; the null and zero passed in are the starting values of
							// those means.
							CVGroups cVGroups = meanCenter(plsInputs, plsOutputs, spectralMean, labMean, reducedCount);
							plsInputs = cVGroups.inputs3;
							plsOutputs = cVGroups.outputs3;
							spectralMean = cVGroups.spec_mean3;
							labMean = cVGroups.lab_mean3;
							// inputs and outputs keep only the mean-centred neighbours. plsInputs
							// and plsOutputs may be extended below with the repeat-series rows, so
							// the PLS is fitted on the extended set, while losses, fitted values
							// and leverages use the neighbours only.
							double[][] inputs = plsInputs;
							double[][] outputs = plsOutputs;
							if (serie != null)
							{
								double[][] extendedInputs = new double[serie.Ns + plsInputs.GetLength(0)][];
								double[][] extendedOutputs = new double[serie.Ns + plsInputs.GetLength(0)][];
								for (int row = 0; row < plsInputs.GetLength(0); row++)
								{
									extendedInputs[row] = new double[reducedCount];
									extendedOutputs[row] = new double[1];
									for (int point = 0; point < reducedCount; point++)
									{
										extendedInputs[row][point] = plsInputs[row][point];
									}
									extendedOutputs[row][0] = plsOutputs[row][0];
								}
								for (int row = 0; row < serie.Ns; row++)
								{
									extendedInputs[row + plsInputs.GetLength(0)] = new double[reducedCount];
									extendedOutputs[row + plsInputs.GetLength(0)] = new double[1];
									for (int point = 0; point < reducedCount; point++)
									{
										// Series rows are scaled by rfactor[k] * sqrt((neighbours
										// - 11) / (series rows - 1)); with 50 neighbours and 6
										// rows that is rfactor * sqrt(39/5), about 2.79 * rfactor.
										// Below 11 neighbours the ratio is negative and Math.Sqrt
										// yields NaN.
										extendedInputs[row + plsInputs.GetLength(0)][point] = serieInputs[row][point] * rfactor[k] * Math.Sqrt((double)(plsInputs.GetLength(0) - 10 - 1) / (double)(serieInputs.GetLength(0) - 1));
									}
									extendedOutputs[row + plsInputs.GetLength(0)][0] = serieOutputs[row][0];
								}
								plsInputs = extendedInputs;
								plsOutputs = extendedOutputs;
							}
							timings = timings + "PLS " + (k + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
							PLShome pls = null;
							// One row per neighbour and one column per factor, so fitted values
							// can later be averaged over the F-factor range.
							double[][] fittedByFactor = new double[inputs.GetLength(0)][];
							for (int row = 0; row < inputs.GetLength(0); row++)
							{
								fittedByFactor[row] = new double[FStopFactor[k]];
							}
							HValues neighbourLeverage = default(HValues);
							HValues unknownLeverage = default(HValues);
							// Centres the single unknown spectrum with the neighbours' spectral
							// mean, spectralMean. The call's return value is ignored, so this relies on
							// meanCenter changing unknownInputs in place.
							meanCenter(unknownInputs, unknownOutputs, spectralMean, labMean, reducedCount);
							double meanSquaredError = 0.0;
							// The model is built once per pass with FStopFactor[k] factors;
							// Transform(x, factor) then yields the centred prediction that uses
							// factor index factor.
							pls = new PLShome(plsInputs, plsOutputs, FStopFactor[k], plsMode);
							for (int factor = 0; factor < FStopFactor[k]; factor++)
							{
								double[][] fitted = pls.Transform(inputs, factor);
								// Loss of the centred fitted values against the centred neighbour
								// targets, which excludes the series rows.
								double loss = new SquareLoss(outputs).Loss(fitted);
								double[][] unknownFitted = pls.Transform(unknownInputs, factor);
								for (int row = 0; row < inputs.GetLength(0); row++)
								{
									fittedByFactor[row][factor] = fitted[row][0];
								}
								// Only losses for the F range are summed; FStartFactor 3 and
								// FStopFactor 8 add factor indices 2 through 7, six terms.
								if (factor >= FStartFactor[k] - 1 && factor < FStopFactor[k])
								{
									meanSquaredError += loss;
								}
								// Each factor index stores its own prediction, with the lab
								// mean labMean added back, because centring removed it. Slot 0 is
								// overwritten below by the averaged result.
								l_erg[i][k][factor] = (float)(unknownFitted[0][0] + labMean);
							}
							// Leverages for the unknown measured against the neighbours, and for
							// the neighbours themselves; gHs and nHs are indexed [row][factor].
							unknownLeverage = getHValues(pls, unknownInputs, inputs, FStopFactor[k], FStartFactor[k]);
							neighbourLeverage = getHValues(pls, inputs, FStopFactor[k], FStartFactor[k]);
							double predictionSum = 0.0;
							// The final prediction averages the StartFactor..StopFactor slots, a
							// range separate from the F range; Start 4 and Stop 6 average slots 3,
							// 4 and 5 and divide by 3. StopFactor must not exceed FStopFactor.
							for (int factor = StartFactor[k] - 1; factor < StopFactor[k]; factor++)
							{
								predictionSum += (double)l_erg[i][k][factor];
							}
							l_erg[i][k][0] = (float)(predictionSum / (double)(StopFactor[k] - StartFactor[k] + 1));
							// Rescales around eqa_mean, since y*slope - mean*(slope-1) = mean +
							// slope*(y-mean); slope 1.1, mean 10 and y 12 give 12.2, and bias is
							// then added.
							l_erg[i][k][0] = l_erg[i][k][0] * slope[k] - eqa_mean[k] * (slope[k] - 1f);
							l_erg[i][k][0] = l_erg[i][k][0] + bias[k];
							l_H[i][k][0] = 0f;
							l_nH[i][k][0] = 0f;
							// l_H and l_nH become root-mean-square leverages over the same factor
							// range; gH values 1, 2 and 2 give sqrt(9/3), about 1.73.
							for (int factor = StartFactor[k] - 1; factor < StopFactor[k]; factor++)
							{
								l_H[i][k][0] += (float)(unknownLeverage.gHs[0][factor] * unknownLeverage.gHs[0][factor]);
								l_nH[i][k][0] += (float)(unknownLeverage.nHs[0][factor] * unknownLeverage.nHs[0][factor]);
							}
							l_H[i][k][0] = (float)Math.Sqrt(l_H[i][k][0] / (float)(StopFactor[k] - StartFactor[k] + 1));
							l_nH[i][k][0] = (float)Math.Sqrt(l_nH[i][k][0] / (float)(StopFactor[k] - StartFactor[k] + 1));
							// The best-ranked neighbour still in the list after this pass's
							// removals from earlier passes.
							l_Neighbor[i][k][0] = neighbours[0].Name;
							for (int factor = 0; factor < StopFactor[k]; factor++)
							{
								if (debug)
								{
									Console.Out.WriteLine(l_erg[i][k][factor].ToString("F4") + "\t" + unknownLeverage.gHs[0][factor].ToString("F2"));
								}
							}
							if (debug)
							{
								Console.Out.WriteLine();
							}
							if (b_DetailedLOCALOutput)
							{
								sheet.Cell(2, i * 5 + 4).Value = Math.Round(l_erg[i][k][0], 3);
								// Infinite leverages are left out of the sheet and their cells
								// stay empty.
								if (!float.IsInfinity(l_H[i][k][0]))
								{
									sheet.Cell(3, i * 5 + 4).Value = Math.Round(l_H[i][k][0], 2);
								}
								if (!float.IsInfinity(l_nH[i][k][0]))
								{
									sheet.Cell(4, i * 5 + 4).Value = Math.Round(l_nH[i][k][0], 2);
								}
							}
							// meanSquaredError is the mean squared fit error over the F-factor range, so
							// Math.Sqrt(meanSquaredError) is the SEC shown in the report and the scale for
							// the t test below.
							meanSquaredError /= (double)(FStopFactor[k] - FStartFactor[k] + 1);
							// Each neighbour's Pre now changes from a similarity score to its
							// fitted lab value, averaged over the F range with labMean added back;
							// gH is taken at factor index FStartFactor-1 only.
							for (int row = 0; row < inputs.GetLength(0); row++)
							{
								double fittedSum = 0.0;
								for (int factor = FStartFactor[k] - 1; factor < FStopFactor[k]; factor++)
								{
									fittedSum += fittedByFactor[row][factor];
								}
								neighbours.ElementAt(row).Pre = fittedSum / (FStopFactor[k] - FStartFactor[k] + 1) + labMean;
								neighbours.ElementAt(row).gH = neighbourLeverage.gHs[row][FStartFactor[k] - 1];
							}
							if (pass < OutlierPasses[k])
							{
								for (int neighbour = 0; neighbour < sampleCount; neighbour++)
								{
									// A neighbour is flagged when its residual exceeds TOutlier[k]
									// times the SEC, or otherwise when its leverage exceeds
									// HOutlier[k]; for example, SEC 0.5 and residual 1.6 give 3.2,
									// which is flagged when TOutlier is 3.
									if (Math.Abs(neighbours.ElementAt(neighbour).Out - neighbours.ElementAt(neighbour).Pre) / Math.Sqrt(meanSquaredError) > TOutlier[k])
									{
										outlierIndices.Add(neighbour);
										outlierFound = true;
									}
									else if (neighbours.ElementAt(neighbour).gH > HOutlier[k])
									{
										outlierIndices.Add(neighbour);
										outlierFound = true;
									}
								}
								outlierIndices.Sort();
								// Removal runs from the highest index down, so earlier removals do
								// not shift the positions of later ones in neighbours.
								for (int outlier = outlierIndices.Count - 1; outlier > -1; outlier--)
								{
									// The stored index is shifted up by one and back down again
									// below, so it addresses the same entry in neighbours.
									int outlierPosition = outlierIndices.ElementAt(outlier) + 1;
									if (b_DetailedLOCALOutput)
									{
										// Outlier rows are placed below the selected list. removedCount
										// and pass push each pass's block down past the earlier
										// ones.
										sheet.Cell(outlier + 17 + NoSamples[k] + removedCount + pass, i * 5 + 1).Value = neighbours.ElementAt(outlierPosition - 1).Name;
										sheet.Cell(outlier + 17 + NoSamples[k] + removedCount + pass, i * 5 + 2).Value = Math.Round(neighbours.ElementAt(outlierPosition - 1).Out, 3);
										sheet.Cell(outlier + 17 + NoSamples[k] + removedCount + pass, i * 5 + 3).Value = Math.Round(neighbours.ElementAt(outlierPosition - 1).Out - neighbours.ElementAt(outlierPosition - 1).Pre, 3);
										sheet.Cell(outlier + 17 + NoSamples[k] + removedCount + pass, i * 5 + 4).Value = Math.Round(neighbours.ElementAt(outlierPosition - 1).gH, 2);
									}
									neighbours.RemoveAt(outlierPosition - 1);
									if (b_DetailedLOCALOutput)
									{
										sheet.Cell(16 + NoSamples[k], i * 5 + 1).Value = "Outlier samples:";
										sheet.Cell(16 + NoSamples[k], i * 5 + 2).Value = "Value:";
										sheet.Cell(16 + NoSamples[k], i * 5 + 3).Value = "Diff:";
										sheet.Cell(16 + NoSamples[k], i * 5 + 4).Value = "gH:";
									}
								}
								// The flagged count is added after the removals, so the next
								// pass's outlier block starts below this one.
								removedCount += outlierIndices.Count;
							}
							if (b_DetailedLOCALOutput)
							{
								// One row per pass, from row 10+NoSamples[k], showing the pass
								// number, the SEC and how many neighbours were flagged.
								sheet.Cell(9 + NoSamples[k], i * 5 + 2).Value = "Outl Pass";
								sheet.Cell(9 + NoSamples[k], i * 5 + 3).Value = "SEC";
								sheet.Cell(9 + NoSamples[k], i * 5 + 4).Value = "no.";
								sheet.Cell(10 + pass + NoSamples[k], i * 5 + 2).Value = pass + 1;
								sheet.Cell(10 + pass + NoSamples[k], i * 5 + 3).Value = Math.Round(Math.Sqrt(meanSquaredError), 3);
								sheet.Cell(10 + pass + NoSamples[k], i * 5 + 4).Value = outlierIndices.Count;
							}
							// Reached on the first pass that flags nothing, and always on the last
							// pass, which never flags; the factor table is then written and the
							// pass loop ends.
							if (!outlierFound)
							{
								if (b_DetailedLOCALOutput)
								{
									sheet.Cell(10 + pass + NoSamples[k], i * 5 + 2).Value = "final";
									sheet.Cell(10 + pass + NoSamples[k] + 1, i * 5 + 4).Value = sampleCount;
									sheet.Cell(17 + NoSamples[k] + 20, i * 5 + 2).Value = "Factor: ";
									sheet.Cell(17 + NoSamples[k] + 20, i * 5 + 3).Value = "Pred: ";
									sheet.Cell(17 + NoSamples[k] + 20, i * 5 + 4).Value = "gH: ";
									sheet.Cell(17 + NoSamples[k] + 20, i * 5 + 5).Value = "nH: ";
								}
								// The table starts at factor index 1 because slot 0 now holds the
								// averaged, slope- and bias-corrected result rather than the
								// one-factor prediction.
								for (int factor = 1; factor < StopFactor[k]; factor++)
								{
									if (b_DetailedLOCALOutput)
									{
										sheet.Cell(factor + 18 + NoSamples[k] + 20, i * 5 + 2).Value = factor + 1;
										sheet.Cell(factor + 18 + NoSamples[k] + 20, i * 5 + 3).Value = Math.Round(l_erg[i][k][factor], 2);
										if (!double.IsInfinity(unknownLeverage.gHs[0][factor]))
										{
											sheet.Cell(factor + 18 + NoSamples[k] + 20, i * 5 + 4).Value = Math.Round(unknownLeverage.gHs[0][factor], 2);
										}
										if (!double.IsInfinity(unknownLeverage.nHs[0][factor]))
										{
											sheet.Cell(factor + 18 + NoSamples[k] + 20, i * 5 + 5).Value = Math.Round(unknownLeverage.nHs[0][factor], 2);
										}
									}
								}
								break;
							}
						}
						// Only constituents that ran the PLS reach this point, so skipped
						// constituents add no column to the line.
						resultLine = resultLine + "\t" + Math.Round(l_erg[i][k][0], 3);
					}
					// The line is passed through the shared field woutput; the progress call
					// itself carries only zeros.
					woutput = resultLine;
					((BackgroundWorker)sender).ReportProgress(0, 0);
					resultLine = "";
					// Checked once per unknown after its results are reported; a stop keeps the
					// finished samples and still saves the workbook.
					if (!running)
					{
						if (b_DetailedLOCALOutput)
						{
							// The file name uses the last timestamp taken in the loop, in
							// yyyyMMdd-HHmmss-fff form, and is joined to logdir with a backslash.
							string workbookPath = logdir + "\\LOCAL_detailed_output_" + string.Format("{0:yyyyMMdd-HHmmss-fff}", now) + ".xlsx";
							workbook.SaveAs(workbookPath);
						}
						return;
					}
				}
				// Set only when every unknown has been processed; an early stop returns before
				// this line.
				e.Result = timings;
				if (b_DetailedLOCALOutput)
				{
					string workbookPath = logdir + "\\LOCAL_detailed_output_" + string.Format("{0:yyyyMMdd-HHmmss-fff}", now) + ".xlsx";
					workbook.SaveAs(workbookPath);
				}
			}
			catch (Exception ex)
			{
				// The exception is only written to the console, so the worker finishes with no
				// error and no result set.
				Console.Out.WriteLine(ex.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace);
			}
		}
	}
}
