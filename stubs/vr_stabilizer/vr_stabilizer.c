/* Stand-in for the native video stabilizer plug-in vr_stabilizer (the nine entry points VideoStabilizer.cs imports): a refcounted context keeps the parameters set on it; perform reports progress in 100 steps through the callback, marks the video scanned, and when an output name is set writes the output (that name plus the source's extension) as a copy of the source; nothing is stabilized, so every frame's rotation is zero. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#if defined(__i386__)
#define VRS_STDCALL __attribute__((stdcall))
#else
#define VRS_STDCALL
#endif

#define VRS_ERR_NO_ERROR 0
#define VRS_ERR_FATAL (-1)
#define VRS_ERR_OUT_OF_RANGE (-2)
#define VRS_ERR_INVALID_PARAM (-3)
#define VRS_ERR_UNKNOWN_KEY (-4)
#define VRS_ERR_ANALYZED_DATA_MISSED (-5)
#define VRS_ERR_FILE_EXISTS (-6)
#define VRS_ERR_DIR_NOT_FOUND (-7)

#define VRS_PARAM_VIDEO_ORIGIN 0
#define VRS_PARAM_OUTPUT_FILENAME 15
#define VRS_PARAM_COUNT 20
#define VRS_FUNDAMENTAL 0
#define VRS_BSTRING 1
/* No parameter gives the frame count, so progress runs over this many steps, reported 0 .. VRS_STEPS. */
#define VRS_STEPS 100

typedef int (*vrs_progress)(uint64_t user, uint32_t current_frame, uint32_t total_frames);

typedef struct vrs_object { unsigned int refs; int is_data; } vrs_object;
typedef struct vrs_context { vrs_object base; intptr_t values[VRS_PARAM_COUNT]; char *strings[VRS_PARAM_COUNT]; int analyzed; } vrs_context;
typedef struct vrs_data { vrs_object base; uint32_t frames; } vrs_data;

static unsigned int live_objects;

static void *new_object(size_t size, int is_data)
{
    vrs_object *object = calloc(1, size);
    if (object) { object->refs = 1; object->is_data = is_data; live_objects++; }
    return object;
}

/* A BSTR as .NET's Marshal.StringToBSTR makes it: UTF-16 code units ending in 0; returned as UTF-8. */
static char *utf8_from_bstr(const uint16_t *bstr)
{
    size_t n = 0, o = 0;
    while (bstr[n]) n++;
    char *s = malloc(n * 3 + 1);
    if (!s) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = bstr[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && bstr[i + 1] >= 0xDC00 && bstr[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (bstr[++i] - 0xDC00);
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = (char)(0xC0 | c >> 6); s[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { s[o++] = (char)(0xE0 | c >> 12); s[o++] = (char)(0x80 | (c >> 6 & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
        else { s[o++] = (char)(0xF0 | c >> 18); s[o++] = (char)(0x80 | (c >> 12 & 0x3F)); s[o++] = (char)(0x80 | (c >> 6 & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    s[o] = 0;
    return s;
}

int createInstance(void **context)
{
    if (!context) return VRS_ERR_INVALID_PARAM;
    *context = new_object(sizeof(vrs_context), 0);
    return *context ? VRS_ERR_NO_ERROR : VRS_ERR_FATAL;
}

unsigned int vrs_refclass_addRef(void *instance)
{
    return instance ? ++((vrs_object *)instance)->refs : 0;
}

unsigned int vrs_refclass_release(void *instance)
{
    vrs_object *object = instance;
    if (!object) return 0;
    if (--object->refs > 0) return object->refs;
    if (!object->is_data)
        for (int i = 0; i < VRS_PARAM_COUNT; i++) free(((vrs_context *)object)->strings[i]);
    free(object);
    live_objects--;
    return 0;
}

unsigned int canUnload(void)
{
    return live_objects == 0;
}

unsigned int VRS_STDCALL DllUnregisterServer(void)
{
    return 0;
}

int vrs_dataclass_getAt(void *data, uint32_t frame_number, float *angle_x, float *angle_y, float *angle_z)
{
    vrs_data *d = data;
    if (!d || !d->base.is_data || !angle_x || !angle_y || !angle_z) return VRS_ERR_INVALID_PARAM;
    if (frame_number >= d->frames) return VRS_ERR_OUT_OF_RANGE;
    *angle_x = *angle_y = *angle_z = 0.0f;
    return VRS_ERR_NO_ERROR;
}

/* The key's high 32 bits tell the value's kind (a BSTR or a number in the pointer), the low 32 bits the parameter. */
int vrs_coreclass_setParam(void *context, uint64_t key, intptr_t value)
{
    vrs_context *ctx = context;
    uint32_t kind = (uint32_t)(key >> 32), param = (uint32_t)key;
    if (!ctx || ctx->base.is_data) return VRS_ERR_INVALID_PARAM;
    if (param >= VRS_PARAM_COUNT || kind > VRS_BSTRING) return VRS_ERR_UNKNOWN_KEY;
    if (kind == VRS_FUNDAMENTAL) { ctx->values[param] = value; return VRS_ERR_NO_ERROR; }
    if (!value) return VRS_ERR_INVALID_PARAM;
    char *s = utf8_from_bstr((const uint16_t *)value);
    if (!s) return VRS_ERR_FATAL;
    /* Another source video has not been scanned. */
    if (param == VRS_PARAM_VIDEO_ORIGIN && (!ctx->strings[param] || strcmp(ctx->strings[param], s) != 0)) ctx->analyzed = 0;
    free(ctx->strings[param]);
    ctx->strings[param] = s;
    return VRS_ERR_NO_ERROR;
}

int vrs_coreclass_perform(void *context, vrs_progress progress, uint64_t user, void **rotations)
{
    vrs_context *ctx = context;
    if (!ctx || ctx->base.is_data || !rotations) return VRS_ERR_INVALID_PARAM;
    *rotations = NULL;
    const char *source = ctx->strings[VRS_PARAM_VIDEO_ORIGIN], *output = ctx->strings[VRS_PARAM_OUTPUT_FILENAME];
    FILE *in = source ? fopen(source, "rb") : NULL;
    if (!in) return VRS_ERR_INVALID_PARAM;
    fseek(in, 0, SEEK_END);
    long size = ftell(in), done = 0;
    fseek(in, 0, SEEK_SET);

    FILE *out = NULL;
    char *output_path = NULL;
    if (output) {
        const char *slash = strrchr(source, '/'), *dot = strrchr(source, '.');
        const char *extension = dot && (!slash || dot > slash) ? dot : "";
        output_path = malloc(strlen(output) + strlen(extension) + 1);
        if (!output_path) { fclose(in); return VRS_ERR_FATAL; }
        strcat(strcpy(output_path, output), extension);
        FILE *existing = fopen(output_path, "rb");
        if (existing) { fclose(existing); fclose(in); free(output_path); return VRS_ERR_FILE_EXISTS; }
        out = fopen(output_path, "wb");
        if (!out) { fclose(in); free(output_path); return VRS_ERR_DIR_NOT_FOUND; }
    }

    int status = VRS_ERR_NO_ERROR;
    char buffer[65536];
    for (uint32_t step = 0; step <= VRS_STEPS && status == VRS_ERR_NO_ERROR; step++) {
        long until = (long)((double)size * step / VRS_STEPS);
        while (out && done < until) {
            size_t n = fread(buffer, 1, until - done < (long)sizeof buffer ? (size_t)(until - done) : sizeof buffer, in);
            if (n == 0 || fwrite(buffer, 1, n, out) != n) { status = VRS_ERR_FATAL; break; }
            done += (long)n;
        }
        /* A callback that returns non-zero aborts the run. */
        if (status == VRS_ERR_NO_ERROR && progress && progress(user, step, VRS_STEPS) != 0) status = VRS_ERR_FATAL;
    }
    fclose(in);
    if (out && fclose(out) != 0) status = VRS_ERR_FATAL;
    if (status != VRS_ERR_NO_ERROR && output_path) remove(output_path);
    free(output_path);
    if (status != VRS_ERR_NO_ERROR) return status;

    vrs_data *data = new_object(sizeof(vrs_data), 1);
    if (!data) return VRS_ERR_FATAL;
    data->frames = VRS_STEPS;
    ctx->analyzed = 1;
    *rotations = data;
    return VRS_ERR_NO_ERROR;
}

int vrs_coreclass_hasAnalyzedData(void *context)
{
    vrs_context *ctx = context;
    if (!ctx || ctx->base.is_data) return VRS_ERR_INVALID_PARAM;
    return ctx->analyzed ? VRS_ERR_NO_ERROR : VRS_ERR_ANALYZED_DATA_MISSED;
}
