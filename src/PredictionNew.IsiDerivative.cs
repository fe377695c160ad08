/*
 * Computes a smoothed finite difference of a sampled series in three fixed stages that share two
 * instance fields, preoffset and postoffset. The first stage takes a difference of order n (0 to
 * 4) with lag m from the first wave points of X. It stores each value in the middle of the points
 * it used. The second and third stages apply moving averages of width o and then p (1 to 40), each
 * reading the array the stage before it wrote. Each stage widens the two fields by the reach of
 * its window, and the next stage takes its loop bounds from them, so the stages must run in this
 * order. Entries outside the final margins stay zero, and after return the fields hold those
 * margins.
 */
using System.CodeDom.Compiler;
using System.Management;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Xml.Serialization;
using Accord;
using Accord.Math;
using Accord.Math.Optimization;
using Accord.Neuro;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;
using Ionic.Zip;

namespace Alligator
{
    public partial class PredictionNew
    {
        /// <summary>
        /// Returns a new array of length wave. X must hold at least wave points, or the order-0
        /// copy and the difference reads throw IndexOutOfRangeException. For n from 0 to 4 and o, p
        /// from 1 to 40, the filled entries run from the final preoffset to wave - 1 minus the
        /// final postoffset. Their count is wave - n*m - (o - 1) - (p - 1) when that is positive.
        /// Example: wave = 100, n = 2, m = 3, o = 5, p = 4 gives 100 - 6 - 4 - 3 = 87 entries,
        /// indices 6 to 92.
        /// </summary>
        public float[] ISIableit(float[] X, int n, int m, int o, int p, int wave)
        {
            // span bounds only the difference loops. Both smoothing stages take their bounds from
            // the margin fields instead.
            int span;
            // Each stage reads only the array of the stage before it and writes its own, so no
            // window sum sees a value already changed in the same pass. Entries a stage does not
            // write keep the 0 they get at allocation.
            float[] differenced = new float[wave];
            // Holds the first moving average. Only entries between the margins as they stand after
            // the first pass are computed; the rest stay 0.
            float[] smoothed = new float[wave];
            // Holds the second moving average and is the array returned. Only indices between the
            // final margins are computed.
            float[] smoothedTwice = new float[wave];
            // The checked block makes integer overflow in margin and index arithmetic, such as n *
            // m or 3 * m + i, throw OverflowException instead of wrapping around. It has no effect
            // on the float sums, which can still round or reach infinity.
            checked
            {
                // last is the last valid index. Every loop bound below is inclusive.
                int last = wave - 1;
                // Both fields are set here from n and m alone, so margins left by an earlier call
                // do not carry over. preoffset counts the leading entries the difference cannot
                // fill: n * m / 2, rounded down. Example: n = 3, m = 3 gives 9 / 2 = 4.
                preoffset = n * m / 2;
                // postoffset rounds the other half up, so for a product of zero or more the two
                // margins add up to n * m. An odd product puts the extra unfilled entry at the
                // end. Example: n = 3, m = 3 gives 10 / 2 = 5 trailing entries.
                postoffset = (n * m + 1) / 2;
                // span is the number of points one difference consumes. Each difference loop runs
                // wave - span times, from i = 0 to last - span. If wave is not larger than span the
                // loop never runs and the first stage stays all zeros, with no exception.
                span = preoffset + postoffset;
                // n selects the order of the difference. An order outside 0 to 4 matches no case,
                // so differenced stays all zeros, but the margins still total n * m.
                switch (n)
                {
                    // Order 0 takes no difference. Both margins are 0 and X is copied, so the two
                    // smoothing passes work on the raw series.
                    case 0:
                        {
                            int start = 0;
                            int end = last;
                            for (int i = start; i <= end; i++)
                            {
                                // Reads X[0] to X[wave - 1]. Points of X beyond wave are never
                                // read, here or in any other case.
                                differenced[i] = X[i];
                            }

                            break;
                        }

                    // First order. Example: m = 4 and wave = 10 set both margins to 2 and span to
                    // 4, so i runs 0 to 5 and fills indices 2 to 7.
                    case 1:
                        {
                            int start = 0;
                            // Since span equals m for this order, the farthest read, X[m + i],
                            // reaches X[last] at the last i and never beyond it.
                            int end = last - span;
                            for (int i = start; i <= end; i++)
                            {
                                // Each value is the earlier point minus the later one, so a rising
                                // series gives negative values. Example: X[i] = i with m = 4 gives
                                // 0 - 4 = -4 at every filled index. The value lands preoffset
                                // points after i, which is the middle of the pair, rounded down
                                // for an odd lag.
                                differenced[preoffset + i] = (float)(X[i] - X[m + i]);
                            }

                            break;
                        }

                    // Second order, with span 2 * m and both margins equal to m.
                    case 2:
                        {
                            int start = 0;
                            int end = last - span;
                            for (int i = start; i <= end; i++)
                            {
                                // Coefficients 1, -2, 1, centred on X[m + i], which is exactly the
                                // index written, because preoffset equals m. Example: m = 1 on X =
                                // 0, 1, 4, 9, 16 with wave = 5 fills indices 1 to 3, each with 0 -
                                // 2 + 4 = 2.
                                differenced[preoffset + i] = (float)(X[i] - 2f * X[m + i] + X[2 * m + i]);
                            }

                            break;
                        }

                    // Third order, span 3 * m. For odd m the product is odd, so the trailing
                    // margin is one larger than the leading one. Example: m = 1 gives margins 1
                    // and 2.
                    case 3:
                        {
                            int start = 0;
                            int end = last - span;
                            for (int i = start; i <= end; i++)
                            {
                                // Coefficients 1, -3, 3, -1, again earlier minus later, so the
                                // result is the negative of the usual forward third difference.
                                // Example: m = 1 on X = 0, 1, 8, 27 with wave = 4 runs only i = 0
                                // and stores 0 - 3 + 24 - 27 = -6 at index 1.
                                differenced[preoffset + i] = (float)(X[i] - 3f * X[m + i] + 3f * X[2 * m + i] - X[3 * m + i]);
                            }

                            break;
                        }

                    // Fourth order, span 4 * m, with both margins equal to 2 * m. Example: m = 2
                    // and wave = 20 run i from 0 to 11 and fill indices 4 to 15.
                    case 4:
                        {
                            int start = 0;
                            int end = last - span;
                            for (int i = start; i <= end; i++)
                            {
                                // Fourth difference, with coefficients 1, -4, 6, -4, 1. The
                                // coefficients of every order above zero sum to zero, so a
                                // constant offset in X cancels. The last point read is always
                                // X[last], so no order reads past index wave - 1.
                                differenced[preoffset + i] = (float)(X[i] - 4f * X[m + i] + 6f * X[2 * m + i] - 4f * X[3 * m + i] + X[4 * m + i]);
                            }

                            break;
                        }
                }

                // The first smoothing pass widens the margins left by the difference stage, so it
                // must run after that stage. Its loops are bounded by those margins. A width
                // outside 1 to 40 matches no case: smoothed stays all zeros, the margins keep their
                // difference-stage values, and the second pass then averages zeros.
                switch (o)
                {
                    // Width 1 averages a single point, so this pass is a plain copy and the margin
                    // fields stay unchanged.
                    case 1:
                        {
                            int start = 0;
                            // The copy runs over the whole array, not between the margins. The
                            // margin entries are already 0, so they come across as 0.
                            int end = last;
                            for (int i = start; i <= end; i++)
                            {
                                smoothed[i] = differenced[i];
                            }

                            break;
                        }

                    // Width 2 has no centre point. Its window reaches one point forward and none
                    // back, so only the trailing margin grows.
                    case 2:
                        {
                            // postoffset must grow before end is computed from it. That pulls the
                            // last i back by one, so the read at i + 1 stays inside the filled
                            // span.
                            postoffset++;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // At the last i, i + 1 equals last minus the previous postoffset,
                                // which is the last entry the difference stage filled. Each pair
                                // average is stored at its left point.
                                smoothed[i] = (float)((differenced[i] + differenced[i + 1]) / 2.0);
                            }

                            break;
                        }

                    // Width 3 is symmetric, one point back and one forward, so each margin grows
                    // by 1.
                    case 3:
                        {
                            preoffset++;
                            postoffset++;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with the differenced array filled at indices 1 to 3 as {2, 4, 6} and
                                // wave = 5, width 3 writes only index 2, as (2 + 4 + 6) / 3 = 4.
                                // Indices 1 and 3 would need the zero margins, so they are left at
                                // 0.
                                smoothed[i] = (float)((differenced[i - 1] + differenced[i] + differenced[i + 1]) / 3.0);
                            }

                            break;
                        }

                    // Even widths reach one point further forward than back: postoffset grows by
                    // half the width and preoffset by one less. Width 4 reads i - 1 to i + 2.
                    case 4:
                        {
                            preoffset++;
                            postoffset += 2;
                            int start = preoffset;
                            int end = last - postoffset;
                            // Bounds taken from the grown margins keep every window inside the
                            // filled span. At the first i the leftmost point read is the previous
                            // preoffset. At the last i the rightmost point read is last minus the
                            // previous postoffset. If the margins did not grow, the edge windows
                            // would average in zero margin entries, and at i = 0 the index i - 1
                            // would fall before the array.
                            for (int i = start; i <= end; i++)
                            {
                                // The sum is formed in float and then divided by a double literal,
                                // so the division runs in double and the cast rounds the mean back
                                // to float. Example: 1, 2, 3, 4 gives 10 / 4.0 = 2.5.
                                smoothed[i] = (float)((differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2]) / 4.0);
                            }

                            break;
                        }

                    case 5:
                        {
                            // Worked example: a difference with n = 2, m = 3 on wave = 100 fills
                            // indices 3 to 96. Width 5 moves both margins to 5, so smoothed holds
                            // indices 5 to 94, and the window at i = 5 reads indices 3 to 7.
                            preoffset += 2;
                            postoffset += 2;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Odd widths centre the window on i, with (width - 1) / 2 points
                                // on each side, here two. Example: 1, 2, 3, 4, 10 averages to 20 /
                                // 5.0 = 4.
                                smoothed[i] = (float)((differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2]) / 5.0);
                            }

                            break;
                        }

                    // Width 6 reaches 2 back and 3 forward. Example: after a first-order
                    // difference with m = 4 on wave = 10, margins 2 and 2 become 4 and 5, so only
                    // i = 4 runs, reading indices 2 to 7, exactly the filled span.
                    case 6:
                        {
                            preoffset += 2;
                            postoffset += 3;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Each width leaves width - 1 fewer filled entries than it read.
                                // In the example above, the 6 entries 2 to 7 yield just one.
                                smoothed[i] = (float)((differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3]) / 6.0);
                            }

                            break;
                        }

                    // Width 7 reaches 3 on each side. If the filled span holds fewer than 7
                    // entries, end falls below start and the loop does not run, so smoothed stays
                    // all zeros while the margins still grow.
                    case 7:
                        {
                            preoffset += 3;
                            postoffset += 3;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: on raw data (n = 0) with wave = 7, the margins become 3
                                // and 3 and the single output, at index 3, is the mean of all
                                // seven points.
                                smoothed[i] = (float)((differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3]) / 7.0);
                            }

                            break;
                        }

                    // Width 8 reaches 3 back and 4 forward. Example: raw data with wave = 20 gives
                    // i from 3 to 15, which is 13 outputs, or 20 - 8 + 1.
                    case 8:
                        {
                            preoffset += 3;
                            postoffset += 4;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // The divisor equals the number of terms, so each output is a
                                // plain mean. Provided the difference stage filled its span, the
                                // bounds keep every term off the zero margins.
                                smoothed[i] = (float)((differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4]) / 8.0);
                            }

                            break;
                        }

                    // Width 9 reaches 4 on each side. Example: n = 1, m = 2 on wave = 30 leave
                    // margins 1 and 1. They become 5 and 5, so smoothed holds indices 5 to 24.
                    case 9:
                        {
                            preoffset += 4;
                            postoffset += 4;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // In that example the window at i = 5 reads indices 1 to 9,
                                // starting at the first entry the difference filled.
                                smoothed[i] = (float)((differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4]) / 9.0);
                            }

                            break;
                        }

                    // Width 10 reaches 4 back and 5 forward. From margins 3 and 3 (n = 2, m = 3)
                    // on wave = 100, they become 7 and 8, so i runs 7 to 91.
                    case 10:
                        {
                            preoffset += 4;
                            postoffset += 5;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // In that example the window at i = 91 ends at index 96, the last
                                // entry the second-order difference filled.
                                smoothed[i] = (float)((differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5]) / 10.0);
                            }

                            break;
                        }

                    // Width 11 reaches 5 on each side. As in every case, the margins grow by one
                    // less than the width in total, here by 10.
                    case 11:
                        {
                            preoffset += 5;
                            postoffset += 5;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: a window holding 0, 1, ..., 10 averages to 55 / 11.0 =
                                // 5.
                                smoothed[i] = (float)((differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5]) / 11.0);
                            }

                            break;
                        }

                    // Width 12 reaches 5 back and 6 forward. The window's centre lies half a point
                    // after i, so a linear ramp comes out shifted by half a step.
                    case 12:
                        {
                            preoffset += 5;
                            postoffset += 6;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with differenced[k] = k, the window at i = 20 reads 15
                                // to 26, whose mean is 246 / 12.0 = 20.5.
                                smoothed[i] = (float)((differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6]) / 12.0);
                            }

                            break;
                        }

                    // Width 13 reaches 6 on each side, so a linear ramp comes out without a shift.
                    case 13:
                        {
                            preoffset += 6;
                            postoffset += 6;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with differenced[k] = k, the window at i = 20 reads 14
                                // to 26 and averages to 260 / 13.0 = 20.
                                smoothed[i] = (float)((differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6]) / 13.0);
                            }

                            break;
                        }

                    // Width 14 reaches 6 back and 7 forward. Example: raw data with wave = 50
                    // gives margins 6 and 7 and i from 6 to 42, which is 37 outputs, or 50 - 14 +
                    // 1.
                    case 14:
                        {
                            preoffset += 6;
                            postoffset += 7;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // The fourteen terms are added left to right in float precision;
                                // only the final division is done in double.
                                smoothed[i] = (float)((differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7]) / 14.0);
                            }

                            break;
                        }

                    // Width 15 reaches 7 on each side. Example: raw data with wave = 15 leaves a
                    // single output, at index 7.
                    case 15:
                        {
                            preoffset += 7;
                            postoffset += 7;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // A constant run of value c sums to 15 * c and divides back to c,
                                // so a flat stretch passes through unchanged apart from float
                                // rounding.
                                smoothed[i] = (float)((differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7]) / 15.0);
                            }

                            break;
                        }

                    // Width 16 reaches 7 back and 8 forward. Example: after n = 4, m = 2 on wave =
                    // 40, margins 4 and 4 become 11 and 12, so i runs 11 to 27.
                    case 16:
                        {
                            preoffset += 7;
                            postoffset += 8;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // In that example the window at i = 11 reads indices 4 to 19 and
                                // the one at i = 27 reads 20 to 35; 35 is the last index that
                                // difference filled.
                                smoothed[i] = (float)((differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8]) / 16.0);
                            }

                            break;
                        }

                    // Width 17 reaches 8 on each side. Together with n * m, the first pass's total
                    // reach of 16 gives the number of entries smoothed loses against wave.
                    case 17:
                        {
                            preoffset += 8;
                            postoffset += 8;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 100 gives i from 8 to 91, which is
                                // 84 outputs, or 100 - 17 + 1.
                                smoothed[i] = (float)((differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8]) / 17.0);
                            }

                            break;
                        }

                    // Width 18 reaches 8 back and 9 forward. As with every even width, postoffset
                    // grows by one more than preoffset, so the trailing margin pulls ahead of the
                    // leading one.
                    case 18:
                        {
                            preoffset += 8;
                            postoffset += 9;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 1 and 2 (n = 3, m = 1), they become 9 and
                                // 11. On wave = 60, i then runs 9 to 48 and reads indices 1 to 57.
                                smoothed[i] = (float)((differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9]) / 18.0);
                            }

                            break;
                        }

                    // Width 19 reaches 9 on each side.
                    case 19:
                        {
                            preoffset += 9;
                            postoffset += 9;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 19 gives a single output, at index
                                // 9, the mean of all the points.
                                smoothed[i] = (float)((differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9]) / 19.0);
                            }

                            break;
                        }

                    // Width 20 reaches 9 back and 10 forward.
                    case 20:
                        {
                            preoffset += 9;
                            postoffset += 10;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with differenced filled at 3 to 96 (n = 2, m = 3, wave
                                // = 100), the margins become 12 and 13, so i runs 12 to 86 and
                                // reads from index 3 up to 96.
                                smoothed[i] = (float)((differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10]) / 20.0);
                            }

                            break;
                        }

                    // Width 21 reaches 10 on each side, so each margin grows by 10.
                    case 21:
                        {
                            preoffset += 10;
                            postoffset += 10;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: on raw data with wave = 20, end is 9 and start is 10,
                                // so no output is written and smoothed stays all zeros.
                                smoothed[i] = (float)((differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10]) / 21.0);
                            }

                            break;
                        }

                    // Width 22 reaches 10 back and 11 forward.
                    case 22:
                        {
                            preoffset += 10;
                            postoffset += 11;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 22 yields one output, at index 10,
                                // averaging indices 0 to 21.
                                smoothed[i] = (float)((differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11]) / 22.0);
                            }

                            break;
                        }

                    // Width 23 reaches 11 on each side.
                    case 23:
                        {
                            preoffset += 11;
                            postoffset += 11;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: n = 1, m = 5 leave margins 2 and 3. On wave = 50 these
                                // become 13 and 14, so i runs 13 to 35 and reads indices 2 to 46.
                                smoothed[i] = (float)((differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11]) / 23.0);
                            }

                            break;
                        }

                    // Width 24 reaches 11 back and 12 forward.
                    case 24:
                        {
                            preoffset += 11;
                            postoffset += 12;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: a constant differenced value of 3 across the window
                                // sums to 72, and 72 / 24.0 = 3.
                                smoothed[i] = (float)((differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12]) / 24.0);
                            }

                            break;
                        }

                    // Width 25 reaches 12 on each side.
                    case 25:
                        {
                            preoffset += 12;
                            postoffset += 12;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 100 gives i from 12 to 87, which
                                // is 76 outputs, or 100 - 25 + 1.
                                smoothed[i] = (float)((differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12]) / 25.0);
                            }

                            break;
                        }

                    // Width 26 reaches 12 back and 13 forward.
                    case 26:
                        {
                            preoffset += 12;
                            postoffset += 13;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with differenced[k] = k, the window at i = 30 reads 18
                                // to 43 and gives 793 / 26.0 = 30.5, half a step ahead, as for
                                // every even width.
                                smoothed[i] = (float)((differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13]) / 26.0);
                            }

                            break;
                        }

                    // Width 27 reaches 13 on each side.
                    case 27:
                        {
                            preoffset += 13;
                            postoffset += 13;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 3 and 3 (n = 2, m = 3) on wave = 100, they
                                // become 16 and 16, so i runs 16 to 83 and reads indices 3 to 96.
                                smoothed[i] = (float)((differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13]) / 27.0);
                            }

                            break;
                        }

                    // Width 28 reaches 13 back and 14 forward.
                    case 28:
                        {
                            preoffset += 13;
                            postoffset += 14;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 30 gives i from 13 to 15, three
                                // outputs, since 30 - 28 + 1 = 3.
                                smoothed[i] = (float)((differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14]) / 28.0);
                            }

                            break;
                        }

                    // Width 29 reaches 14 on each side.
                    case 29:
                        {
                            preoffset += 14;
                            postoffset += 14;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: n = 4, m = 1 leave margins 2 and 2. On wave = 40 these
                                // become 16 and 16, so i runs 16 to 23 and reads indices 2 to 37.
                                smoothed[i] = (float)((differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14]) / 29.0);
                            }

                            break;
                        }

                    // Width 30 reaches 14 back and 15 forward.
                    case 30:
                        {
                            preoffset += 14;
                            postoffset += 15;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 29 gives end = 13, below start =
                                // 14, so the loop does not run.
                                smoothed[i] = (float)((differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15]) / 30.0);
                            }

                            break;
                        }

                    // Width 31 reaches 15 on each side.
                    case 31:
                        {
                            preoffset += 15;
                            postoffset += 15;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 31 gives a single output, at index
                                // 15.
                                smoothed[i] = (float)((differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15]) / 31.0);
                            }

                            break;
                        }

                    // Width 32 reaches 15 back and 16 forward.
                    case 32:
                        {
                            preoffset += 15;
                            postoffset += 16;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 1 and 1 (n = 1, m = 2) on wave = 64, they
                                // become 16 and 17, so i runs 16 to 46 and reads indices 1 to 62.
                                smoothed[i] = (float)((differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16]) / 32.0);
                            }

                            break;
                        }

                    // Width 33 reaches 16 on each side.
                    case 33:
                        {
                            preoffset += 16;
                            postoffset += 16;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with differenced[k] = k, the window at i = 40 reads 24
                                // to 56, sums to 1320 and averages to 40.
                                smoothed[i] = (float)((differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16]) / 33.0);
                            }

                            break;
                        }

                    // Width 34 reaches 16 back and 17 forward.
                    case 34:
                        {
                            preoffset += 16;
                            postoffset += 17;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 100 gives i from 16 to 82, which
                                // is 67 outputs, or 100 - 34 + 1.
                                smoothed[i] = (float)((differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16] + differenced[i + 17]) / 34.0);
                            }

                            break;
                        }

                    // Width 35 reaches 17 on each side.
                    case 35:
                        {
                            preoffset += 17;
                            postoffset += 17;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 3 and 3 on wave = 100, they become 20 and
                                // 20, so i runs 20 to 79 and reads indices 3 to 96.
                                smoothed[i] = (float)((differenced[i - 17] + differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16] + differenced[i + 17]) / 35.0);
                            }

                            break;
                        }

                    // Width 36 reaches 17 back and 18 forward.
                    case 36:
                        {
                            preoffset += 17;
                            postoffset += 18;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 36 leaves one output, at index 17,
                                // the mean of all 36 points.
                                smoothed[i] = (float)((differenced[i - 17] + differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16] + differenced[i + 17] + differenced[i + 18]) / 36.0);
                            }

                            break;
                        }

                    // Width 37 reaches 18 on each side.
                    case 37:
                        {
                            preoffset += 18;
                            postoffset += 18;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 1 and 2 (n = 3, m = 1) on wave = 80, they
                                // become 19 and 20, so i runs 19 to 59 and reads indices 1 to 77.
                                smoothed[i] = (float)((differenced[i - 18] + differenced[i - 17] + differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16] + differenced[i + 17] + differenced[i + 18]) / 37.0);
                            }

                            break;
                        }

                    // Width 38 reaches 18 back and 19 forward.
                    case 38:
                        {
                            preoffset += 18;
                            postoffset += 19;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 40 gives i from 18 to 20, three
                                // outputs, since 40 - 38 + 1 = 3.
                                smoothed[i] = (float)((differenced[i - 18] + differenced[i - 17] + differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16] + differenced[i + 17] + differenced[i + 18] + differenced[i + 19]) / 38.0);
                            }

                            break;
                        }

                    // Width 39 reaches 19 on each side.
                    case 39:
                        {
                            preoffset += 19;
                            postoffset += 19;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with differenced[k] = k, the window at i = 50 reads 31
                                // to 69 and averages to 50, so a ramp passes through without a
                                // shift, as for every odd width.
                                smoothed[i] = (float)((differenced[i - 19] + differenced[i - 18] + differenced[i - 17] + differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16] + differenced[i + 17] + differenced[i + 18] + differenced[i + 19]) / 39.0);
                            }

                            break;
                        }

                    // Width 40 is the largest first-pass width. The margins grow by 39 in total,
                    // 19 at the front and 20 at the back.
                    case 40:
                        {
                            preoffset += 19;
                            postoffset += 20;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with wave = 100 gives i from 19 to 79, which
                                // is 61 outputs. Each is a sum of 40 float terms divided by 40.0.
                                smoothed[i] = (float)((differenced[i - 19] + differenced[i - 18] + differenced[i - 17] + differenced[i - 16] + differenced[i - 15] + differenced[i - 14] + differenced[i - 13] + differenced[i - 12] + differenced[i - 11] + differenced[i - 10] + differenced[i - 9] + differenced[i - 8] + differenced[i - 7] + differenced[i - 6] + differenced[i - 5] + differenced[i - 4] + differenced[i - 3] + differenced[i - 2] + differenced[i - 1] + differenced[i] + differenced[i + 1] + differenced[i + 2] + differenced[i + 3] + differenced[i + 4] + differenced[i + 5] + differenced[i + 6] + differenced[i + 7] + differenced[i + 8] + differenced[i + 9] + differenced[i + 10] + differenced[i + 11] + differenced[i + 12] + differenced[i + 13] + differenced[i + 14] + differenced[i + 15] + differenced[i + 16] + differenced[i + 17] + differenced[i + 18] + differenced[i + 19] + differenced[i + 20]) / 40.0);
                            }

                            break;
                        }
                }

                // The second pass reads smoothed and starts from the margins the first pass left, so
                // the margins add up. The final margins are the difference margins plus the reach
                // of both windows. Example: n = 2, m = 3, o = 5 leave margins of 5 and 5. p = 4
                // then makes them 6 and 7 and fills indices 6 to 92 of a 100-point result. A p
                // outside 1 to 40 matches no case, so smoothedTwice stays all zeros and the result is
                // zeros even though the earlier stages ran.
                switch (p)
                {
                    // Width 1 copies smoothed as it stands and leaves the margins unchanged. With
                    // o = 1 as well, the array returned equals differenced.
                    case 1:
                        {
                            int start = 0;
                            int end = last;
                            for (int i = start; i <= end; i++)
                            {
                                // Copies all wave entries, so the zero margins of smoothed come
                                // across as zeros.
                                smoothedTwice[i] = smoothed[i];
                            }

                            break;
                        }

                    // Width 2 reads smoothed[i + 1]. Growing only postoffset keeps that read
                    // inside the entries the first pass filled.
                    case 2:
                        {
                            postoffset++;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 2 on raw data with wave = 10, the margins are
                                // 0 and 1. p = 2 makes them 0 and 2, so i runs 0 to 7 and reads up
                                // to smoothed[8], the last filled entry.
                                smoothedTwice[i] = (float)((smoothed[i] + smoothed[i + 1]) / 2.0);
                            }

                            break;
                        }

                    // Width 3 adds one point on each side to whatever margins the first pass left.
                    case 3:
                        {
                            preoffset++;
                            postoffset++;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 3 on raw data with wave = 10, margins 1 and 1
                                // become 2 and 2 and i runs 2 to 7. The two width-3 passes
                                // together reach 2 points on each side of i.
                                smoothedTwice[i] = (float)((smoothed[i - 1] + smoothed[i] + smoothed[i + 1]) / 3.0);
                            }

                            break;
                        }

                    case 4:
                        {
                            // Example: after o = 5 on wave = 100 the margins are 5 and 5. Width 4
                            // then runs i from 6 to 92 and reads smoothed from index 5 to index 94,
                            // exactly its filled span.
                            preoffset++;
                            postoffset += 2;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // With o = 4 and p = 4 on raw data, the leading margin reaches 2
                                // and the trailing one 4, since both even widths add their extra
                                // point at the back.
                                smoothedTwice[i] = (float)((smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2]) / 4.0);
                            }

                            break;
                        }

                    // Width 5 reaches two points on each side.
                    case 5:
                        {
                            preoffset += 2;
                            postoffset += 2;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 5 and 5 (n = 2, m = 3, o = 5, wave = 100),
                                // they become 7 and 7, so i runs 7 to 92 and the result holds 86
                                // entries.
                                smoothedTwice[i] = (float)((smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2]) / 5.0);
                            }

                            break;
                        }

                    // Width 6 reaches 2 back and 3 forward.
                    case 6:
                        {
                            preoffset += 2;
                            postoffset += 3;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 6 on raw data with wave = 20 (margins 2 and
                                // 3), p = 6 makes them 4 and 6. i then runs 4 to 13 and reads
                                // smoothed 2 to 16.
                                smoothedTwice[i] = (float)((smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3]) / 6.0);
                            }

                            break;
                        }

                    // Width 7 reaches three points on each side.
                    case 7:
                        {
                            preoffset += 3;
                            postoffset += 3;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: width 7 applied twice to raw data on wave = 30 gives
                                // margins 6 and 6 and i from 6 to 23. Each output then depends on
                                // 13 original points.
                                smoothedTwice[i] = (float)((smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3]) / 7.0);
                            }

                            break;
                        }

                    // Width 8 reaches 3 back and 4 forward.
                    case 8:
                        {
                            preoffset += 3;
                            postoffset += 4;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: if the first pass left margins of 10 and 10 on wave =
                                // 50, they become 13 and 14 and i runs 13 to 35.
                                smoothedTwice[i] = (float)((smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4]) / 8.0);
                            }

                            break;
                        }

                    // Width 9 reaches four points on each side.
                    case 9:
                        {
                            preoffset += 4;
                            postoffset += 4;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 9 gives a single output,
                                // at index 4, the mean of all nine points.
                                smoothedTwice[i] = (float)((smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4]) / 9.0);
                            }

                            break;
                        }

                    // Width 10 reaches 4 back and 5 forward.
                    case 10:
                        {
                            preoffset += 4;
                            postoffset += 5;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 5 and 5 on wave = 100, they become 9 and
                                // 10, so i runs 9 to 89.
                                smoothedTwice[i] = (float)((smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5]) / 10.0);
                            }

                            break;
                        }

                    // Width 11 reaches five points on each side.
                    case 11:
                        {
                            preoffset += 5;
                            postoffset += 5;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with o = 11 and p = 11 on raw data and wave = 21, the
                                // margins reach 10 and 10. Only index 10 is written, reading
                                // smoothed 5 to 15.
                                smoothedTwice[i] = (float)((smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5]) / 11.0);
                            }

                            break;
                        }

                    // Width 12 reaches 5 back and 6 forward.
                    case 12:
                        {
                            preoffset += 5;
                            postoffset += 6;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with smoothed[k] = k, the window at i = 30 reads 25 to
                                // 36 and gives 366 / 12.0 = 30.5, a half-step shift, as with any
                                // even width.
                                smoothedTwice[i] = (float)((smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6]) / 12.0);
                            }

                            break;
                        }

                    // Width 13 reaches six points on each side.
                    case 13:
                        {
                            preoffset += 6;
                            postoffset += 6;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 3 and 3 (n = 2, m = 3, o = 1) on wave =
                                // 100, they become 9 and 9, so i runs 9 to 90.
                                smoothedTwice[i] = (float)((smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6]) / 13.0);
                            }

                            break;
                        }

                    // Width 14 reaches 6 back and 7 forward.
                    case 14:
                        {
                            preoffset += 6;
                            postoffset += 7;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 14 gives one output, at
                                // index 6.
                                smoothedTwice[i] = (float)((smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7]) / 14.0);
                            }

                            break;
                        }

                    // Width 15 reaches seven points on each side.
                    case 15:
                        {
                            preoffset += 7;
                            postoffset += 7;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: o = 15 and then p = 15 on raw data with wave = 60 give
                                // margins 14 and 14 and i from 14 to 45. Each output then draws on
                                // 29 original points.
                                smoothedTwice[i] = (float)((smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7]) / 15.0);
                            }

                            break;
                        }

                    // Width 16 reaches 7 back and 8 forward.
                    case 16:
                        {
                            preoffset += 7;
                            postoffset += 8;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 5 and 5 on wave = 100, they become 12 and
                                // 13, so i runs 12 to 86.
                                smoothedTwice[i] = (float)((smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8]) / 16.0);
                            }

                            break;
                        }

                    // Width 17 reaches eight points on each side.
                    case 17:
                        {
                            preoffset += 8;
                            postoffset += 8;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: a constant smoothed value of 2 across the window sums
                                // to 34, and 34 / 17.0 = 2.
                                smoothedTwice[i] = (float)((smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8]) / 17.0);
                            }

                            break;
                        }

                    // Width 18 reaches 8 back and 9 forward.
                    case 18:
                        {
                            preoffset += 8;
                            postoffset += 9;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 50 gives margins 8 and 9
                                // and i from 8 to 40, which is 33 outputs, or 50 - 18 + 1.
                                smoothedTwice[i] = (float)((smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9]) / 18.0);
                            }

                            break;
                        }

                    // Width 19 reaches nine points on each side.
                    case 19:
                        {
                            preoffset += 9;
                            postoffset += 9;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 19 on raw data with wave = 40 (margins 9 and
                                // 9), the margins become 18 and 18, so i runs 18 to 21.
                                smoothedTwice[i] = (float)((smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9]) / 19.0);
                            }

                            break;
                        }

                    // Width 20 reaches 9 back and 10 forward.
                    case 20:
                        {
                            preoffset += 9;
                            postoffset += 10;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 5 and 5 on wave = 100, they become 14 and
                                // 15, so i runs 14 to 84 and reads smoothed 5 to 94.
                                smoothedTwice[i] = (float)((smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10]) / 20.0);
                            }

                            break;
                        }

                    // Width 21 reaches ten points on each side.
                    case 21:
                        {
                            preoffset += 10;
                            postoffset += 10;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 21 on raw data with wave = 40, the margins
                                // become 20 and 20. end falls to 19, below start = 20, so no entry
                                // is written.
                                smoothedTwice[i] = (float)((smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10]) / 21.0);
                            }

                            break;
                        }

                    // Width 22 reaches 10 back and 11 forward.
                    case 22:
                        {
                            preoffset += 10;
                            postoffset += 11;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 30 gives margins 10 and
                                // 11 and i from 10 to 18.
                                smoothedTwice[i] = (float)((smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11]) / 22.0);
                            }

                            break;
                        }

                    // Width 23 reaches eleven points on each side.
                    case 23:
                        {
                            preoffset += 11;
                            postoffset += 11;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 2 and 3 (n = 1, m = 5, o = 1) on wave =
                                // 60, they become 13 and 14, so i runs 13 to 45.
                                smoothedTwice[i] = (float)((smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11]) / 23.0);
                            }

                            break;
                        }

                    // Width 24 reaches 11 back and 12 forward.
                    case 24:
                        {
                            preoffset += 11;
                            postoffset += 12;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with smoothed[k] = k, the window at i = 40 reads 29 to
                                // 52, sums to 972 and averages to 40.5.
                                smoothedTwice[i] = (float)((smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12]) / 24.0);
                            }

                            break;
                        }

                    // Width 25 reaches twelve points on each side.
                    case 25:
                        {
                            preoffset += 12;
                            postoffset += 12;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 5 and 5 on wave = 100, they become 17 and
                                // 17, so i runs 17 to 82 and the result holds 66 entries.
                                smoothedTwice[i] = (float)((smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12]) / 25.0);
                            }

                            break;
                        }

                    // Width 26 reaches 12 back and 13 forward.
                    case 26:
                        {
                            preoffset += 12;
                            postoffset += 13;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 26 gives a single
                                // output, at index 12.
                                smoothedTwice[i] = (float)((smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13]) / 26.0);
                            }

                            break;
                        }

                    // Width 27 reaches thirteen points on each side.
                    case 27:
                        {
                            preoffset += 13;
                            postoffset += 13;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 27 on raw data with wave = 100 (margins 13
                                // and 13), the margins become 26 and 26 and i runs 26 to 73.
                                smoothedTwice[i] = (float)((smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13]) / 27.0);
                            }

                            break;
                        }

                    // Width 28 reaches 13 back and 14 forward.
                    case 28:
                        {
                            preoffset += 13;
                            postoffset += 14;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 3 and 3 on wave = 100, they become 16 and
                                // 17, so i runs 16 to 82.
                                smoothedTwice[i] = (float)((smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14]) / 28.0);
                            }

                            break;
                        }

                    // Width 29 reaches fourteen points on each side.
                    case 29:
                        {
                            preoffset += 14;
                            postoffset += 14;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 28 gives end = 13, below
                                // start = 14, so smoothedTwice stays all zeros.
                                smoothedTwice[i] = (float)((smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14]) / 29.0);
                            }

                            break;
                        }

                    // Width 30 reaches 14 back and 15 forward.
                    case 30:
                        {
                            preoffset += 14;
                            postoffset += 15;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 5 and 5 on wave = 100, they become 19 and
                                // 20, so i runs 19 to 79 and reads smoothed 5 to 94.
                                smoothedTwice[i] = (float)((smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15]) / 30.0);
                            }

                            break;
                        }

                    // Width 31 reaches fifteen points on each side.
                    case 31:
                        {
                            preoffset += 15;
                            postoffset += 15;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: a constant smoothed value of 1 gives 31 / 31.0 = 1, so
                                // flat stretches pass both averages unchanged apart from float
                                // rounding.
                                smoothedTwice[i] = (float)((smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15]) / 31.0);
                            }

                            break;
                        }

                    // Width 32 reaches 15 back and 16 forward.
                    case 32:
                        {
                            preoffset += 15;
                            postoffset += 16;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 64 gives margins 15 and
                                // 16 and i from 15 to 47, which is 33 outputs, or 64 - 32 + 1.
                                smoothedTwice[i] = (float)((smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16]) / 32.0);
                            }

                            break;
                        }

                    // Width 33 reaches sixteen points on each side.
                    case 33:
                        {
                            preoffset += 16;
                            postoffset += 16;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 33 on raw data with wave = 80 (margins 16 and
                                // 16), the margins become 32 and 32, so i runs 32 to 47.
                                smoothedTwice[i] = (float)((smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16]) / 33.0);
                            }

                            break;
                        }

                    // Width 34 reaches 16 back and 17 forward.
                    case 34:
                        {
                            preoffset += 16;
                            postoffset += 17;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 5 and 5 on wave = 100, they become 21 and
                                // 22, so i runs 21 to 77.
                                smoothedTwice[i] = (float)((smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16] + smoothed[i + 17]) / 34.0);
                            }

                            break;
                        }

                    // Width 35 reaches seventeen points on each side.
                    case 35:
                        {
                            preoffset += 17;
                            postoffset += 17;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: with smoothed[k] = k, the window at i = 50 reads 33 to
                                // 67 and averages back to 50.
                                smoothedTwice[i] = (float)((smoothed[i - 17] + smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16] + smoothed[i + 17]) / 35.0);
                            }

                            break;
                        }

                    // Width 36 reaches 17 back and 18 forward.
                    case 36:
                        {
                            preoffset += 17;
                            postoffset += 18;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 40 gives i from 17 to
                                // 21, five outputs, since 40 - 36 + 1 = 5.
                                smoothedTwice[i] = (float)((smoothed[i - 17] + smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16] + smoothed[i + 17] + smoothed[i + 18]) / 36.0);
                            }

                            break;
                        }

                    // Width 37 reaches eighteen points on each side.
                    case 37:
                        {
                            preoffset += 18;
                            postoffset += 18;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: from margins 3 and 3 on wave = 100, they become 21 and
                                // 21, so i runs 21 to 78.
                                smoothedTwice[i] = (float)((smoothed[i - 18] + smoothed[i - 17] + smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16] + smoothed[i + 17] + smoothed[i + 18]) / 37.0);
                            }

                            break;
                        }

                    // Width 38 reaches 18 back and 19 forward.
                    case 38:
                        {
                            preoffset += 18;
                            postoffset += 19;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: after o = 38 on raw data with wave = 100 (margins 18
                                // and 19), the margins become 36 and 38, so i runs 36 to 61.
                                smoothedTwice[i] = (float)((smoothed[i - 18] + smoothed[i - 17] + smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16] + smoothed[i + 17] + smoothed[i + 18] + smoothed[i + 19]) / 38.0);
                            }

                            break;
                        }

                    // Width 39 reaches nineteen points on each side.
                    case 39:
                        {
                            preoffset += 19;
                            postoffset += 19;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: raw data with o = 1 and wave = 39 leaves one output, at
                                // index 19, the mean of all 39 points.
                                smoothedTwice[i] = (float)((smoothed[i - 19] + smoothed[i - 18] + smoothed[i - 17] + smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16] + smoothed[i + 17] + smoothed[i + 18] + smoothed[i + 19]) / 39.0);
                            }

                            break;
                        }

                    // Width 40 is the largest second-pass width, reaching 19 back and 20 forward.
                    // With o = 40 as well, the margins grow by 78 in total beyond n * m.
                    case 40:
                        {
                            preoffset += 19;
                            postoffset += 20;
                            int start = preoffset;
                            int end = last - postoffset;
                            for (int i = start; i <= end; i++)
                            {
                                // Example: o = 40 and p = 40 on raw data with wave = 100 give
                                // margins 38 and 40, so i runs 38 to 59. Each output then draws on
                                // 79 original points.
                                smoothedTwice[i] = (float)((smoothed[i - 19] + smoothed[i - 18] + smoothed[i - 17] + smoothed[i - 16] + smoothed[i - 15] + smoothed[i - 14] + smoothed[i - 13] + smoothed[i - 12] + smoothed[i - 11] + smoothed[i - 10] + smoothed[i - 9] + smoothed[i - 8] + smoothed[i - 7] + smoothed[i - 6] + smoothed[i - 5] + smoothed[i - 4] + smoothed[i - 3] + smoothed[i - 2] + smoothed[i - 1] + smoothed[i] + smoothed[i + 1] + smoothed[i + 2] + smoothed[i + 3] + smoothed[i + 4] + smoothed[i + 5] + smoothed[i + 6] + smoothed[i + 7] + smoothed[i + 8] + smoothed[i + 9] + smoothed[i + 10] + smoothed[i + 11] + smoothed[i + 12] + smoothed[i + 13] + smoothed[i + 14] + smoothed[i + 15] + smoothed[i + 16] + smoothed[i + 17] + smoothed[i + 18] + smoothed[i + 19] + smoothed[i + 20]) / 40.0);
                            }

                            break;
                        }
                }

                // Only the second-pass array is returned; differenced and smoothed are local and
                // dropped. The margin fields keep their final values after return.
                return smoothedTwice;
            }
        }
    }
}
