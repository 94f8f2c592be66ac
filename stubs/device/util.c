/* Stand-in for the Windows CE device: text conversions and device paths. */
#include "device.h"
#include <sys/stat.h>

size_t u16_len(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

/* UTF-16 (as Mono passes CharSet.Unicode strings) to a new UTF-8 string. */
char *u16_to_u8(const uint16_t *s)
{
    size_t n = s ? u16_len(s) : 0, o = 0;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

/* UTF-8 to a new terminated UTF-16 string; length gets the count of UTF-16 units. */
uint16_t *u8_to_u16(const char *s, size_t *length)
{
    const unsigned char *p = (const unsigned char *)(s ? s : "");
    size_t n = strlen((const char *)p), o = 0;
    uint16_t *out = malloc((n + 1) * sizeof(uint16_t));
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- > 0 && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; out[o++] = 0xD800 + (c >> 10); out[o++] = 0xDC00 + (c & 0x3FF); }
        else out[o++] = (uint16_t)c;
    }
    out[o] = 0;
    if (length) *length = o;
    return out;
}

/* A device path uses backslashes; the device's root is the host's root, as under MONO_IOMAP. */
char *device_path(const char *path)
{
    char *p = strdup(path ? path : "");
    for (char *c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

/* mkdir -p of a host path; 1 on success. */
int make_dirs(const char *hostPath)
{
    char *p = strdup(hostPath);
    size_t n = strlen(p);
    while (n > 1 && p[n - 1] == '/') p[--n] = 0;
    for (char *c = p + 1; *c; c++) {
        if (*c != '/') continue;
        *c = 0;
        mkdir(p, 0777);
        *c = '/';
    }
    int ok = mkdir(p, 0777) == 0 || errno == EEXIST;
    struct stat st;
    ok = ok && stat(p, &st) == 0 && S_ISDIR(st.st_mode);
    free(p);
    return ok;
}

/* Copies UTF-8 text into a caller's buffer of size bytes, cut to fit. */
void copy_u8(char *buffer, int size, const char *text)
{
    if (!buffer || size <= 0) return;
    snprintf(buffer, (size_t)size, "%s", text);
}

/* Copies UTF-8 text as UTF-16 into a caller's buffer of size units; returns the units written. */
int copy_u16(uint16_t *buffer, int size, const char *text)
{
    size_t n;
    uint16_t *w = u8_to_u16(text, &n);
    if (size <= 0) { free(w); return 0; }
    if (n > (size_t)size - 1) n = (size_t)size - 1;
    memcpy(buffer, w, n * sizeof(uint16_t));
    buffer[n] = 0;
    free(w);
    return (int)n;
}
