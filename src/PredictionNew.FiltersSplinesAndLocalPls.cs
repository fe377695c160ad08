/*
 * Numeric helpers for spectra and regression: integer-kernel smoothing, least-squares polynomial
 * (Savitzky–Golay) smoothing, cubic-spline interpolation and peak location, Pearson correlation,
 * and the data preparation and leverage statistics used around partial least squares models. SG
 * gets its weights from SGcoeff, which builds a matrix of power sums and solves it with LUDCMP and
 * then LUBKSB on the same matrix and pivot record. All three use 1-based indexing with slot 0
 * unused. SpLinePeakPos relies on solveTridiag for the spline's second derivatives. getCVGroups
 * splits samples into one fold and the rest, meanCenter centres arrays in place, and the
 * getHValues overloads turn PLS scores into per-sample statistics while deflating the arrays they
 * are given.
 */
using Accord.Statistics.Analysis;
using Accord.MachineLearning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MathNet.Numerics;

namespace Alligator
{
    public partial class PredictionNew
    {

        #region PRIVATE Methods

        /// <summary>
        /// Returns the smaller value, and ia on a tie; SGcoeff uses it to clip how far each
        /// anti-diagonal of the power-sum matrix extends.
        /// </summary>
        private int IMin(int ia, int ib)
        {
            if (ia <= ib)
                return ia;
            else
                return ib;
        }
        #endregion
        
      /// <summary>
      /// Smooths a signal by convolution with integer coefficients.
      /// </summary>
      /// <param name="X">X - single precision array - input signal</param>
      /// <param name="coeff">separted string with  convolution coefitients i.e. - 5,5,5</param>
      /// <param name="wave">length of spectrum wavenumbers index from min to max wavenumber</param>
            public float[] Convolution(float[] X, string coeff, int wave)
            {
                // Only indices filterOffset..wave-filterOffset-1 are written, so the first and
                // last filterOffset entries stay 0; X needs at least wave elements.
                float[] Xconv = new float[wave];
                string[] cstr = coeff.Split(',');
                int[] c = new int[cstr.Length];

                for (int i = 0; i < cstr.Length; i++)
                {
                    // Each comma-separated token must parse as a 16-bit integer, otherwise
                    // short.Parse throws; spaces around a token are accepted.
                    c[i] = short.Parse(cstr[i]);
                }

                // The coefficient total normalises the output, so a kernel such as 1,2,1 keeps the
                // signal level. A zero total, as in -1,0,1, is replaced by 1, so the raw weighted
                // sum is returned and nothing is divided by zero.
                int sum = Accord.Math.Matrix.Sum(c);
                if (sum == 0)
                {
                    sum = 1;
                }
                // Half-width of the kernel, with the middle coefficient c[filterOffset] placed on
                // X[i]; three coefficients give filterOffset 1.
                int filterOffset = (c.Length - 1) / 2;

                // Worked example: coeff "1,2,1", X = [0,4,8,4,0] and wave 5 give a sum of 4. Then
                // Xconv[1] = (0 + 2*4 + 8)/4 = 4, Xconv[2] = (4 + 2*8 + 4)/4 = 6 and Xconv[3] = 4,
                // while Xconv[0] and Xconv[4] remain 0.
                for (int i = filterOffset; i < wave - filterOffset; i++)
                {
                    float sumC = 0;
                    for (int j = 0; j < filterOffset + 1; j++)
                    {
                        // Centre and right side: c[filterOffset+j] weights X[i+j], so the list is
                        // applied in reading order rather than flipped. For symmetric kernels the
                        // two give the same result.
                        sumC += c[j + filterOffset] * X[j + i];
                    }
                    for (int j = 1; j < filterOffset + 1; j++)
                    {
                        // Left side; j starts at 1 so the centre sample is not counted twice.
                        sumC += c[-j + filterOffset] * X[-j + i];
                    }
                    // sumC is a float, so this division is floating-point even though the
                    // coefficients and their sum are integers.
                    Xconv[i] = sumC / sum;
                }
                return Xconv;
            }
            
            /// <summary>
            /// Fits a moving least-squares polynomial of degree p to windows of m samples before
            /// and o samples after each point. n selects which polynomial coefficient is output,
            /// and 0 gives the smoothed value. SGcoeff returns its weights in wrap-around order
            /// (centre, offsets -1..-m, then +o..+1). The table c maps each weight index to its
            /// sample offset, so y[i] = Σ a[k]·X[i + c[k]]. The first m and last o outputs stay 0.
            /// </summary>
            public float[] SG(float[] X, int n,int m, int o, int p, int wave)
            {
                float[] y = new float[wave];
                float[] a = SGcoeff(n, m, o, p);
                int[] c = new int[m + o + 1];
                int nr = m, nl = o;
                c[0] = 0;
                // k runs 3, 5, 7, …, which is 2i+1, so c[i] = i - (2i+1) + 1 = -i; these are the
                // offsets -1..-m in the same order as the weights.
                int k = 3;
                for (int i = 1; i < nr + 1; i++)
                {
                    c[i] = i - k + 1;
                    k = k + 2;
                }

                k = 2;
                // Here the t-th step gives c[m+t] = o+1-t. For m = o = 2 the full table is [0, -1,
                // -2, 2, 1].
                for (int i = nr + 1; i < nr + nl + 1; i++)
                {
                    c[i] = nr + nl + 1 - i;
                    k = k + 2;
                }

                // Each output reads X[i-m]..X[i+o], so starting at m and stopping before wave-o
                // keeps every window inside X.
                for (int i = nr; i < wave - nl; i++)
                {
                    y[i] = 0;
                    for (k = 0; k < nr + nl + 1; k++)
                    {
                        // With m = o = 2, p = 2 and n = 0, the weights are 17/35 at the centre,
                        // 12/35 at ±1 and -3/35 at ±2, which is a five-point quadratic smoother.
                        y[i] = y[i] + a[k] * X[i + c[k]];
                    }
                }
                
                // Records in class-level fields how many leading (m) and trailing (o) outputs were
                // left at zero.
                preoffset = nr;
                postoffset = nl;
                return y;
            }

            /// <summary>
            /// Computes a weight w(x) = Σ s_j x^j for each offset x = -m..o. Here s solves (AᵀA)s =
            /// e_n, and AᵀA is the (p+1)-square matrix of window power sums Σx^(r+c). Dotting w
            /// with the window samples gives the coefficient of x^n in the degree-p least-squares
            /// polynomial fitted around the centre. Work arrays are 1-based, and invalid arguments
            /// return all-zero weights.
            /// </summary>
            private float[] SGcoeff(int n, int m, int o, int p)
            {
                int points = m + o + 1;
                int a = m + o;
                float factor;
                int position;
                int[] interch = new int[a + 2];
                float[][] ata = new float[a + 2][];

                for (int i = 0; i < a + 2; i++)
                {
                    ata[i] = new float[a + 2];
                }
                float[] soln = new float[a + 2];
                float[] coeff = new float[points];

                int nl = m + o + 1;
                int nr = m;
                int no = o;
                int nd = n;
                int itmp;
                int ld = p;
                // Rejects a negative window side, a coefficient index n above the degree p, or a
                // degree above m + o, which would mean more unknowns than points.
                if ((nl < nr + no + 1) || (nr < 0) || (no < 0) || (nd > ld) || (ld > a) || ((nr + no) < ld))
                {
                    return coeff;
                }
                for (itmp = 1; itmp <= a + 1; itmp++)
                {
                    for (int j = 1; j <= a + 1; j++)
                    {
                        ata[itmp][j] = 0;
                    }
                    soln[itmp] = 0;
                    interch[itmp] = 0;
                }
                // Each pass sums x^itmp over the window. The centre sample contributes only to the
                // zeroth power (0^0 = 1), and the two inner loops add offsets 1..o and -1..-m. For
                // m = o = 2 the powers 0..4 give 5, 0, 10, 0 and 34.
                for (itmp = 0; itmp <= 2 * ld; itmp++)
                {
                    factor = 0;
                    if (itmp == 0)
                    {
                        factor = 1;
                    }
                    for (int ii = 1; ii <= no; ii++)
                    {
                        factor = factor + (float)Math.Pow((float)ii, itmp);
                    }
                    for (int ii = 1; ii <= nr; ii++)
                    {
                        factor = factor + (float)Math.Pow(-ii, itmp);
                    }

                    // The sum belongs in every cell whose zero-based row and column add up to
                    // itmp. position limits the span so both indices stay within 0..p. For p = 2
                    // and itmp = 2 the cells are [1][3], [2][2] and [3][1], and the five-point
                    // window gives [[5,0,10],[0,10,0],[10,0,34]].
                    position = IMin(itmp, 2 * ld - itmp);

                    int offset = -position;
                    while (offset <= position)
                    {
                        // offset starts at -position, which has the same parity as itmp, and steps
                        // by 2. itmp ± offset is therefore even and both halves are exact.
                        ata[1 + (itmp + offset) / 2][1 + (itmp - offset) / 2] = factor;
                        offset += 2;
                    }
                }
                // Factorises the top-left (p+1)-square block in place; interch receives the row
                // swaps that LUBKSB must replay.
                LUDCMP(ata, ld + 1, a + 1, interch);

                for (int ii = 1; ii <= ld + 1; ii++)
                {
                    soln[ii] = 0;
                }
                // The right-hand side is the unit vector for coefficient n (1-based slot n+1), so
                // the solution is column n of the inverse power-sum matrix. For the five-point
                // quadratic example with n = 0 that column is (17/35, 0, -1/7).
                soln[nd + 1] = 1;
                soln = LUBKSB(ata, ld + 1, a + 1, interch, soln);
                for (int ii = 1; ii <= nl; ii++)
                {
                    coeff[ii - 1] = 0;
                }
                // Evaluates the solved polynomial at each offset ii, with fac2 holding ii^jj. The
                // index (nl - ii) % nl puts offset 0 at coeff[0] and offsets -1..-m at 1..m, with
                // positive offsets at the end and +1 last. For nl = 5, ii = 2 lands at coeff[3]
                // and ii = 1 at coeff[4].
                for (int ii = -nr; ii <= no; ii++)
                {
                    factor = soln[1];
                    float fac2 = 1;
                    for (int jj = 1; jj <= ld; jj++)
                    {
                        fac2 = fac2 * ii;
                        factor = factor + soln[jj + 1] * fac2;
                    }
                    int pt = (nl - ii) % nl + 1;
                    coeff[pt - 1] = factor;
                }
                return coeff;
            }

            /// <summary>
            /// Factorises the 1-based N×N top-left block of A in place into L and U, using Crout's
            /// method with scaled partial pivoting. The strict lower part then holds L, whose unit
            /// diagonal is implied, and the diagonal and upper part hold U. INDX[j] is the row
            /// swapped into position j. The method returns 1 before changing A if some row's
            /// largest magnitude is below 1e-12, and 0 otherwise. vv has 100 slots, so N must not
            /// exceed 99.
            /// </summary>
            private int LUDCMP(float[][] A, int N, int np, int[] INDX)
        {
            float a, b;
            float[] vv = new float[100];
            float Error, save;
            int i, j, k;


            int imax = 0;

            Error = 0.000000000001f;
            for (i = 1; i <= N; i++)
            {
                a = 0;
                for (j = 1; j <= N; j++)
                {
                    if (Math.Abs(A[i][j]) > a)
                    {
                        a = (float)Math.Abs(A[i][j]);
                    }
                }
                if (a < Error)
                {
                    return 1;
                }
                // vv keeps the reciprocal of each row's largest magnitude, so candidate pivots are
                // compared relative to their own row's scale.
                vv[i] = 1 / a;
            }
            for (j = 1; j <= N; j++)
            {
                // Upper entries of column j: U[i][j] = A[i][j] - Σ L[i][k]·U[k][j] for the rows
                // above the diagonal.
                for (i = 1; i < j; i++)
                {
                    save = A[i][j];
                    for (k = 1; k < i; k++)
                    {
                        save = save - A[i][k] * A[k][j];
                    }
                    A[i][j] = save;
                }
                a = 0;
                // Rows j..N receive their lower-part sums, and the one with the largest scaled
                // magnitude becomes the pivot; using >= makes later rows win ties.
                for (i = j; i <= N; i++)
                {
                    save = A[i][j];
                    for (k = 1; k < j; k++)
                    {
                        save = save - A[i][k] * A[k][j];
                    }
                    A[i][j] = save;
                    b = vv[i] * (float)Math.Abs(save);
                    if (b >= a)
                    {
                        imax = i;
                        a = b;
                    }
                }
                if (j != imax)
                {
                    // Swaps whole rows, including L entries already stored, so the factors stay
                    // consistent with INDX; the displaced row's scale moves with it.
                    for (k = 1; k <= N; k++)
                    {
                        b = A[imax][k];
                        A[imax][k] = A[j][k];
                        A[j][k] = b;
                    }
                    vv[imax] = vv[j];
                }
                INDX[j] = imax;
                // A near-zero pivot is replaced by 1e-12, so the division below gives a large
                // finite value instead of dividing by zero.
                if (Math.Abs(A[j][j]) < Error)
                {
                    A[j][j] = Error;
                }
                // Divides the sub-diagonal entries of column j by the pivot to form L; the last
                // column has no such entries.
                if (j != N)
                {
                    b = 1 / A[j][j];
                    for (i = j + 1; i <= N; i++)
                    {
                        A[i][j] = A[i][j] * b;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Solves A x = B using the factors and INDX that LUDCMP produced for the same matrix. B's
        /// entries 1..N are overwritten with x, and that array is returned. Forward substitution
        /// replays each recorded row swap in factorisation order, and back substitution then
        /// divides by U's diagonal.
        /// </summary>
        private float[] LUBKSB(float[][] A, int N, int np, int[] INDX, float[] B)
        {
            float sum;
            int i, j, ii;
            int ip;
            ii = 0;

            for (i = 1; i <= N; i++)
            {
                ip = INDX[i];
                sum = B[ip];
                B[ip] = B[i];
                // ii marks the first nonzero entry of the permuted B. Earlier rows contribute
                // nothing, so the inner sum starts at ii; for a unit vector this skips the leading
                // zeros.
                if (ii != 0)
                {
                    for (j = ii; j < i; j++)
                    {
                        sum = sum - A[i][j] * B[j];
                    }
                }
                else if (sum != 0)
                {
                    ii = i;
                }
                B[i] = sum;
            }
            // Back substitution from the last row upward, with each row using the already solved
            // entries to its right.
            for (i = N; i > 0; i--)
            {
                sum = B[i];
                if (i < N)
                {
                    for (j = i + 1; j <= N; j++)
                    {
                        sum = sum - A[i][j] * B[j];
                    }
                }
                B[i] = sum / A[i][i];
            }
            return B;

        }
        /// <summary>
        /// Interpolates y at each xvalue with a natural cubic spline through the knots (x, y),
        /// whose x must be strictly increasing. Interval i uses a + b·dx + c·dx² + d·dx³, where c
        /// is half the second derivative and is zero at both end knots. Points below x[0] or above
        /// the last knot are not extrapolated and stay 0. Example: knots (0,0), (1,1) and (2,0)
        /// give 0.6875 at 0.5, 1 at 1 and 0.6875 at 1.5.
        /// </summary>
        public double[] NaturalCubicSpline(double[] x, double[] y, double[] xvalue)
        {
            int n, nm1, i, j; 
            int ivalue;
            double dx = 0;
            double dxs = 0;
            n = x.Length;
            double[] yvalue;
            yvalue =   new double[xvalue.Length];
            double[] a;
            double[] b;
            double[] c;
            double[] d;
            double[] g;
            double[] h;
            double[] q;
            double[] r;
            double[] s;

            // The arrays get one extra slot so that index n can hold the right-end values, such as
            // c[n] = 0, that the back sweep reads.
            a = new double[n +1];
            b = new double[n+1];
            c = new double[n+1];
            d = new double[n+1];
            g = new double[n+1];
            h = new double[n+1];
            q = new double[n+1];
            r = new double[n+1];
            s = new double[n+1];

            for (i = 0; i < n; i++)
            {
                a[i] = y[i];
            }
            nm1 = n - 1;
            for (i = 0; i < nm1; i++)
            {
                h[i] = x[i + 1] - x[i];
            }
            for (i = 1; i < nm1; i++)
            {
                // g[i] is three times the change of slope at knot i, written over a common
                // denominator: 3((a[i+1]-a[i])/h[i] - (a[i]-a[i-1])/h[i-1]). For the example
                // knots, g[1] = -6.
                g[i] = 3 * ((a[i + 1] * h[i - 1]) - a[i] * (x[i + 1] - x[i - 1]) + a[i - 1] * h[i]) / (h[i] * h[i - 1]);
            }
            // Forward sweep of the tridiagonal system h[i-1]c[i-1] + 2(h[i-1]+h[i])c[i] +
            // h[i]c[i+1] = g[i]. q is the reduced pivot, r the reduced upper coefficient and s the
            // reduced right side. Row 0 is an identity row that pins c[0] to 0. In the example,
            // q[1] = 4, r[1] = 0.25 and s[1] = -1.5.
            q[0] = 1;
            r[0] = 0;
            s[0] = 0;
            for (i = 1; i < nm1; i++)
            {
                q[i] = 2 * (x[i + 1] - x[i - 1]) - (h[i - 1] * r[i - 1]);
                r[i] = h[i] / q[i];
                s[i] = (g[i] - (h[i - 1] * s[i - 1])) / q[i];
            }
            q[n] = 1;
            s[n] = 0;
            c[n] = 0;
            // Back sweep: c[nm1] comes out 0 because its s and r were never set, and c[0] comes
            // out 0, which are the natural end conditions. b and d then follow from c, and only
            // entries 0..nm1-1 of b and d are read below. Example: c[1] = -1.5, b[0] = 1.5, d[0] =
            // -0.5, b[1] = 0 and d[1] = 0.5.
            for (j = 0; j <= nm1 ; j++)
            {
                i = nm1 - j;
                c[i] = s[i] - (r[i] * c[i + 1]);
                b[i] = ((a[i + 1] - a[i]) / h[i]) - (h[i] * (c[i + 1] + 2 * c[i]) / 3);
                d[i] = (c[i + 1] - c[i]) / (3 * h[i]);
            }
            for (ivalue = 0; ivalue < yvalue.Length ; ivalue++)
            {
                for (i = 0; i < nm1; i++)
                {

                    // The half-open test [x[i], x[i+1]) assigns an interior knot to the interval
                    // it starts, and the else branch catches an xvalue equal to the last knot.
                    // With no break, a later match overwrites an earlier one, but at a shared knot
                    // both give the same value.
                    if (xvalue[ivalue] >= x[i] && xvalue[ivalue] < x[i + 1])
                    {

                        dx = xvalue[ivalue] - x[i];
                        dxs = a[i] + b[i] * dx + c[i] * dx * dx + d[i] * dx * dx * dx;

                        yvalue[ivalue] = dxs;
                    }
                    else if (xvalue[ivalue] == x[i + 1])
                    {
                        yvalue[ivalue] = a[i+1];
                    }
                }
            }
            return yvalue;
        }
        /// <summary>
        /// Fits a natural cubic spline through (xCoords, yCoords) and samples it at tnw evenly
        /// spaced points from tsw to tew. It returns the x of the chosen sample, or 0 when there
        /// are fewer than two knots. tnw must be at least 2 for the step size. Samples outside the
        /// knot range keep the value 0.
        /// </summary>
        public float SpLinePeakPos(float[] xCoords, float[] yCoords, float tsw, float tew, int tnw)
        {
            int n = yCoords.Length;
            if (n > 1)
            {
                int i;
                float[] ypp = new float[n];
                float x1, x2;
                float[] h = new float[n];
                float[] yvalue;
                float[] xvalue;
                float dxs;
                for (i = 1; i <= n - 1; i++)
                {
                    h[i] = xCoords[i] - xCoords[i - 1];
                }
                // ypp holds the second derivatives at interior knots 1..n-2 (1-based); ypp[0] and
                // ypp[n-1] stay 0 for natural ends. With two knots no system is solved and the
                // spline is a straight line.
                if (n > 2)
                {
                    float[] sub = new float[n - 1];
                    float[] diag = new float[n - 1];
                    float[] sup = new float[n - 1];
                    // Row i is (h[i]/6)M[i-1] + ((h[i]+h[i+1])/3)M[i] + (h[i+1]/6)M[i+1] = the
                    // slope difference at knot i, and the end terms vanish because those M are 0.
                    // The diagonal exceeds the sum of the off-diagonals, which solveTridiag needs
                    // because it does not pivot.
                    for (i = 1; i <= n - 2; i++)
                    {
                        diag[i] = (h[i] + h[i + 1]) / 3;
                        sup[i] = h[i + 1] / 6;
                        sub[i] = h[i] / 6;
                        ypp[i] = (yCoords[i + 1] - yCoords[i]) / h[i + 1] - (yCoords[i] - yCoords[i - 1]) / h[i];
                    }
                    solveTridiag(sub, diag, sup, ref ypp, n - 2);
                }
                yvalue = new float[tnw];
                xvalue = new float[tnw];
                dxs = 0;
                for (int xn = 0; xn < tnw; xn++)
                {
                    // The step is (tew - tsw)/(tnw - 1), so the first sample is tsw and the last
                    // is tew; for example tsw 0, tew 2 and tnw 5 give 0, 0.5, 1, 1.5 and 2.
                    float xvalsp = tsw + xn*((tew - tsw) / (tnw-1));
                    xvalue[xn] = xvalsp;
                    dxs = 0;
                    for (i = 1; i < n; i++)
                    {
                        if (xvalsp >= xCoords[i - 1] && xvalsp <= xCoords[i])
                        {
                            x1 = xvalsp - xCoords[i - 1];
                            x2 = xCoords[i] - xvalsp;
                            // Cubic-spline form in factored shape. Because x1 + x2 = h[i],
                            // (-M/6·(x2+h)·x1 + y)·x2 expands to y·x2 + M(x2³ - h²·x2)/6. After
                            // the division by h[i] below, this is the linear interpolant plus the
                            // usual second-derivative corrections.
                            dxs = (-ypp[i - 1] / 6 * (x2 + h[i]) * x1 + yCoords[i - 1]) * x2 + (-ypp[i] / 6 * (x1 + h[i]) * x2 + yCoords[i]) * x1;
                            dxs = dxs / h[i];
                            yvalue[xn] = dxs;
                        }
                    }
                }
                // ind ends as the last sample that is higher than the one before it, so for a
                // curve with a single maximum it is the top sample. If no sample rises, ind stays
                // 0 and tsw is returned. The example knots sampled at 0, 0.5, 1, 1.5 and 2 have
                // values 0, 0.6875, 1, 0.6875 and 0, so the result is 1.
                int ind = 0;
                for (int xn = 1; xn < tnw; xn++)
                {
                    if (yvalue[xn] > yvalue[xn - 1])
                    {
                        ind = xn;
                    }
                }
                return xvalue[ind];

            }
            return 0;
        }
        /// <summary>
        /// Thomas algorithm over entries 1..n; sub[1] and sup[n] are not read. It overwrites sub
        /// and diag as well as b and does no pivoting, so it depends on a diagonally dominant
        /// system such as the spline matrix. n must be at least 1.
        /// </summary>
        private static void solveTridiag(float[] sub, float[] diag, float[] sup, ref float[] b, int n)
        /* sub - sub-diagonal (means it is the diagonal below the main diagonal), diag - the main diagonal,
         sup - sup-diagonal (means it is the diagonal above the main diagonal), b - right part, replaced by the answer,
         n - number of equations */
        {
            int i;
            for (i = 2; i <= n; i++)
            {
                sub[i] = sub[i] / diag[i - 1];
                diag[i] = diag[i] - sub[i] * sup[i - 1];
                b[i] = b[i] - sub[i] * b[i - 1];
            }
            b[n] = b[n] / diag[n];
            for (i = n - 1; i >= 1; i--)
            {
                b[i] = (b[i] - sup[i] * b[i + 1]) / diag[i];
            }
        }
        #region correl coefs
        /// <summary>
        /// Pearson correlation of two equal-length series, computed in single precision from one
        /// pass of sums. Covariance and deviations use E[xy] - E[x]E[y] and E[x²] - E[x]², with
        /// population normalisation (dividing by the length). Mismatched lengths throw
        /// ArgumentException, and a constant or empty series leaves the denominator at or near
        /// zero. Example: X = [1,2,3] and Y = [2,4,6] give covariance 4/3, deviations √(2/3) and
        /// √(8/3), and correlation 1.
        /// </summary>
        public float Correlation(double[] matrix1, float[] matrix2)
        {

            // The double series is narrowed to float before any arithmetic.
            float[] X = new float[matrix1.GetLength(0)];
            float[] Y = new float[matrix2.GetLength(0)];

            for (int i = 0; i < matrix1.GetLength(0); i++)
            {
                X[i] = (float)(matrix1[i]);

            }
            for (int i = 0; i < matrix2.GetLength(0); i++)
            {
                Y[i] = matrix2[i];
            }

            if (X.Length != Y.Length)
                throw new ArgumentException("values must be the same length");

            var avgX = 0.0f;
            var avgY = 0.0f;
            var avgX2 = 0.0f;
            var avgY2 = 0.0f;
            var avgXY = 0.0f;

            for (int i = 0; i < X.Length; i++)
            {
                var x = X[i];
                var y = Y[i];
                avgX = avgX + x;
                avgX2 = avgX2 + x * x;
                avgY = avgY + y;
                avgY2 = avgY2 + y * y;
                avgXY = avgXY + x * y;
            }
            var devX = (float)(Math.Sqrt(avgX2 / X.Length - avgX * avgX / X.Length / X.Length));
            var devY = (float)(Math.Sqrt(avgY2 / X.Length - avgY * avgY / X.Length / X.Length));
            return (avgXY / X.Length - avgX * avgY / X.Length / X.Length) / devX/ devY;


        }
        /// <summary>
        /// Subtracts column means from the first eqa_nw columns of inputs3 and a mean from each
        /// outputs3[i][0]. The caller's arrays are changed in place, and those same arrays are
        /// returned along with the means used. When spec_mean3 is null the means come from these
        /// rows and the passed lab_mean3 is ignored; otherwise the supplied means are applied as
        /// given. With null means and no rows, the computed means are NaN.
        /// </summary>
        private CVGroups meanCenter(double[][] inputs3, double[][] outputs3, double[] spec_mean3, double lab_mean3, int eqa_nw)
        {
            CVGroups CVGvar = new CVGroups();
            if (spec_mean3 == null)
            {
                spec_mean3 = new double[eqa_nw];
                lab_mean3 = 0;
                for (int i = 0; i < inputs3.GetLength(0); i++)
                {
                    for (int j = 0; j < eqa_nw; j++)
                    {
                        spec_mean3[j] = spec_mean3[j] + inputs3[i][j];

                    }
                    lab_mean3 = lab_mean3 + (outputs3[i][0]);
                }
                for (int j = 0; j < eqa_nw; j++)
                {
                    spec_mean3[j] = spec_mean3[j] / inputs3.GetLength(0);
                }
                lab_mean3 = lab_mean3 / inputs3.GetLength(0);
            }
            for (int i = 0; i < inputs3.GetLength(0); i++)
            {
                for (int j = 0; j < eqa_nw; j++)
                {
                    inputs3[i][j] = inputs3[i][j] - spec_mean3[j];
                }
                outputs3[i][0] = (outputs3[i][0] - lab_mean3);
            }
            CVGvar.inputs3 = inputs3;
            CVGvar.outputs3 = outputs3;
            CVGvar.spec_mean3 = spec_mean3;
            CVGvar.lab_mean3 = lab_mean3;
            return CVGvar;
        }
        /// <summary>
        /// Splits the first count samples into fold k (the arrays ending in 2) and all others
        /// (ending in 3), copying eqa_nw inputs, the output and the Position of each. A CVtype
        /// above 2 takes every groups-th sample starting at k. Otherwise fold k is a contiguous
        /// block of count/groups samples, and the last block also takes the remainder. groups must
        /// be positive and k within 0..groups-1.
        /// </summary>
        private CVGroups getCVGroups(List<CVSample> cvsamples, int CVtype, int eqa_nw, int groups, int k, int count)
        {
            CVGroups CVGvar = new CVGroups();
            CVGvar.count2 = 0;
            CVGvar.count3 = 0;
            if (CVtype > 2)//Venetic blinds
            {


                // The first pass only counts so the arrays can be sized; the counters are then
                // reset and reused as fill positions. Example: count 10, groups 3 and k 1 put
                // samples 1, 4 and 7 in the fold.
                for (int i = 0; i < count; i++)
                {
                    if ((i % groups) == k)
                    {
                        CVGvar.count2= CVGvar.count2 + 1;

                    }
                    else
                    {
                        CVGvar.count3= CVGvar.count3 + 1;
                    }
                }

                CVGvar.inputs2 = new double[CVGvar.count2][];
                CVGvar.outputs2 = new double[CVGvar.count2][];
                CVGvar.inputs3 = new double[CVGvar.count3][];
                CVGvar.outputs3 = new double[CVGvar.count3][];
                CVGvar.pos2 = new int[CVGvar.count2];
                CVGvar.pos3 = new int[CVGvar.count3];

                CVGvar.count2 = 0;
                CVGvar.count3 = 0;

                for (int i = 0; i < count; i++)
                {
                    if ((i % groups) == k)
                    {

                        CVGvar.inputs2[CVGvar.count2] = new double[eqa_nw];
                        CVGvar.outputs2[CVGvar.count2] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)//get X data
                        {

                            CVGvar.inputs2[CVGvar.count2][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        CVGvar.outputs2[CVGvar.count2][0] = (cvsamples.ElementAt(i).Out);

                        CVGvar.pos2[CVGvar.count2] = (cvsamples.ElementAt(i).Position);
                        CVGvar.count2 = CVGvar.count2 + 1;
                    }
                    else
                    {
                        CVGvar.inputs3[CVGvar.count3] = new double[eqa_nw];
                        CVGvar.outputs3[CVGvar.count3] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)//get X data
                        {

                            CVGvar.inputs3[CVGvar.count3][j] = (cvsamples.ElementAt(i).Inn[j]);
                        }
                        CVGvar.outputs3[CVGvar.count3][0] = (cvsamples.ElementAt(i).Out);

                        CVGvar.pos3[CVGvar.count3] = (cvsamples.ElementAt(i).Position);
                        CVGvar.count3= CVGvar.count3 + 1;
                    }
                }
            }
            else    //Continuous sub-sets
            {

                    // Example: count 10 and groups 3 give blocks 0-2 and 3-5, and for k = 2 a
                    // block of 4 samples, 6-9.
                    CVGvar.count2 = count / groups;
                    if (k == groups - 1) CVGvar.count2 = CVGvar.count2 + count % groups;
                    CVGvar.count3 = count - CVGvar.count2;

                CVGvar.inputs2 = new double[CVGvar.count2][];
                CVGvar.outputs2 = new double[CVGvar.count2][];
                CVGvar.inputs3 = new double[CVGvar.count3][];
                CVGvar.outputs3 = new double[CVGvar.count3][];
                CVGvar.pos2 = new int[CVGvar.count2];
                CVGvar.pos3 = new int[CVGvar.count3];

                CVGvar.count2 = 0;
                CVGvar.count3 = 0;

                    for (int i = 0; i < count; i++) //ALL data
                    {
                        // The block test uses the fold size count2, which already includes the
                        // remainder for the last block. For the last fold, the else-if adds the
                        // samples from count - count2 onward that the first test missed. For count
                        // 10, groups 3 and k 2, the first test takes 8 and 9 and the second takes
                        // 6 and 7.
                        if ((i > (k * CVGvar.inputs2.GetLength(0)) - 1) && (i < CVGvar.inputs2.GetLength(0) * (k + 1)))
                        {
                            CVGvar.inputs2[CVGvar.count2] = new double[eqa_nw];
                            CVGvar.outputs2[CVGvar.count2] = new double[1];

                            for (int j = 0; j < eqa_nw; j++)//get X data
                            {

                                CVGvar.inputs2[CVGvar.count2][j] = cvsamples.ElementAt(i).Inn[j];

                            }

                            CVGvar.pos2[CVGvar.count2] = (cvsamples.ElementAt(i).Position);
                            CVGvar.outputs2[CVGvar.count2][0] = (cvsamples.ElementAt(i).Out);

                            CVGvar.count2 = CVGvar.count2 + 1;
                        }
                        else if ((k == groups - 1) && (i > (count - CVGvar.inputs2.GetLength(0) - 1)))
                        {
                            CVGvar.inputs2[CVGvar.count2] = new double[eqa_nw];
                            CVGvar.outputs2[CVGvar.count2] = new double[1];

                            for (int j = 0; j < eqa_nw; j++)//get X data
                            {
                                CVGvar.inputs2[CVGvar.count2][j] = (cvsamples.ElementAt(i).Inn[j]);

                            }
                            CVGvar.pos2[CVGvar.count2] = (cvsamples.ElementAt(i).Position);
                            CVGvar.outputs2[CVGvar.count2][0] = (cvsamples.ElementAt(i).Out);

                            CVGvar.count2 = CVGvar.count2 + 1;
                        }
                        else
                        {
                            CVGvar.inputs3[CVGvar.count3] = new double[eqa_nw];
                            CVGvar.outputs3[CVGvar.count3] = new double[1];
                            for (int j = 0; j < eqa_nw; j++)//get X data
                            {

                                CVGvar.inputs3[CVGvar.count3][j] = (cvsamples.ElementAt(i).Inn[j]);
                            }
                            CVGvar.outputs3[CVGvar.count3][0] = (cvsamples.ElementAt(i).Out);

                            CVGvar.pos3[CVGvar.count3] = (cvsamples.ElementAt(i).Position);
                            CVGvar.count3 = CVGvar.count3 + 1;
                        }
                    }
            }
            return CVGvar;
        }
        /// <summary>
        /// Scores each row of inputs on the first factors PLS components and derives leverage-style
        /// values. gHs[i][j] is the mean of t²/consfac over components 0..j, and gH[i] is the same
        /// mean over components startfactors-1..factors-1. consfac is each component's mean squared
        /// score over these rows. startfactors must lie between 1 and factors.
        /// </summary>
        private HValues getHValues(PartialLeastSquaresAnalysis pls, double[][] inputs, int factors, int startfactors)
        {
            HValues hValues = new HValues();
            hValues.gH = new double[inputs.GetLength(0)];
            hValues.gHs = new double[inputs.GetLength(0)][];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                hValues.gHs[i] = new double[factors];
            }
            hValues.nH = new double[inputs.GetLength(0)][];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                hValues.nH[i] = new double[10];
            }
            double[][] Hfinal = new double[inputs.GetLength(0)][];
            double[] Hsum = new double[inputs.GetLength(0)];
            double[] consfac = new double[factors];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                Hfinal[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        // Scores are taken sequentially: each uses the row as already deflated by
                        // earlier components, and the row then loses that component's score times
                        // its loading. This leaves the caller's inputs holding the residuals after
                        // factors components.
                        Hfinal[i][j] = Hfinal[i][j] + inputs[i][k] * pls.Weights[k][j];
                    }
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        inputs[i][k] = inputs[i][k] - Hfinal[i][j] * pls.Factors.ElementAt(j).IndependentLatentVectors[k];
                    }
                }
            }
            for (int j = 0; j < factors; j++)
            {
                for (int i = 0; i < inputs.GetLength(0); i++)
                {
                    consfac[j] = consfac[j] + Hfinal[i][j] * Hfinal[i][j];
                }
                // consfac[j] is the mean square of component j's scores. If all of a component's
                // scores are zero, the divisions below give NaN.
                consfac[j] = consfac[j] / inputs.GetLength(0);
            }
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                for (int j = 0; j < factors; j++)
                {
                    Hsum[i] = Hsum[i] + Hfinal[i][j] * Hfinal[i][j] / consfac[j];
                    hValues.gHs[i][j] = Hsum[i] / (j + 1);
                }
                // The running sum is reset because it already holds the early components, and only
                // startfactors-1..factors-1 count toward gH. For factors 5 and startfactors 3, the
                // mean is over components 2, 3 and 4.
                Hsum[i] = 0;
                for (int j = startfactors - 1; j < factors; j++)
                {
                    Hsum[i] = Hsum[i] + Hfinal[i][j] * Hfinal[i][j] / consfac[j];
                }
                Hsum[i] = Hsum[i] / (factors - startfactors + 1);
                hValues.gH[i] = Hsum[i];
            }
            return hValues;
        }
        /// <summary>
        /// Scores the rows of inputt and the reference rows of inputs, deflating both arrays in
        /// place. Every component is normalised by the reference rows' mean squared score. gHs
        /// holds running means as in the other overloads. nHs[i][j] is the smallest scaled distance
        /// to a reference row over components 0..j. nH[i][0] and nN[i][0] give the smallest such
        /// distance over components startfactors-1..factors-1 and the index of that row.
        /// </summary>
        private HValues getHValues(PartialLeastSquaresAnalysis pls, double[][] inputt, double[][] inputs,  int factors, int startfactors)
        {
            HValues hValues = new HValues();
            hValues.gH = new double[inputt.GetLength(0)];
            hValues.gHs = new double[inputt.GetLength(0)][];

            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hValues.gHs[i] = new double[factors];
            }

            hValues.nH = new double[inputt.GetLength(0)][];
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hValues.nH[i] = new double[10];
            }
            hValues.nHs = new double[inputt.GetLength(0)][];
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hValues.nHs[i] = new double[factors];
            }
            hValues.nN = new int[inputt.GetLength(0)][];
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                hValues.nN[i] = new int[10];
            }
            double[][] Hfinal = new double[inputt.GetLength(0)][];
            double[] Hsum = new double[inputt.GetLength(0)];
            double[] consfac = new double[factors];


            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                Hfinal[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        Hfinal[i][j] = Hfinal[i][j] + inputt[i][k] * pls.Weights[k][j];
                    }
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        inputt[i][k] = inputt[i][k] - Hfinal[i][j] * pls.Factors.ElementAt(j).IndependentLatentVectors[k];
                    }
                }
            }
            double[][] Hfinalt = new double[inputs.GetLength(0)][];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                Hfinalt[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        Hfinalt[i][j] = Hfinalt[i][j] + inputs[i][k] * pls.Weights[k][j];
                    }
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        inputs[i][k] = inputs[i][k] - Hfinalt[i][j] * pls.Factors.ElementAt(j).IndependentLatentVectors[k];
                    }
                }
            }
            for (int j = 0; j < factors; j++)
            {
                for (int i = 0; i < inputs.GetLength(0); i++)
                {
                    consfac[j] = consfac[j] + Hfinalt[i][j] * Hfinalt[i][j];
                }
                consfac[j] = consfac[j] / inputs.GetLength(0);
            }
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                double[] H2sumi = new double[factors];
                double H2sum = 0;
                // gHs[i][j] averages factors 0..j over their count j+1.
                for (int j = 0; j < factors; j++)
                {
                    H2sumi[j] = H2sumi[j] + Hfinal[i][j] * Hfinal[i][j] / consfac[j];
                    H2sum = H2sum + H2sumi[j];
                    hValues.gHs[i][j] = H2sum / (j + 1);
                }
                // Here gH is the root mean square of the cumulative means gHs, not a mean of
                // single-component terms as in the other overloads.
                for (int j = startfactors - 1; j < factors; j++)
                {
                    Hsum[i] = Hsum[i] + hValues.gHs[i][j] * hValues.gHs[i][j];
                }
                Hsum[i] = Hsum[i] / (factors - startfactors + 1);
                hValues.gH[i] = System.Math.Sqrt(Hsum[i]);
            }
            for (int i = 0; i < inputt.GetLength(0); i++)
            {
                // 100000 is the starting best distance, and it remains when no reference row
                // qualifies.
                double Hsum2 = 100000;
                int nindex = 0;
                for (int j = 0; j < factors; j++)
                {
                    Hsum2 = 100000;
                    nindex = 0;
                    for (int l = 0; l < inputs.GetLength(0); l++)
                    {
                        double Hnsum = 0;
                        for (int k = 0; k <= j; k++)
                        {
                            Hnsum = Hnsum + (Hfinal[i][k] - Hfinalt[l][k]) * (Hfinal[i][k] - Hfinalt[l][k]) / consfac[k];
                        }
                        Hnsum = Hnsum / (j + 1);
                        // Distances of 0.00001 or less are skipped, so a reference row with
                        // identical scores is not taken as the nearest neighbour.
                        if (Hnsum > 0.00001 && Hnsum < Hsum2)
                        {
                            Hsum2 = Hnsum;
                            nindex = l;
                        }
                    }
                    hValues.nHs[i][j] = Hsum2;

                }
                Hsum2 = 100000;
                nindex = 0;
                for (int l = 0; l < inputs.GetLength(0); l++)
                {
                    double Hnsum = 0;
                    for (int k = startfactors - 1; k < factors; k++)
                    {
                        Hnsum = Hnsum + (Hfinal[i][k] - Hfinalt[l][k]) * (Hfinal[i][k] - Hfinalt[l][k]) / consfac[k];
                    }
                    // This search has no lower threshold, so an identical reference row gives
                    // distance 0 and its index goes into nN.
                    if (Hnsum < Hsum2)
                    {
                        Hsum2 = Hnsum;
                        nindex = l;
                    }
                }
                // Dividing by the number of components used turns the distance into a mean per
                // component.
                hValues.nH[i][0] = Hsum2 / (factors - startfactors + 1);
                hValues.nN[i][0] = nindex;
            }

            return hValues;
        }
        /// <summary>
        /// Same statistics as the first overload, reading the model's rectangular Weights and
        /// Loadings arrays; inputs is deflated in place in the same way and ends holding the
        /// residuals.
        /// </summary>
        private HValues getHValues(PLShome pls, double[][] inputs, int factors, int startfactors)
        {
            HValues hValues = new HValues();
            hValues.gH = new double[inputs.GetLength(0)];

            hValues.gHs = new double[inputs.GetLength(0)][];
            for (int i = 0; i <inputs.GetLength(0); i++)
            {
                hValues.gHs[i] = new double[factors];
            }
            hValues.nH = new double[inputs.GetLength(0)][];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                hValues.nH[i] = new double[10];
            }
            double[][] Hfinal = new double[inputs.GetLength(0)][];
            double[] Hsum = new double[inputs.GetLength(0)];
            double[] consfac = new double[factors];
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                Hfinal[i] = new double[factors];
                for (int j = 0; j < factors; j++)
                {
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        Hfinal[i][j] = Hfinal[i][j] + inputs[i][k] * pls.Weights[k,j];
                    }
                    for (int k = 0; k < pls.NumberOfInputs; k++)
                    {
                        inputs[i][k] = inputs[i][k] - Hfinal[i][j] * pls.Loadings[k,j];
                    }
                }
            }
            for (int j = 0; j < factors; j++)
            {
                for (int i = 0; i < inputs.GetLength(0); i++)
                {
                    consfac[j] = consfac[j] + Hfinal[i][j] * Hfinal[i][j];
                }
                consfac[j] = consfac[j] / inputs.GetLength(0);
            }
            for (int i = 0; i < inputs.GetLength(0); i++)
            {
                for (int j = 0; j < factors; j++)
                {
                    Hsum[i] = Hsum[i] + Hfinal[i][j] * Hfinal[i][j] / consfac[j];
                    hValues.gHs[i][j] = Hsum[i] / (j + 1);
                }
                Hsum[i] = 0;
                for (int j = startfactors - 1; j < factors; j++)
                {
                    Hsum[i] = Hsum[i] + Hfinal[i][j] * Hfinal[i][j] / consfac[j];
                }
                Hsum[i] = Hsum[i] / (factors - startfactors + 1);
                hValues.gH[i] = Hsum[i];  
            }

            return hValues;
        }

        #endregion


    }


}
