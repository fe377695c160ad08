/*
 * Smooths a float series with a moving average and then optionally turns it into a finite
 * difference of order one to four, writing the result back into the input array. NRableit runs two
 * stages in order. The o switch averages X1 into Y. The n switch then differences Y into Y1 with
 * step m, and Y1 is copied over X1. The shared fields preoffset and postoffset are reset at the
 * start of each call and raised by each stage that trims the ends, so after a call with listed o
 * and n they count the samples at the left and right ends that hold no computed value and are left
 * as zero.
 */
using System;

namespace Alligator
{
    public partial class PredictionNew
    {
        /// <summary>
        /// Takes the raw series X1, derivative order n (0 to 4), difference step m, smoothing code
        /// o and the count wave of samples to process, and returns X1 itself after overwriting its
        /// first wave entries. X1 must hold at least wave values, or reading X1[j] throws
        /// IndexOutOfRangeException. A value of o that matches no case leaves Y all zero, so the
        /// result holds nothing of the input. A value of n that matches no case leaves Y1 all zero,
        /// and the output is then all zeros.
        /// </summary>
        public float[] NRableit(float[] X1, int n, int m, int o, int wave)
        {
            int Loffset = 0, Putoffset = 0; //оффсет для левого и правого концов

            float[] X = new float[wave];
            // Y receives the smoothed series. New float arrays start at zero, so the first
            // preoffset and the last postoffset entries, which the chosen window cannot reach,
            // stay 0. The bounds of the differencing loops keep them from being read as data.
            float[] Y = new float[wave];

            int j;
            // number is an alias for wave and bounds every loop, so only the first wave entries of
            // X1 are read and overwritten; entries of X1 beyond them are left untouched.
            int number = wave;

            // preoffset and postoffset are class fields, not locals. They are zeroed here on every
            // call and then raised by the smoothing and differencing stages, so after this call
            // they describe this call only, and the next call discards them.
            preoffset = 0;
            postoffset = 0;

            Loffset = preoffset + postoffset;

            // o picks the smoothing window. Codes 0 to 40 mean a centered window of 2o + 1
            // samples, with preoffset and postoffset both raised by o. Codes 200, 400 and so on up
            // to 1400 mean an even window of o / 100 samples, reaching one sample further after j
            // than before it. Example: o = 3 averages 7 samples and o = 600 averages 6.
            switch (o)
            {
                // Code 0 copies the first wave samples unchanged and trims nothing, so the
                // differencing stage sees the raw series.
                case 0:
                    for (j = 0; j < number; j++)
                    {
                        Y[j] = X1[j];
                    }
                    break;

                // Code 200 averages each sample with the one after it, a two-point window that
                // reaches one sample ahead and none behind, so only postoffset grows. Example with
                // X1 = {2, 4, 8} and wave 3: j runs 0 to 1, giving Y = {3, 6, 0}.
                case 200:

                    postoffset = postoffset + 1;

                    // The bound number - postoffset keeps j + 1 below wave. The same pattern in
                    // every case keeps the widest forward index inside the first wave samples.
                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        // The sum is a float, so dividing by the int 2 is a float division: (1 +
                        // 2) / 2 gives 1.5, not 1.
                        Y[j] = (X1[j] + X1[j + 1]) / 2;
                    }
                    break;
                   
           

                // Code 1 is a centered three-point mean. Example with X1 = {3, 6, 9, 12} and wave
                // 4: preoffset and postoffset become 1 and j takes 1 and 2. This gives Y[1] = (3 +
                // 6 + 9) / 3 = 6 and Y[2] = (6 + 9 + 12) / 3 = 9, while Y[0] and Y[3] stay 0.
                case 1:

                    preoffset = preoffset + 1;
                    postoffset = postoffset + 1;

                    // Starting at preoffset keeps j - 1 at or above zero; with wave of 2 or less
                    // the range is empty and Y stays all zero.
                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 1] + X1[j] + X1[j + 1]) / 3;
                    }
                    break;

                // Code 400 is a four-point mean over j - 1 to j + 2. An even window cannot be
                // centered, so it reaches one sample further forward than back, and postoffset
                // exceeds preoffset by one. With wave 4, only j = 1 is computed.
                case 400:

                    preoffset = preoffset + 1;
                    postoffset = postoffset + 2;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2]) / 4;
                    }
                    break;

                // Code 2 is the five-point centered mean, trimming two samples at each end; wave
                // must be at least 5 for any output.
                case 2:

                    preoffset = preoffset + 2;
                    postoffset = postoffset + 2;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2]) / 5;
                    }
                    break;

                // Code 600 averages six points from j - 2 to j + 3, trimming two on the left and
                // three on the right; for wave 10, Y[2] to Y[6] are filled.
                case 600:

                    preoffset = preoffset + 2;
                    postoffset = postoffset + 3;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3]) / 6;
                    }
                    break;

                // Code 3 averages seven centered points, trimming three at each end, so each
                // output is the plain mean of X1[j - 3] through X1[j + 3].
                case 3:

                    preoffset = preoffset + 3;
                    postoffset = postoffset + 3;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3]) / 7;
                    }
                    break;

                // Code 800 averages eight points from j - 3 to j + 4, with offsets 3 and 4.
                case 800:

                    preoffset = preoffset + 3;
                    postoffset = postoffset + 4;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4]) / 8;
                    }
                    break;

                // Code 4 averages nine centered points and trims four samples at each end, so wave
                // 9 yields the single value Y[4], the mean of all nine inputs.
                case 4:

                    preoffset = preoffset + 4;
                    postoffset = postoffset + 4;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4]) / 9;
                    }
                    break;

                // Code 1000 averages ten points from j - 4 to j + 5, trimming four on the left and
                // five on the right.
                case 1000:

                    preoffset = preoffset + 4;
                    postoffset = postoffset + 5;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5]) / 10;
                    }
                    break;

                // Code 5 averages eleven centered points, trimming five at each end.
                case 5:

                    preoffset = preoffset + 5;
                    postoffset = postoffset + 5;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5]) / 11;
                    }
                    break;

                // Code 1200 averages twelve points from j - 5 to j + 6, with offsets 5 and 6.
                case 1200:

                    preoffset = preoffset + 5;
                    postoffset = postoffset + 6;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6]) / 12;
                    }
                    break;

                // Code 6 averages thirteen centered points, trimming six at each end.
                case 6:

                    preoffset = preoffset + 6;
                    postoffset = postoffset + 6;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6]) / 13;
                    }
                    break;

                // Code 1400, the widest even window, averages fourteen points from j - 6 to j + 7,
                // with offsets 6 and 7. No even window beyond fourteen points is listed, so a code
                // such as 1600 matches no case.
                case 1400:

                    preoffset = preoffset + 6;
                    postoffset = postoffset + 7;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7]) / 14;
                    }
                    break;

                // Code 7 averages fifteen centered points, trimming seven at each end.
                case 7:

                    preoffset = preoffset + 7;
                    postoffset = postoffset + 7;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7]) / 15;
                    }
                    break;

                // Every case from code 8 up to code 40 follows one rule: a centered window of 2o +
                // 1 points, preoffset and postoffset both raised by o, and a divisor of 2o + 1.
                // Code 8 averages 17 points and needs wave of at least 17.
                case 8:

                    preoffset = preoffset + 8;
                    postoffset = postoffset + 8;

                    // A window wider than the series leaves the range empty rather than failing:
                    // for wave 16 the bound 16 - 8 = 8 equals the start, so Y stays all zero.
                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8]) / 17;
                    }
                    break;

                case 9:

                    preoffset = preoffset + 9;
                    postoffset = postoffset + 9;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9]) / 19;
                    }
                    break;

                // Code 10 averages 21 points, needs wave of at least 21 and trims ten samples at
                // each end.
                case 10:

                    preoffset = preoffset + 10;
                    postoffset = postoffset + 10;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10]) / 21;
                    }
                    break;

                case 11:

                    preoffset = preoffset + 11;
                    postoffset = postoffset + 11;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11]) / 23;
                    }
                    break;

                case 12:

                    preoffset = preoffset + 12;
                    postoffset = postoffset + 12;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12]) / 25;
                    }
                    break;

                case 13:

                    preoffset = preoffset + 13;
                    postoffset = postoffset + 13;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13]) / 27;
                    }
                    break;

                // Code 14 divides a sum of 29 samples by 29. A wider window flattens short swings
                // more but leaves fewer filled samples, here wave - 28.
                case 14:

                    preoffset = preoffset + 14;
                    postoffset = postoffset + 14;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14]) / 29;
                    }
                    break;

                case 15:

                    preoffset = preoffset + 15;
                    postoffset = postoffset + 15;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15]) / 31;
                    }
                    break;

                case 16:

                    preoffset = preoffset + 16;
                    postoffset = postoffset + 16;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16]) / 33;
                    }
                    break;

                case 17:

                    preoffset = preoffset + 17;
                    postoffset = postoffset + 17;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17]) / 35;
                    }
                    break;

                case 18:

                    preoffset = preoffset + 18;
                    postoffset = postoffset + 18;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18]) / 37;
                    }
                    break;

                case 19:

                    preoffset = preoffset + 19;
                    postoffset = postoffset + 19;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19]) / 39;
                    }
                    break;

                // Code 20 averages 41 points; for wave 100 it fills Y[20] to Y[79], 60 values.
                case 20:

                    preoffset = preoffset + 20;
                    postoffset = postoffset + 20;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20]) / 41;
                    }
                    break;

                case 21:

                    preoffset = preoffset + 21;
                    postoffset = postoffset + 21;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21]) / 43;
                    }
                    break;

                case 22:

                    preoffset = preoffset + 22;
                    postoffset = postoffset + 22;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22]) / 45;
                    }
                    break;

                case 23:

                    preoffset = preoffset + 23;
                    postoffset = postoffset + 23;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23]) / 47;
                    }
                    break;

                case 24:

                    preoffset = preoffset + 24;
                    postoffset = postoffset + 24;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24]) / 49;
                    }
                    break;

                case 25:

                    preoffset = preoffset + 25;
                    postoffset = postoffset + 25;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25]) / 51;
                    }
                    break;

                case 26:

                    preoffset = preoffset + 26;
                    postoffset = postoffset + 26;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26]) / 53;
                    }
                    break;

                case 27:

                    preoffset = preoffset + 27;
                    postoffset = postoffset + 27;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27]) / 55;
                    }
                    break;

                case 28:

                    preoffset = preoffset + 28;
                    postoffset = postoffset + 28;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28]) / 57;
                    }
                    break;

                case 29:

                    preoffset = preoffset + 29;
                    postoffset = postoffset + 29;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29]) / 59;
                    }
                    break;

                // Code 30 averages 61 points and leaves wave - 60 values, so wave 61 gives just
                // Y[30].
                case 30:

                    preoffset = preoffset + 30;
                    postoffset = postoffset + 30;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30]) / 61;
                    }
                    break;

                case 31:

                    preoffset = preoffset + 31;
                    postoffset = postoffset + 31;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31]) / 63;
                    }
                    break;

                case 32:

                    preoffset = preoffset + 32;
                    postoffset = postoffset + 32;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32]) / 65;
                    }
                    break;

                case 33:

                    preoffset = preoffset + 33;
                    postoffset = postoffset + 33;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33]) / 67;
                    }
                    break;

                case 34:

                    preoffset = preoffset + 34;
                    postoffset = postoffset + 34;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 34] + X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33] + X1[j + 34]) / 69;
                    }
                    break;

                case 35:

                    preoffset = preoffset + 35;
                    postoffset = postoffset + 35;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 35] + X1[j - 34] + X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33] + X1[j + 34] + X1[j + 35]) / 71;
                    }
                    break;

                case 36:

                    preoffset = preoffset + 36;
                    postoffset = postoffset + 36;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 36] + X1[j - 35] + X1[j - 34] + X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33] + X1[j + 34] + X1[j + 35] + X1[j + 36]) / 73;
                    }
                    break;

                case 37:

                    preoffset = preoffset + 37;
                    postoffset = postoffset + 37;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 37] + X1[j - 36] + X1[j - 35] + X1[j - 34] + X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33] + X1[j + 34] + X1[j + 35] + X1[j + 36] + X1[j + 37]) / 75;
                    }
                    break;

                case 38:

                    preoffset = preoffset + 38;
                    postoffset = postoffset + 38;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 38] + X1[j - 37] + X1[j - 36] + X1[j - 35] + X1[j - 34] + X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33] + X1[j + 34] + X1[j + 35] + X1[j + 36] + X1[j + 37] + X1[j + 38]) / 77;
                    }
                    break;

                case 39:

                    preoffset = preoffset + 39;
                    postoffset = postoffset + 39;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 39] + X1[j - 38] + X1[j - 37] + X1[j - 36] + X1[j - 35] + X1[j - 34] + X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33] + X1[j + 34] + X1[j + 35] + X1[j + 36] + X1[j + 37] + X1[j + 38] + X1[j + 39]) / 79;
                    }
                    break;

                // Code 40, the widest listed window, averages 81 samples from j - 40 to j + 40 and
                // needs wave of at least 81. Any code above 40 that is not one of the even-window
                // codes matches no case.
                case 40:

                    preoffset = preoffset + 40;
                    postoffset = postoffset + 40;

                    for (j = preoffset; j < number - postoffset; j++)
                    {
                        Y[j] = (X1[j - 40] + X1[j - 39] + X1[j - 38] + X1[j - 37] + X1[j - 36] + X1[j - 35] + X1[j - 34] + X1[j - 33] + X1[j - 32] + X1[j - 31] + X1[j - 30] + X1[j - 29] + X1[j - 28] + X1[j - 27] + X1[j - 26] + X1[j - 25] + X1[j - 24] + X1[j - 23] + X1[j - 22] + X1[j - 21] + X1[j - 20] + X1[j - 19] + X1[j - 18] + X1[j - 17] + X1[j - 16] + X1[j - 15] + X1[j - 14] + X1[j - 13] + X1[j - 12] + X1[j - 11] + X1[j - 10] + X1[j - 9] + X1[j - 8] + X1[j - 7] + X1[j - 6] + X1[j - 5] + X1[j - 4] + X1[j - 3] + X1[j - 2] + X1[j - 1] + X1[j] + X1[j + 1] + X1[j + 2] + X1[j + 3] + X1[j + 4] + X1[j + 5] + X1[j + 6] + X1[j + 7] + X1[j + 8] + X1[j + 9] + X1[j + 10] + X1[j + 11] + X1[j + 12] + X1[j + 13] + X1[j + 14] + X1[j + 15] + X1[j + 16] + X1[j + 17] + X1[j + 18] + X1[j + 19] + X1[j + 20] + X1[j + 21] + X1[j + 22] + X1[j + 23] + X1[j + 24] + X1[j + 25] + X1[j + 26] + X1[j + 27] + X1[j + 28] + X1[j + 29] + X1[j + 30] + X1[j + 31] + X1[j + 32] + X1[j + 33] + X1[j + 34] + X1[j + 35] + X1[j + 36] + X1[j + 37] + X1[j + 38] + X1[j + 39] + X1[j + 40]) / 81;
                    }
                    break;
            }

          
            // Y1 holds the differenced series in double. Each difference is rounded to float
            // before it is stored, and smoothed values copied in are floats already, so every
            // stored value is a float value. Entries outside the computed range stay 0.
            double[] Y1 = new double[wave];

            // X is pointed at the smoothed array rather than copied, so the differencing below
            // reads Y through X.
            X = Y;
            // n picks the order of the finite difference and m its step in samples. Each case
            // reads only smoothed values inside the range the first stage filled, and widens
            // preoffset and postoffset by the samples it cannot compute.
            switch (n)
            {
                // Order 0 passes the smoothed series through unchanged, including the zeroed ends,
                // and leaves both offsets as the smoothing set them.
                case 0:

                    // Copying each float into the double array is exact.
                    for (j = 0; j < number; j++)
                    {
                        Y1[j] = X[j];
                    }
                    break;

                // Order 1 is a central difference, (X[j + m] - X[j - m]) / (2m), the slope across
                // 2m samples. Example with o = 0, X = {1, 4, 9, 16, 25} and m = 1: j runs 1 to 3,
                // giving 4, 6 and 8.
                case 1:

                    // preoffset is raised before the loop so j - m never reaches back into the
                    // zeroed left end.
                    preoffset = preoffset + m;

                    // The bound subtracts m while postoffset still holds the smoothing trim, which
                    // keeps j + m inside the filled range. postoffset is raised only after the
                    // loop; raising it first would subtract m twice and shrink the range.
                    for (j = preoffset; j < number - postoffset - m; j++)
                    {
                        // 2 * m is an int, so the division is done in float. With m = 0, both the
                        // numerator and the divisor are zero for finite values, and the result is
                        // NaN.
                        Y1[j] = (float)((X[m + j] - X[j - m]) / (2 * m));
                    }

                    postoffset = postoffset + m;
                    
                    break;



                // Order 2 is a central second difference with step 2m: X[j - 2m] - 2X[j] + X[j +
                // 2m], divided by 2 to the power 2m. Example with o = 0, X = {1, 4, 9, 16, 25} and
                // m = 1: preoffset becomes 2, only j = 2 runs, and (1 - 18 + 25) / 4 = 2.
                case 2:


                    // 2m samples are needed on each side, so both ends grow by 2m, one before the
                    // loop and one after it.
                    preoffset = preoffset + (2 * m);
                    for (j = preoffset; j < number - postoffset - (2 * m); j++)
                    {
                        // Math.Pow(2, 2m) gives 4 for m = 1 and 16 for m = 2. The float sum is
                        // widened to double before the division and narrowed to float after it.
                        Y1[j] = (float)((Double)(X[j - 2 * m] - 2 * X[j] + X[2 * m + j]) / Math.Pow(2, 2 * m));

                    }
                    // Raising postoffset after the loop keeps the bound from counting the 2m trim
                    // twice.
                    postoffset = postoffset + (2 * m);
                    break;

                // Order 3 is a forward third difference reading X[j] to X[j + 3m], so it needs no
                // samples before j and leaves preoffset as the smoothing set it.
                case 3:


                    // The loop starts at the current preoffset, the first filled smoothed index,
                    // and the bound keeps j + 3m inside the filled range.
                    for (j = preoffset; j < number - postoffset - (3 * m); j++)
                    {
                        // The divisor is 3 to the power 3m, so 27 for m = 1. Example with o = 0, X
                        // = {1, 8, 27, 64, 125} and m = 1: j runs 0 and 1, and both give (64 - 81
                        // + 24 - 1) / 27 = 6 / 27, about 0.222.
                        Y1[j] = (float)((Double)(X[3 * m + j] - 3 * X[2 * m + j] + 3 * X[m + j] - X[j]) / Math.Pow(3, 3 * m));
                    }
                    // All 3m trimmed samples fall on the right end, since each output sits at the
                    // first index of its four-sample stencil.
                    postoffset = postoffset + (3 * m);
                    break;

                // Order 4 is the fourth difference X[j] - 4X[j + m] + 6X[j + 2m] - 4X[j + 3m] +
                // X[j + 4m], divided by 4 to the power m.
                case 4:

                    // The stencil reaches only forward, but preoffset is still raised by 4m, so
                    // the loop starts 4m samples after the first filled index and 4m samples are
                    // trimmed from each end.
                    preoffset = preoffset + (4 * m);
                    // Both trims of 4m apply to the range: with o = 0, wave 9 and m = 1, only j =
                    // 4 runs, reading X[4] to X[8].
                    for (j = preoffset; j < number - postoffset - (4 * m); j++)
                    {
                        // Example with X[4] to X[8] = 256, 625, 1296, 2401, 4096, the fourth
                        // powers of 4 to 8: 256 - 2500 + 7776 - 9604 + 4096 = 24, and dividing by
                        // 4 gives 6.
                        Y1[j] = (float)((Double)(X[j] - 4 * X[m + j] + 6 * X[2 * m + j] - 4 * X[3 * m + j] + X[4 * m + j]) / Math.Pow(4, m));
                    }
                    // postoffset grows by 4m after the loop, matching the forward reach the bound
                    // already allowed for.
                    postoffset = postoffset + (4 * m);
                    break;
            }
            // The result overwrites the caller's array in place, each double rounded to float.
            // Because the same array is returned, the caller's input values are lost whether or
            // not the return value is used.
            for (j = 0; j < number; j++)
            {
                X1[j] = (float)Y1[j];
            }
            // After return, for listed o and n, indexes preoffset through number - postoffset - 1
            // hold computed values and the trimmed ends hold 0.
            return X1;


        }
    }
}
