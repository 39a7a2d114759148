/*
 * Stand-in for the native filter library Ixsavio.Sdk.NativeFilters.dll: the five functions that
 * NativeFilterInterop declares, doing direct-form I IIR filtering in double precision.
 * Built by IxsavioSdk/IxsavioSdk.csproj with gcc into a file of that name.
 */
#include <stdlib.h>
#include <string.h>

#define MAX_COEFFS 16

typedef struct native_filter
{
    double b[MAX_COEFFS];
    double a[MAX_COEFFS];
    int b_length;
    int a_length;
    /* x[0] is the newest input, y[0] the newest output */
    double x[MAX_COEFFS];
    double y[MAX_COEFFS];
} native_filter;

/* A new filter passes samples through unchanged (b = {1}, a = {1}) until coefficients are set. */
native_filter *native_filter_create(void)
{
    native_filter *filter = calloc(1, sizeof(native_filter));
    if (filter != NULL)
    {
        filter->b[0] = 1.0;
        filter->a[0] = 1.0;
        filter->b_length = 1;
        filter->a_length = 1;
    }
    return filter;
}

void native_filter_delete(native_filter *filter)
{
    free(filter);
}

void native_filter_reset(native_filter *filter)
{
    memset(filter->x, 0, sizeof(filter->x));
    memset(filter->y, 0, sizeof(filter->y));
}

/* Copies up to MAX_COEFFS coefficients of each list and clears the state. */
void native_filter_set_coeff(native_filter *filter, const double *b, int b_length, const double *a, int a_length)
{
    filter->b_length = b_length < MAX_COEFFS ? b_length : MAX_COEFFS;
    filter->a_length = a_length < MAX_COEFFS ? a_length : MAX_COEFFS;
    memcpy(filter->b, b, sizeof(double) * filter->b_length);
    memcpy(filter->a, a, sizeof(double) * filter->a_length);
    native_filter_reset(filter);
}

/* y[n] = (sum b[k] x[n-k] - sum_{k>=1} a[k] y[n-k]) / a[0] */
double native_filter_filter(native_filter *filter, double data)
{
    int k;
    double acc = 0.0;

    memmove(filter->x + 1, filter->x, sizeof(double) * (MAX_COEFFS - 1));
    filter->x[0] = data;

    for (k = 0; k < filter->b_length; k++)
    {
        acc += filter->b[k] * filter->x[k];
    }
    for (k = 1; k < filter->a_length; k++)
    {
        acc -= filter->a[k] * filter->y[k - 1];
    }
    acc /= filter->a[0];

    memmove(filter->y + 1, filter->y, sizeof(double) * (MAX_COEFFS - 1));
    filter->y[0] = acc;
    return acc;
}
