/*
 * Stand-in for nxcapi.dll, the optimiser engine that Valmeria.NXPowerLite wraps.
 * It implements only the entry points the Optimizer wrapper calls. Settings are kept per handle.
 * Optimising copies the input to the output; when JPEG metadata removal is allowed and the input
 * is a JPEG, its APP1..APP15 and COM segments are dropped. The output is never larger than the
 * input. Codes match the NXErr and NXStatus enums of Valmeria.NXPowerLite.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "utf16.h"

enum { NX_OK = 0, NX_ERR_INVALID_ARGUMENT = 1, NX_ERR_INVALID_HANDLE = 2, NX_ERR_NOT_INITIALIZED = 3 };
enum { NX_SUCCESS = 0, NX_USER_CANCELLED = 2000, FILE_IS_CORRUPT = 2010 };

typedef void (*progress_cb)(uint32_t total, uint32_t done);
typedef int (*cancel_cb)(void);

typedef struct {
    int cropping_office, resizing_office, remove_hidden_office, jpeg_conversion_office, jpeg_quality_office;
    int dpi_office, screen_height_ppt, screen_width_ppt, resizing_jpeg, min_pixel_jpeg, jpeg_quality_jpeg;
    int remove_metadata_jpeg, resizing_pdf, jpeg_conversion_pdf, ascii_to_binary_pdf, remove_hidden_pdf;
    int dpi_pdf, jpeg_quality_pdf, ms_office_only;
    char archive_filter[1024];
} optimizer;

static int initialized;

int NXOptInitializeInternal(int product_version, int max_optimizers) { (void)product_version; (void)max_optimizers; initialized++; return NX_OK; }
int NXOptTerminate(void) { if (initialized > 0) initialized--; return NX_OK; }

int NXOptCreate(optimizer **handle)
{
    *handle = NULL;
    if (!initialized) return NX_ERR_NOT_INITIALIZED;
    *handle = calloc(1, sizeof(optimizer));
    return NX_OK;
}

int NXOptRelease(optimizer **handle)
{
    if (!handle || !*handle) return NX_ERR_INVALID_HANDLE;
    free(*handle);
    *handle = NULL;
    return NX_OK;
}

#define SETTING(name, field) \
    int NXOptSet##name(optimizer *h, int value) { if (!h) return NX_ERR_INVALID_HANDLE; h->field = value; return NX_OK; }
SETTING(MSOfficeOnly, ms_office_only)
SETTING(AllowCroppingOffice, cropping_office)
SETTING(AllowResizingOffice, resizing_office)
SETTING(DotsPerInchOffice, dpi_office)
SETTING(AllowRemoveHiddenContentOffice, remove_hidden_office)
SETTING(AllowJPEGConversionOffice, jpeg_conversion_office)
SETTING(JPEGQualityOffice, jpeg_quality_office)
SETTING(TargetScreenHeightPowerPoint, screen_height_ppt)
SETTING(TargetScreenWidthPowerPoint, screen_width_ppt)
SETTING(AllowResizingJPEG, resizing_jpeg)
SETTING(MinPixelSizeJPEG, min_pixel_jpeg)
SETTING(JPEGQualityJPEG, jpeg_quality_jpeg)
SETTING(AllowRemoveMetadataJPEG, remove_metadata_jpeg)
SETTING(AllowResizingPDF, resizing_pdf)
SETTING(AllowJPEGConversionPDF, jpeg_conversion_pdf)
SETTING(AllowASCIIToBinaryPDF, ascii_to_binary_pdf)
SETTING(AllowRemoveHiddenContentPDF, remove_hidden_pdf)
SETTING(DotsPerInchPDF, dpi_pdf)
SETTING(JPEGQualityPDF, jpeg_quality_pdf)

int NXOptGetTargetScreenHeightPowerPoint(optimizer *h, int *value) { if (!h) return NX_ERR_INVALID_HANDLE; *value = h->screen_height_ppt; return NX_OK; }
int NXOptGetTargetScreenWidthPowerPoint(optimizer *h, int *value) { if (!h) return NX_ERR_INVALID_HANDLE; *value = h->screen_width_ppt; return NX_OK; }

int NXOptSetArchiveEntryExtensionFilter(optimizer *h, const uint16_t *filter)
{
    if (!h) return NX_ERR_INVALID_HANDLE;
    to_utf8(filter, h->archive_filter, sizeof h->archive_filter);
    return NX_OK;
}

/* Drops APP1..APP15 and COM segments before the scan data; returns the new length, or 0 when the JPEG is malformed. */
static size_t strip_jpeg_metadata(const unsigned char *in, size_t len, unsigned char *out)
{
    size_t i = 2, n = 2;
    memcpy(out, in, 2);
    while (i + 4 <= len) {
        unsigned marker = in[i + 1];
        size_t seglen = (size_t)in[i + 2] << 8 | in[i + 3];
        if (in[i] != 0xFF || seglen < 2 || i + 2 + seglen > len) return 0;
        if (marker == 0xDA) break;
        if (!((marker >= 0xE1 && marker <= 0xEF) || marker == 0xFE)) { memcpy(out + n, in + i, 2 + seglen); n += 2 + seglen; }
        i += 2 + seglen;
    }
    if (i + 4 > len) return 0;
    memcpy(out + n, in + i, len - i);
    return n + len - i;
}

int NXOptOptimizeEx(optimizer *h, const uint16_t *input, const uint16_t *output, int *status,
                    progress_cb progress, cancel_cb cancel, void *data)
{
    char in_path[4096], out_path[4096];
    unsigned char *in = NULL, *out = NULL;
    size_t len = 0, out_len;
    long size;
    FILE *f;
    (void)data;
    if (!h) return NX_ERR_INVALID_HANDLE;
    if (!input || !output || !status) return NX_ERR_INVALID_ARGUMENT;
    to_utf8(input, in_path, sizeof in_path);
    to_utf8(output, out_path, sizeof out_path);

    f = fopen(in_path, "rb");
    if (f && fseek(f, 0, SEEK_END) == 0 && (size = ftell(f)) > 0 && fseek(f, 0, SEEK_SET) == 0) {
        in = malloc((size_t)size);
        out = malloc((size_t)size);
        len = fread(in, 1, (size_t)size, f);
    }
    if (f) fclose(f);
    if (!in || len == 0) { free(in); free(out); *status = FILE_IS_CORRUPT; return NX_OK; }

    if (progress) progress((uint32_t)len, 0);
    if (cancel && cancel()) { free(in); free(out); *status = NX_USER_CANCELLED; return NX_OK; }

    out_len = len;
    if (len > 2 && in[0] == 0xFF && in[1] == 0xD8 && h->remove_metadata_jpeg)
        out_len = strip_jpeg_metadata(in, len, out);
    else
        memcpy(out, in, len);
    if (out_len == 0) { free(in); free(out); *status = FILE_IS_CORRUPT; return NX_OK; }

    f = fopen(out_path, "wb");
    if (!f || fwrite(out, 1, out_len, f) != out_len) { if (f) fclose(f); free(in); free(out); *status = FILE_IS_CORRUPT; return NX_OK; }
    fclose(f);
    free(in);
    free(out);
    if (progress) progress((uint32_t)len, (uint32_t)len);
    *status = NX_SUCCESS;
    return NX_OK;
}
