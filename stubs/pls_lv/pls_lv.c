/*
 * Stand-in for pls_lv.dll, the native calibration-prediction library that PredictionGrams calls
 * and that cannot be had here. Built by gcc into libpls_lv.so, which Mono finds for
 * DllImport("pls_lv.dll"). Only the exports that PredictionGrams calls are here.
 *
 * Calibration file: plain text of this stand-in's own, whitespace-separated tokens, '#' starts a
 * comment to the end of the line. Per calibration:
 *
 *   calibration <name>                  name, at most 31 characters, no blanks
 *   grid <start> <end> <interval>       the calibration's wavelength grid
 *   units <x code> <y code>             as GetCalInfo reports them (x: 3 nm, 1 cm-1; y: 10 log(1/R), ...)
 *   intercept <b0>
 *   vector <v1> ... <vn>                regression vector, one value per grid point
 *   mean <m1> ... <mn>                  mean calibration spectrum, one value per grid point
 *
 * Prediction of the spectrum handed to LV_LoadMemDouble: concentration = b0 + vector · spectrum,
 * distance = root mean square difference between the spectrum and the mean spectrum.
 * Errors are positive numbers: 1 file cannot be opened, 2 format error, 3 no such calibration,
 * 4 no spectrum loaded, 5 spectrum and calibration differ in length, 7 unknown item.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define MAX_CALS 32

typedef struct {
    char name[32];
    double start, end, interval, intercept;
    int xcode, ycode, n;
    double *vector, *mean;
} calibration;

static calibration cals[MAX_CALS];
static int total = 0;
static double *spectrum = NULL;
static int spectrum_n = 0;
static double concentration = 0, distance = 0;
static char predicted_name[32];

static void unload(void)
{
    for (int i = 0; i < total; i++) {
        free(cals[i].vector);
        free(cals[i].mean);
    }
    memset(cals, 0, sizeof cals);
    total = 0;
}

/* Next token, skipping comments; 0 at the end of the file. */
static int token(FILE *f, char *buf, int size)
{
    int c;
    for (;;) {
        c = fgetc(f);
        if (c == EOF) return 0;
        if (c == '#') { while (c != '\n' && c != EOF) c = fgetc(f); continue; }
        if (c > ' ') break;
    }
    int len = 0;
    while (c != EOF && c > ' ') {
        if (len < size - 1) buf[len++] = (char)c;
        c = fgetc(f);
    }
    buf[len] = 0;
    return 1;
}

static int numbers(FILE *f, double *values, int count)
{
    char buf[64];
    for (int i = 0; i < count; i++) {
        char *end;
        if (!token(f, buf, sizeof buf)) return 0;
        values[i] = strtod(buf, &end);
        if (*end) return 0;
    }
    return 1;
}

int LV_LoadCalFile(const char *path)
{
    FILE *f = fopen(path, "r");
    if (!f) return 1;
    unload();
    char buf[64];
    calibration *c = NULL;
    int error = 0;
    while (!error && token(f, buf, sizeof buf)) {
        double v[3];
        if (strcmp(buf, "calibration") == 0) {
            if (total == MAX_CALS || !token(f, buf, sizeof buf)) { error = 2; break; }
            c = &cals[total++];
            strncpy(c->name, buf, sizeof c->name - 1);
        } else if (!c) {
            error = 2;
        } else if (strcmp(buf, "grid") == 0) {
            if (!numbers(f, v, 3) || v[2] == 0) { error = 2; break; }
            c->start = v[0]; c->end = v[1]; c->interval = v[2];
            c->n = (int)floor((v[1] - v[0]) / v[2] + 0.5) + 1;
        } else if (strcmp(buf, "units") == 0) {
            if (!numbers(f, v, 2)) { error = 2; break; }
            c->xcode = (int)v[0]; c->ycode = (int)v[1];
        } else if (strcmp(buf, "intercept") == 0) {
            if (!numbers(f, &c->intercept, 1)) error = 2;
        } else if (strcmp(buf, "vector") == 0 || strcmp(buf, "mean") == 0) {
            double **target = buf[0] == 'v' ? &c->vector : &c->mean;
            if (c->n < 1) { error = 2; break; }
            free(*target);
            *target = malloc(sizeof(double) * c->n);
            if (!numbers(f, *target, c->n)) error = 2;
        } else {
            error = 2;
        }
    }
    fclose(f);
    for (int i = 0; !error && i < total; i++)
        if (!cals[i].vector || !cals[i].mean) error = 2;
    if (error) unload();
    return error;
}

int LV_UnLoadCalFile(void)
{
    unload();
    return 0;
}

int LV_GetCalTotal(void)
{
    return total;
}

int LV_ReadCalFile(int i)
{
    return (i >= 1 && i <= total) ? 0 : 3;
}

int LV_GetCalInfo(int i, double *start, double *end, double *interval, char *xunit, char *yunit)
{
    if (i < 1 || i > total) return 3;
    calibration *c = &cals[i - 1];
    *start = c->start;
    *end = c->end;
    *interval = c->interval;
    xunit[0] = (char)c->xcode; xunit[1] = 0;
    yunit[0] = (char)c->ycode; yunit[1] = 0;
    return 0;
}

int LV_LoadMemDouble(const double *data, int n, double start, double end, char type)
{
    if (n < 1) return 5;
    free(spectrum);
    spectrum = malloc(sizeof(double) * n);
    memcpy(spectrum, data, sizeof(double) * n);
    spectrum_n = n;
    return 0;
}

int LV_PlsIqPredic(int i)
{
    if (i < 1 || i > total) return 3;
    if (!spectrum) return 4;
    calibration *c = &cals[i - 1];
    if (c->n != spectrum_n) return 5;
    double y = c->intercept, d = 0;
    for (int k = 0; k < c->n; k++) {
        y += c->vector[k] * spectrum[k];
        d += (spectrum[k] - c->mean[k]) * (spectrum[k] - c->mean[k]);
    }
    concentration = y;
    distance = sqrt(d / c->n);
    memcpy(predicted_name, c->name, sizeof predicted_name);
    return 0;
}

int LV_GetItemSize(const char *item)
{
    if (strcmp(item, "concentration") == 0 || strcmp(item, "distance") == 0) return 1;
    if (strcmp(item, "constituent_names") == 0) return 32;
    return -7;
}

int LV_CopyItem(double *dst, const char *item, int n)
{
    if (n < 1) return 0;
    if (strcmp(item, "concentration") == 0) dst[0] = concentration;
    else if (strcmp(item, "distance") == 0) dst[0] = distance;
    else if (strcmp(item, "constituent_names") == 0)
        for (int k = 0; k < n && k < 32; k++) dst[k] = (unsigned char)predicted_name[k];
    else return 7;
    return 0;
}
