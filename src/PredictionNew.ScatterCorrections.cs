using System;
using System.Linq;
using ClosedXML.Excel;

namespace Alligator
{
    public partial class PredictionNew
    {
    /// <summary>
    /// Regresses the reference spectrum Xmean on X by least squares, using a design matrix with
    /// columns [1, X]. It returns the fitted line Coeff[0] + Coeff[1]*X, which puts X on the
    /// reference's offset and scale. For example, X = [1,2,3] and Xmean = [2,4,6] give A^T A =
    /// [[3,6],[6,14]] and A^T Xmean = [12,28]. That yields Coeff = [0,2] and Xnew = [2,4,6].
    /// </summary>
    public float[] msc(float[] X, float[] Xmean, int wave)
    {
    float[] Xnew = new float[wave];
    double[,] A = new double[wave,2];
    // B is the transpose of A, so Prod below is the 2x2 normal matrix A^T A.
    double[,] B = new double[2,wave];
    double[,] C = new double[2,wave];
    double[,] Prod = new double[2,2];
    double[,] Inv_Prod = new double[2,2];
    double[] Coeff = new double[2];
    //calculate the matrix A
    for (int s = 0; s < wave; s++)
    {
    A[s,0] = 1;
    A[s,1] = X[s];
    }
    for (int iw = 0; iw < wave; iw++)
    {
    B[0,iw] = A[iw,0];
    B[1,iw] = A[iw,1];
    }
    for (int iw = 0; iw < wave; iw++)
    {
    Prod[0,0] = Prod[0,0] + B[0,iw] * A[iw,0];
    Prod[0,1] = Prod[0,1] + B[0,iw] * A[iw,1];
    Prod[1,0] = Prod[1,0] + B[1,iw] * A[iw,0];
    Prod[1,1] = Prod[1,1] + B[1,iw] * A[iw,1];
    }
    // If Inverse judges Prod singular, for example when every X value is the same, it returns
    // zeros. Coeff is then zero and Xnew comes out all zeros.
    Inv_Prod = Inverse(Prod,2);
    // C is (A^T A)^-1 A^T. It starts at zero, so the += here is a plain assignment.
    for (int iw = 0; iw < wave; iw++)
    C[0,iw] = C[0,iw] + Inv_Prod[0,0] * B[0,iw] + Inv_Prod[0,1] * B[1,iw];
    for (int iw = 0; iw < wave; iw++)
    C[1,iw] = C[1,iw] + Inv_Prod[1,0] * B[0,iw] + Inv_Prod[1,1] * B[1,iw];
    Coeff[0] = 0;
    Coeff[1] = 0;
    for (int iw = 0; iw < wave; iw++)
    {
    Coeff[0] = Coeff[0] + C[0,iw] * Xmean[iw];
    Coeff[1] = Coeff[1] + C[1,iw] * Xmean[iw];
    }
    for (int iw = 0; iw < wave; iw++)
    Xnew[iw] = X[iw] * (float)Coeff[1] + (float)Coeff[0];
    return Xnew;
    }
    /// <summary>
    /// Extended scatter correction. It regresses X on [1, Xmean, Xi], then removes the offset
    /// Coeff[0] and the Xi term and divides by the multiplicative term Coeff[1]. If X = 1 + 2*Xmean
    /// + 0.5*Xi and the design has full rank, Coeff = [1,2,0.5] and Xnew equals Xmean.
    /// </summary>
    public float[] emsc(float[] X, float[] Xmean, float[] Xi, int wave)
    {
    float[] Xnew = new float[wave];
    double[,] A = new double[wave, 3];
    double[,] B = new double[3, wave];
    double[,] C = new double[3, wave];
    double[,] Prod = new double[3, 3];
    double[,] Inv_Prod = new double[3, 3];
    double[] Coeff = new double[3];
    //calculate the matrix A
    for (int s = 0; s < wave; s++)
    {
    A[s, 0] = 1;
    A[s, 1] = Xmean[s];
    A[s, 2] = Xi[s];
    }
    for (int iw = 0; iw < wave; iw++)
    {
    B[0, iw] = A[iw, 0];
    B[1, iw] = A[iw, 1];
    B[2, iw] = A[iw, 2];
    }
    for (int iw = 0; iw < wave; iw++)
    {
    Prod[0, 0] = Prod[0, 0] + B[0, iw] * A[iw, 0];
    Prod[0, 1] = Prod[0, 1] + B[0, iw] * A[iw, 1];
    Prod[0, 2] = Prod[0, 2] + B[0, iw] * A[iw, 2];
    Prod[1, 0] = Prod[1, 0] + B[1, iw] * A[iw, 0];
    Prod[1, 1] = Prod[1, 1] + B[1, iw] * A[iw, 1];
    Prod[1, 2] = Prod[1, 2] + B[1, iw] * A[iw, 2];
    Prod[2, 0] = Prod[2, 0] + B[2, iw] * A[iw, 0];
    Prod[2, 1] = Prod[2, 1] + B[2, iw] * A[iw, 1];
    Prod[2, 2] = Prod[2, 2] + B[2, iw] * A[iw, 2];
    }
    // With a singular Prod, all three coefficients are zero. The division below is then by zero in
    // float arithmetic, which gives infinities, or NaN where X is zero, rather than an exception.
    Inv_Prod = Inverse(Prod, 3);
    for (int iw = 0; iw < wave; iw++)
    C[0, iw] = C[0, iw] + Inv_Prod[0, 0] * B[0, iw] + Inv_Prod[0, 1] * B[1, iw] + Inv_Prod[0, 2] * B[2, iw];
    for (int iw = 0; iw < wave; iw++)
    C[1, iw] = C[1, iw] + Inv_Prod[1, 0] * B[0, iw] + Inv_Prod[1, 1] * B[1, iw] + Inv_Prod[1, 2] * B[2, iw];
    for (int iw = 0; iw < wave; iw++)
    C[2, iw] = C[2, iw] + Inv_Prod[2, 0] * B[0, iw] + Inv_Prod[2, 1] * B[1, iw] + Inv_Prod[2, 2] * B[2, iw];
    Coeff[0] = 0;
    Coeff[1] = 0;
    Coeff[2] = 0;
    for (int iw = 0; iw < wave; iw++)
    {
    Coeff[0] = Coeff[0] + C[0, iw] * X[iw];
    Coeff[1] = Coeff[1] + C[1, iw] * X[iw];
    Coeff[2] = Coeff[2] + C[2, iw] * X[iw];
    }
    for (int iw = 0; iw < wave; iw++)
    Xnew[iw] = (X[iw] - (float)Coeff[0] - (float)Coeff[2] * Xi[iw]) / (float)Coeff[1];
    return Xnew;
    }
    /// <summary>
    /// Inverts the top-left n x n block of a by Gauss-Jordan elimination on the augmented matrix [a
    /// | I] held in a1. The array a itself is only read. When the best pivot falls below eps, an
    /// all-zero matrix is returned instead of throwing.
    /// </summary>
    public double[,] Inverse(double[,] a, int n)
    {
    int i, j, k, h, x = 0;
    bool fail = false;
    double highv, temp, eps;
    int pivot = 1;   // set pivot to zero if pivoting is not required
    double[,] b = new double[n, n];
    double[,] a1 = new double[n, 2 * n];
    x = 0;
    // The threshold is relative to the largest entry, so a matrix of small values is not judged
    // singular. For example, a 2x2 matrix with entries up to 10 counts as singular when its best
    // remaining pivot is below 1e-11.
    eps = 1e-12 * a.Cast<double>().Max(v => Math.Abs(v));
    for (i = 0; i < n; i++)
    for (j = 0; j < n; j++)
    {
    a1[i, j] = a[i, j];
    a1[i, n + j] = 0;
    if (i == j) a1[i, n + j] = 1.0;
    }
    k = 0;
    // Each pass k chooses a pivot row, swaps it into row k, scales it to a unit pivot and clears
    // column k from every other row. After n passes the left half is the identity.
    do
    {
    // temp ends as the largest magnitude in column k at or below row k. With pivoting off, it is
    // just the diagonal entry.
    temp = Math.Abs(a1[k, k]);
    if (pivot == 1)
    {
    x = k;
    for (h = k + 1; h < n; h++)    // partial pivoting
    {
    if (Math.Abs(a1[h,k])>temp)
    {
    temp = Math.Abs(a1[h, k]);
    x = h;
    }
    }
    }
    if (temp < eps) fail = true;   // singular or nearly singular equations
    if (fail == true) break;    // exit the loop if singular or nearly singular
    if (pivot == 1 && x != k)
    {
    // The swap can start at column k, because both rows are already zero in every column left of
    // k.
    for (j = k; j < 2 * n; j++)    // row interchanges for partial pivoting
    {
    temp = a1[k,j];
    a1[k,j] = a1[x,j];
    a1[x,j] = temp;
    }
    }
    highv = a1[k,k];
    for (j = k; j < 2 * n; j++)   // row is divided by its pivot element
    a1[k,j] = a1[k,j] / highv;
    for (i = 0; i < n; i++)  // row operations to do elemination
    {
    if (i != k)
    {
    highv = -a1[i,k];
    for (j = k; j < 2 * n; j++)
    a1[i,j] = a1[i,j] + highv * a1[k,j];
    }
    }
    k = k + 1;
    } while (k < n);   // end of k loop
    // The partly reduced matrix is discarded on failure. Callers such as msc and emsc then see
    // zero coefficients.
    if (fail == true)     // check to see if failure is because of singular equations, or nearly singular equations
    {
    for (i = 0; i < n; i++)
    for (j = 0; j < n; j++)
    b[i,j] = 0;
    return b;
    }
    // The right half of a1 now holds the inverse.
    for (i = 0; i < n; i++)
    for (j = 0; j < n; j++)
    b[i,j] = a1[i,n+j];
    return b;
    }
    /// <summary>
    /// Divides each value by the sample standard deviation (n-1 denominator) without subtracting
    /// the mean, writing into spect in place. For [1,2,3] the mean is 2 and the deviation is 1, so
    /// the values stay [1,2,3]; snvorig would give [-1,0,1].
    /// </summary>
    public float[] snv(float[] spect, int wave)
    {
    double Xmean = 0;
    double X = 0;
    for (int iw = 0; iw < wave; iw++)
    Xmean = Xmean + spect[iw];
    Xmean = Xmean / wave;
    X = 0;
    for (int iw = 0; iw < wave; iw++)
    X = X + (Xmean - spect[iw]) * (Xmean - spect[iw]);
    X = Math.Sqrt(X / (wave - 1));
    for (int iw = 0; iw < wave; iw++)
    spect[iw] = (float)(spect[iw] / X);
    return spect;
    }
    /// <summary>
    /// Standard normal variate: centre on the mean and divide by the sample standard deviation, in
    /// place. The exact X == 0 test returns a spectrum whose values are all equal without change.
    /// </summary>
    public float[] snvorig(float[] spect, int wave)
    {
    double Xmean = 0;
    double X = 0;
    for (int iw = 0; iw < wave; iw++)
    Xmean = Xmean + spect[iw];
    Xmean = Xmean / wave;
    X = 0;
    for (int iw = 0; iw < wave; iw++)
    X = X + (Xmean-spect[iw])*(Xmean-spect[iw]);
    if (X == 0)
    {
    return spect;
    }
    X = Math.Sqrt(X / (wave - 1));
    for(int iw = 0; iw < wave; iw++)
    spect[iw] = (float)((spect[iw] - Xmean) / X);
    return spect;
    }
    /// <summary>
    /// Removes a straight line and then a quadratic term. Xlin is the centred index; wave = 5 gives
    /// -2..2. The sums named "Mean" hold totals, not averages. The line is an ordinary
    /// least-squares fit. The residual is then fitted to Xsq through the origin, with xnew holding
    /// sum(Xsq^2).
    /// </summary>
    public float[] detrend(float[] spect, int wave)
    {
    float[] Xlin = new float[wave];
    float[] Xsq = new float[wave];
    double[] Xcub = new double[wave];
    double xnew, a0;
    double[] a1 = new double[wave];
    double XlinMean = 0;
    double Xlinsq = 0;
    xnew = 0;
    double XsqMean = 0;
    double XSpectMean = 0;
    double XSqSpectMean = 0;
    double XSqLinSpectMean = 0;
    double AVLin, AVSpect;

    for (int iw = 0; iw < wave; iw++)
    {
    Xlin[iw] = iw - ((wave - 1) / 2.0f);
    Xsq[iw] = Xlin[iw] * Xlin[iw];
    Xcub[iw] = Xsq[iw] * Xsq[iw];

    XlinMean = XlinMean + Xlin[iw];
    Xlinsq = Xlinsq + Xsq[iw];
    xnew = xnew + Xsq[iw] * Xsq[iw];

    XsqMean = XsqMean + Xsq[iw];
    XSpectMean = XSpectMean + spect[iw];
    XSqSpectMean = XSqSpectMean + spect[iw] * spect[iw];
    XSqLinSpectMean = XSqLinSpectMean + spect[iw] * Xlin[iw];
    }
    // Standard least-squares slope (n*Σxy - ΣxΣy) / (n*Σx² - (Σx)²). The intercept follows on the
    // next line.
    AVLin = (wave * XSqLinSpectMean - XlinMean * XSpectMean) / (wave * Xlinsq - XlinMean * XlinMean);
    AVSpect = (XSpectMean - AVLin * XlinMean) / wave;

    a0 = 0;

    for (int iw = 0; iw < wave; iw++)
    {
    a1[iw] = spect[iw] - (Xlin[iw] * AVLin + AVSpect);
    a0 = a0 + a1[iw] * Xsq[iw];
    }
    // Example with wave = 3 and spect = [1,0,1]: the slope is 0 and the intercept 2/3. The
    // residuals are [1/3,-2/3,1/3], so a0 = (2/3)/2 = 1/3, and the result is [0,-2/3,0].
    a0 = a0 / xnew;
    for (int iw = 0; iw < wave; iw++)
    spect[iw] = (float)a1[iw] - Xsq[iw] * ((float)a0);

    return spect;
    }
    /// <summary>
    /// Builds an envelope under the spectrum through anchor points marked in loc. It repeatedly
    /// adds the point lying furthest below the current envelope, then returns (spect - envelope) /
    /// envelope.
    /// </summary>
    public float[] cr(float[] spect, int wave)
    {
    double[] acr = new double[wave];
    double[] mspect = new double[wave];
    int[] loc = new int[wave];
    double min1 = 0;
    int minpos1 = 0;
    // Both endpoints are always anchors.
    loc[0] = 1;
    loc[wave - 1] = 1;

    for (int iw = 0; iw < wave; iw++)
    {
    // This is a straight line between the end values. For wave = 5, spect[0] = 2 and spect[4] = 6,
    // acr = [2,3,4,5,6].
    acr[iw] = spect[0] + ((float)iw / (float)(wave - 1)) * (spect[wave - 1] - spect[0]);
    mspect[iw] = spect[iw] - acr[iw];
    if (mspect[iw] < min1) { minpos1 = iw; min1 = mspect[iw]; }
    }
    loc[minpos1] = 1;
    // The loop runs until no point lies below the envelope. If none does at the start, acr stays
    // the straight line.
    while (Accord.Math.Matrix.Min(mspect) < 0)
    {
    // icr rewrites acr in place, passed as its mspect parameter, and returns spect minus the new
    // envelope.
    mspect = icr(spect, acr, loc, wave, minpos1);

    min1 = 0;
    for (int iw = 0; iw < wave; iw++)
    {
    if (mspect[iw] < min1) { minpos1 = iw; min1 = mspect[iw]; }

    }
    }

    for (int iw = 0; iw < wave; iw++)
    spect[iw] = (spect[iw] - (float)acr[iw]) / (float)acr[iw];
    return spect;
    }
    /// <summary>
    /// Centres on the mean but divides by the Euclidean norm of the uncentred values. For example,
    /// [3,4] has a mean of 3.5 and a norm of 5, giving [-0.1, 0.1]. SQSUM is zero only for an
    /// all-zero spectrum, which is returned unchanged.
    /// </summary>
    public float[] normalize(float[] spect, int wave)
    {
    double Xmean = 0;
    double SQSUM = 0;
    for (int iw = 0; iw < wave; iw++)
    {
    Xmean = Xmean + spect[iw];
    SQSUM = SQSUM + spect[iw] * spect[iw];
    }
    Xmean = Xmean / wave;
    if (SQSUM == 0)
    {
    return spect;
    }
    SQSUM = Math.Sqrt(SQSUM);
    for (int iw = 0; iw < wave; iw++)
    spect[iw] = (float)((spect[iw] - Xmean) / SQSUM);
    return spect;
    }
    /// <summary>
    /// Column-wise autoscaling with supplied per-point means and deviations, written into spect in
    /// place.
    /// </summary>
    public float[] autoscale(float[] spect, float[] Xmean, float[] Xsd, int wave)
    {
    for(int iw = 0; iw < wave; iw++)
    spect[iw] = (float)((spect[iw] - Xmean[iw]) / Xsd[iw]);
    return spect;
    }
    /// <summary>
    /// Makes minpos1 an anchor and sets the envelope there to the spectrum value. It finds the
    /// nearest anchors on each side and re-interpolates the envelope linearly over both spans,
    /// leaving everything outside them untouched.
    /// </summary>
    public double[] icr(float[] spect, double[] mspect, int[] loc, int wave, int minpos1)
    {
    double[] a = new double[wave];
    loc[minpos1] = 1;
    mspect[minpos1] = spect[minpos1];
    int minpos2 = 0;
    int maxpos2 = 0;
    // The search stops before index 0. If no anchor is found, minpos2 stays 0, which cr always
    // marks as an anchor.
    for (int k = minpos1 - 1; k > 0; k--)
    {
    if (loc[k] == 1)
    {
    minpos2 = k;
    break;
    }
    }
    maxpos2 = wave;
    for (int k = minpos1 + 1; k < wave; k++)
    {
    if (loc[k] == 1)
    {
    maxpos2 = k;
    break;
    }
    }
    for (int iw = minpos2 + 1; iw < minpos1; iw++)
    {
    mspect[iw] = mspect[minpos2] + (float)(iw - minpos2) / (float)(minpos1 - minpos2) * (mspect[minpos1] - mspect[minpos2]);
    }
    for (int iw = minpos1 + 1; iw < maxpos2; iw++)
    {
    mspect[iw] = mspect[minpos1] + (float)(iw - minpos1) / (float)(maxpos2 - minpos1) * (mspect[maxpos2] - mspect[minpos1]);
    }
    for (int iw = 0; iw < wave; iw++)
    a[iw] = spect[iw] - mspect[iw];
    return a;
    }
    /// <summary>
    /// Weighted variant of snvorig. Both the mean and the spread are weighted, but both are divided
    /// by wave rather than by the sum of the weights. With every weight equal to 1, it matches
    /// snvorig.
    /// </summary>
    public float[] vsn(float[] spect, float[] w, int wave)
    {
    double Xmean = 0;
    double X = 0;
    for (int iw = 0; iw < wave; iw++)
    Xmean = Xmean + spect[iw]*w[iw];
    Xmean = Xmean / wave;
    X = 0;
    for (int iw = 0; iw < wave; iw++)
    X = X + (Xmean - spect[iw]) * (Xmean - spect[iw])*w[iw];
    if (X == 0)
    {
    return spect;
    }
    X = Math.Sqrt(X / (wave - 1));
    for (int iw = 0; iw < wave; iw++)
    spect[iw] = (float)((spect[iw] - Xmean) / X);
    return spect;
    }
    /// <summary>
    /// Piecewise SNV over a sliding window of w points, keeping only each window's centre value.
    /// For w = 5, wd2 = 2 and centres run from 2 to wave-3. The first and last wd2 outputs stay 0.
    /// </summary>
    public float[] psnv(float[] spect, int w, int wave)
    {
    float[] spectnew = new float[wave];
    float[] temps = new float[w];
    int wd2 = (w - 1) / 2;
    for(int iw=wd2; iw < wave - wd2; iw++)
    {
    for(int j = 0; j < w; j++)
    temps[j] = spect[iw - wd2 + j];
    // snvorig scales temps in place, but temps is fully refilled on the next pass.
    spectnew[iw] = snvorig(temps, w)[wd2];
    }
    return spectnew;
    }
    /// <summary>
    /// Piecewise MSC using the same windowing as psnv. Each window of spect is fitted to the
    /// matching window of Xmean, and only the centre of the fitted result is kept.
    /// </summary>
    public float[] pmsc(float[] spect, float[] Xmean, int w, int wave)
    {
    float[] spectnew = new float[wave];
    float[] temps = new float[w];
    int wd2 = (w - 1) / 2;
    float[] Xmwin = new float[w];
    for (int iw = wd2; iw < wave - wd2; iw++)
    {
    for (int j = 0; j < w; j++)
    {
    temps[j] = spect[iw - wd2 + j];
    Xmwin[j] = Xmean[iw - wd2 + j];
    }

    spectnew[iw] = msc(temps, Xmwin, w)[wd2];
    }
    return spectnew;
    }
    }
}
