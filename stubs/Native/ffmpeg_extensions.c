/* Stand-in for the native video codec library "ffmpeg_extensions" (ImageDistribution/FFmpeg.cs):
 * the same entry points, but the "encoded" packet is the frame itself, run-length coded:
 * u32 width, u32 height (little endian), then runs of (u8 count 1..255, 4 bytes RGBA pixel).
 * The decoder turns such a packet back into RGBA pixels and copies them into a texture buffer. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint8_t *buf; int size, cap; } coder_t;

static void put(coder_t *c, const uint8_t *b, int n)
{
    if (c->size + n > c->cap) {
        int cap = c->cap ? c->cap : 1024;
        while (cap < c->size + n) cap *= 2;
        uint8_t *nb = realloc(c->buf, cap);
        if (!nb) return;
        c->buf = nb;
        c->cap = cap;
    }
    memcpy(c->buf + c->size, b, n);
    c->size += n;
}

void *CreateEncoder(void) { return calloc(1, sizeof(coder_t)); }
void *CreateDecoder(void) { return calloc(1, sizeof(coder_t)); }

void DeleteEncoder(void *encoder)
{
    coder_t *c = encoder;
    if (c) { free(c->buf); free(c); }
}

void *DeleteDecoder(void *decoder)
{
    DeleteEncoder(decoder);
    return NULL;
}

/* bitrate, framerate and the GOP settings do not change a lossless run-length packet */
void Encode(void *encoder, int bitrate, int framerate, int gop_size, int gop_bframe, int width, int height, const uint8_t *data)
{
    coder_t *c = encoder;
    if (!c || !data || width <= 0 || height <= 0) return;
    c->size = 0;
    uint8_t head[8];
    for (int i = 0; i < 4; i++) { head[i] = (uint8_t)(width >> (8 * i)); head[4 + i] = (uint8_t)(height >> (8 * i)); }
    put(c, head, 8);
    long n = (long)width * height;
    for (long i = 0; i < n;) {
        uint8_t run = 1;
        while (i + run < n && run < 255 && memcmp(data + 4 * i, data + 4 * (i + run), 4) == 0) run++;
        put(c, &run, 1);
        put(c, data + 4 * i, 4);
        i += run;
    }
}

const uint8_t *GetEncodedBytes(void *encoder) { return encoder ? ((coder_t *)encoder)->buf : NULL; }
int GetEncodedSize(void *encoder) { return encoder ? ((coder_t *)encoder)->size : 0; }

/* A packet whose size does not match width x height, or that runs short, leaves the last picture. */
void Decode(void *decoder, const uint8_t *data, int size, int width, int height)
{
    coder_t *c = decoder;
    if (!c || !data || size < 8) return;
    int w = data[0] | data[1] << 8 | data[2] << 16 | data[3] << 24;
    int h = data[4] | data[5] << 8 | data[6] << 16 | data[7] << 24;
    if (w != width || h != height || w <= 0 || h <= 0) return;
    long n = (long)w * h, got = 0;
    uint8_t *px = malloc(4 * n);
    if (!px) return;
    for (int at = 8; at + 5 <= size && got < n; at += 5) {
        for (int r = 0; r < data[at] && got < n; r++, got++) memcpy(px + 4 * got, data + at + 1, 4);
    }
    if (got != n) { free(px); return; }
    free(c->buf);
    c->buf = px;
    c->size = c->cap = (int)(4 * n);
}

void UpdateTexture2D(void *decoder, uint8_t *pixel, int width, int height)
{
    coder_t *c = decoder;
    long n = 4L * width * height;
    if (!c || !pixel || !c->buf || n != c->size) return;
    memcpy(pixel, c->buf, n);
}

int GetDecodedSize(void *decoder) { return decoder ? ((coder_t *)decoder)->size : 0; }
