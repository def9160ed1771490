/* Stand-in for the native crypt library "VroidSdkCrypt" (Caldatra/VroidSdk/Native/WindowsCryptPlugin.cs):
 * AES (128/192/256-bit key, FIPS-197) in CBC mode with PKCS#7 padding, 16-byte IV.
 * Encrypt returns the bytes written, or -1 for a bad key or IV size, -2 when dst is too small.
 * Decrypt returns 0 and the bytes written through pDstWrittenSizeInBytes, or -1 for a bad key or
 * IV size, -2 when dst is too small, -3 when src is not whole blocks or its padding is wrong. */
#include <stdint.h>
#include <string.h>

static uint8_t sbox[256], inv_sbox[256];

static uint8_t xtime(uint8_t x) { return (uint8_t)((x << 1) ^ ((x >> 7) * 0x1b)); }

static uint8_t mul(uint8_t a, uint8_t b)
{
    uint8_t r = 0;
    while (b) { if (b & 1) r ^= a; a = xtime(a); b >>= 1; }
    return r;
}

static uint8_t rotl8(uint8_t x, int s) { return (uint8_t)((x << s) | (x >> (8 - s))); }

static void init_tables(void)
{
    if (sbox[0]) return;
    uint8_t exp[256], log[256];
    uint8_t p = 1;
    for (int i = 0; i < 255; i++) { exp[i] = p; log[p] = (uint8_t)i; p ^= xtime(p); }
    for (int i = 0; i < 256; i++) {
        uint8_t inv = i ? exp[(255 - log[i]) % 255] : 0;
        uint8_t s = inv ^ rotl8(inv, 1) ^ rotl8(inv, 2) ^ rotl8(inv, 3) ^ rotl8(inv, 4) ^ 0x63;
        sbox[i] = s;
        inv_sbox[s] = (uint8_t)i;
    }
}

/* round keys as bytes; returns the number of rounds, or 0 for a bad key size */
static int expand_key(const uint8_t *key, int len, uint8_t *rk)
{
    if (len != 16 && len != 24 && len != 32) return 0;
    int nk = len / 4, nr = nk + 6;
    uint8_t rcon = 1;
    memcpy(rk, key, len);
    for (int i = nk; i < 4 * (nr + 1); i++) {
        uint8_t t[4];
        memcpy(t, rk + 4 * (i - 1), 4);
        if (i % nk == 0) {
            uint8_t t0 = t[0];
            t[0] = sbox[t[1]] ^ rcon; t[1] = sbox[t[2]]; t[2] = sbox[t[3]]; t[3] = sbox[t0];
            rcon = xtime(rcon);
        } else if (nk > 6 && i % nk == 4) {
            for (int j = 0; j < 4; j++) t[j] = sbox[t[j]];
        }
        for (int j = 0; j < 4; j++) rk[4 * i + j] = rk[4 * (i - nk) + j] ^ t[j];
    }
    return nr;
}

static void encrypt_block(uint8_t *s, const uint8_t *rk, int nr)
{
    uint8_t t[16];
    for (int i = 0; i < 16; i++) s[i] ^= rk[i];
    for (int r = 1; r <= nr; r++) {
        for (int c = 0; c < 4; c++)
            for (int row = 0; row < 4; row++) t[4 * c + row] = sbox[s[4 * ((c + row) % 4) + row]];
        if (r < nr) {
            for (int c = 0; c < 4; c++) {
                uint8_t *a = t + 4 * c, a0 = a[0], a1 = a[1], a2 = a[2], a3 = a[3];
                s[4 * c] = xtime(a0) ^ mul(a1, 3) ^ a2 ^ a3;
                s[4 * c + 1] = a0 ^ xtime(a1) ^ mul(a2, 3) ^ a3;
                s[4 * c + 2] = a0 ^ a1 ^ xtime(a2) ^ mul(a3, 3);
                s[4 * c + 3] = mul(a0, 3) ^ a1 ^ a2 ^ xtime(a3);
            }
        } else {
            memcpy(s, t, 16);
        }
        for (int i = 0; i < 16; i++) s[i] ^= rk[16 * r + i];
    }
}

static void decrypt_block(uint8_t *s, const uint8_t *rk, int nr)
{
    uint8_t t[16];
    for (int i = 0; i < 16; i++) s[i] ^= rk[16 * nr + i];
    for (int r = nr - 1; r >= 0; r--) {
        for (int c = 0; c < 4; c++)
            for (int row = 0; row < 4; row++) t[4 * ((c + row) % 4) + row] = inv_sbox[s[4 * c + row]];
        for (int i = 0; i < 16; i++) s[i] = t[i] ^ rk[16 * r + i];
        if (r > 0) {
            for (int c = 0; c < 4; c++) {
                uint8_t *a = s + 4 * c, a0 = a[0], a1 = a[1], a2 = a[2], a3 = a[3];
                a[0] = mul(a0, 14) ^ mul(a1, 11) ^ mul(a2, 13) ^ mul(a3, 9);
                a[1] = mul(a0, 9) ^ mul(a1, 14) ^ mul(a2, 11) ^ mul(a3, 13);
                a[2] = mul(a0, 13) ^ mul(a1, 9) ^ mul(a2, 14) ^ mul(a3, 11);
                a[3] = mul(a0, 11) ^ mul(a1, 13) ^ mul(a2, 9) ^ mul(a3, 14);
            }
        }
    }
}

int Encrypt(uint8_t *dst, int dstSizeInBytes, const uint8_t *src, int srcSizeInBytes,
            const uint8_t *key, int keySizeInBytes, const uint8_t *iv, int ivSizeInBytes)
{
    uint8_t rk[240], chain[16];
    init_tables();
    int nr = expand_key(key, keySizeInBytes, rk);
    if (!nr || ivSizeInBytes != 16 || srcSizeInBytes < 0) return -1;
    int out = (srcSizeInBytes / 16 + 1) * 16;
    if (dstSizeInBytes < out) return -2;
    memcpy(chain, iv, 16);
    for (int at = 0; at < out; at += 16) {
        uint8_t block[16];
        int n = srcSizeInBytes - at;
        if (n >= 16) memcpy(block, src + at, 16);
        else { if (n > 0) memcpy(block, src + at, n); else n = 0; memset(block + n, 16 - n, 16 - n); }
        for (int i = 0; i < 16; i++) block[i] ^= chain[i];
        encrypt_block(block, rk, nr);
        memcpy(dst + at, block, 16);
        memcpy(chain, block, 16);
    }
    return out;
}

int Decrypt(uint8_t *dst, int dstSizeInBytes, int *pDstWrittenSizeInBytes, const uint8_t *src, int srcSizeInBytes,
            const uint8_t *key, int keySizeInBytes, const uint8_t *iv, int ivSizeInBytes)
{
    uint8_t rk[240], chain[16], block[16], last[16];
    *pDstWrittenSizeInBytes = 0;
    init_tables();
    int nr = expand_key(key, keySizeInBytes, rk);
    if (!nr || ivSizeInBytes != 16) return -1;
    if (srcSizeInBytes <= 0 || srcSizeInBytes % 16) return -3;
    memcpy(chain, iv, 16);
    int written = 0;
    for (int at = 0; at < srcSizeInBytes; at += 16) {
        memcpy(block, src + at, 16);
        decrypt_block(block, rk, nr);
        for (int i = 0; i < 16; i++) block[i] ^= chain[i];
        memcpy(chain, src + at, 16);
        if (at + 16 < srcSizeInBytes) {
            if (written + 16 > dstSizeInBytes) return -2;
            memcpy(dst + written, block, 16);
            written += 16;
        } else {
            memcpy(last, block, 16);
        }
    }
    int pad = last[15];
    if (pad < 1 || pad > 16) return -3;
    for (int i = 16 - pad; i < 16; i++) if (last[i] != pad) return -3;
    if (written + 16 - pad > dstSizeInBytes) return -2;
    memcpy(dst + written, last, 16 - pad);
    *pDstWrittenSizeInBytes = written + 16 - pad;
    return 0;
}
