/* Stand-in for the Windows CE device: CaptureAPI.dll. Writes a 24-bit BMP of the stand-in screen,
 * where each visible window is drawn in a colour of its class. */
#include "device.h"

int screen_pixel(int x, int y);     /* windows.c: 0xRRGGBB of the stand-in screen */

static void put16(FILE *f, uint16_t v) { fputc(v & 0xFF, f); fputc(v >> 8, f); }
static void put32(FILE *f, uint32_t v) { put16(f, v & 0xFFFF); put16(f, v >> 16); }

EXPORT int CaptureScreen(const uint16_t *fileName, const RECT *rect, int remote, uint16_t *message, int messageLength)
{
    RECT r = *rect;
    if (r.left == 0 && r.top == 0 && r.right == 0 && r.bottom == 0) { r.right = 240; r.bottom = 320; }
    if (r.left < 0 || r.top < 0 || r.right > 240 || r.bottom > 320 || r.right <= r.left || r.bottom <= r.top) {
        copy_u16(message, messageLength, "invalid capture rectangle");
        return ERROR_INVALID_PARAMETER;
    }
    char *u = u16_to_u8(fileName), *p = device_path(u);
    FILE *f = fopen(p, "wb");
    free(u); free(p);
    if (!f) {
        copy_u16(message, messageLength, strerror(errno));
        return ERROR_PATH_NOT_FOUND;
    }
    int w = r.right - r.left, h = r.bottom - r.top, row = (w * 3 + 3) & ~3;
    fputc('B', f); fputc('M', f);
    put32(f, 54 + row * h); put32(f, 0); put32(f, 54);
    put32(f, 40); put32(f, w); put32(f, h); put16(f, 1); put16(f, 24);
    put32(f, 0); put32(f, row * h); put32(f, 2835); put32(f, 2835); put32(f, 0); put32(f, 0);
    for (int y = r.bottom - 1; y >= r.top; y--) {
        for (int x = r.left; x < r.right; x++) {
            int c = screen_pixel(x, y);
            fputc(c & 0xFF, f); fputc((c >> 8) & 0xFF, f); fputc((c >> 16) & 0xFF, f);
        }
        for (int pad = w * 3; pad < row; pad++) fputc(0, f);
    }
    fclose(f);
    return 0;
}
