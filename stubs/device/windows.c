/* Stand-in for the Windows CE device: its windows (for the MobilityToolKit and the Datk stand-in),
 * the foreground window that takes keys, mouse clicks, lucy_ce.dll and datk_ext.dll, and the setup
 * calls (StandIn_*) that tests use to place windows and read back what they recorded. Three kinds:
 * HTML views (DISPLAYCLASS), virtual list views (VirtualListView), list views (SysListView32). */
#include "device.h"
#include <pthread.h>
#include <strings.h>

enum { GENERIC, HTML, VLIST, LIST };
enum { VIEWPORT_X = 1, VIEWPORT_Y, ITEMS_PER_PAGE, COLUMNS, PAGE_DOWN_ITEM, FOCUS, ITEM_HEIGHT, PRESSED,
    HTML_FOCUS, FRAME_FOCUS, VISIBLE, FOREGROUND };

typedef struct { char *text, *label; int child; } item;
typedef struct {
    int used, kind, parent, style, visible;
    char cls[64];
    RECT r;
    uint16_t *strings[3];               /* HTML: focusable collection, frames, html */
    int values[16];
    item *items;
    int count, top;                     /* lists: first item of the page or first shown row */
} window;

#define MAX_WINDOWS 256
#define HWND_BASE 0x10000
static window wins[MAX_WINDOWS];
static int foreground;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static window *get(intptr_t h)
{
    int i = (int)h - HWND_BASE;
    return (i >= 0 && i < MAX_WINDOWS && wins[i].used) ? &wins[i] : NULL;
}

EXPORT intptr_t StandIn_CreateWindow(const char *cls, intptr_t parent, int style, int l, int t, int r, int b, int visible)
{
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < MAX_WINDOWS && wins[i].used) i++;
    if (i == MAX_WINDOWS) { pthread_mutex_unlock(&lock); return 0; }
    window *w = &wins[i];
    memset(w, 0, sizeof *w);
    w->used = 1;
    snprintf(w->cls, sizeof w->cls, "%s", cls);
    w->kind = !strcmp(cls, "DISPLAYCLASS") ? HTML : !strcmp(cls, "VirtualListView") ? VLIST : !strcmp(cls, "SysListView32") ? LIST : GENERIC;
    w->parent = (int)parent;
    w->style = style;
    w->r = (RECT){ l, t, r, b };
    w->visible = visible;
    w->values[COLUMNS] = 1;
    w->values[ITEM_HEIGHT] = 20;
    w->values[PRESSED] = w->values[HTML_FOCUS] = w->values[FRAME_FOCUS] = -1;
    if (visible && w->kind != GENERIC) foreground = HWND_BASE + i;
    pthread_mutex_unlock(&lock);
    return HWND_BASE + i;
}

EXPORT void StandIn_DestroyWindows(void)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_WINDOWS; i++) {
        for (int j = 0; j < 3; j++) free(wins[i].strings[j]);
        for (int j = 0; j < wins[i].count; j++) { free(wins[i].items[j].text); free(wins[i].items[j].label); }
        free(wins[i].items);
        memset(&wins[i], 0, sizeof wins[i]);
    }
    foreground = 0;
    pthread_mutex_unlock(&lock);
}

EXPORT int StandIn_SetText(intptr_t h, int which, const uint16_t *text)
{
    window *w = get(h);
    if (!w || w->kind != HTML || which < 0 || which > 2) return 0;
    free(w->strings[which]);
    size_t n = text ? u16_len(text) : 0;
    w->strings[which] = text ? malloc((n + 1) * 2) : NULL;
    if (text) memcpy(w->strings[which], text, (n + 1) * 2);
    return 1;
}

EXPORT int StandIn_SetValue(intptr_t h, int which, int value)
{
    if (h == 0) {
        if (which < 0 || which >= 32) return 0;
        device_values[which] = value;
        return 1;
    }
    window *w = get(h);
    if (!w || which <= 0 || which > FOREGROUND) return 0;
    if (which == VISIBLE) w->visible = value;
    else if (which == FOREGROUND) foreground = value ? (int)h : 0;
    else w->values[which] = value;
    if (which == FOCUS && w->values[ITEMS_PER_PAGE] > 0 && value >= 0) {
        int real = w->values[ITEMS_PER_PAGE] - w->values[PAGE_DOWN_ITEM];
        w->top = value / real * real;
    }
    return 1;
}

EXPORT int StandIn_GetValue(intptr_t h, int which)
{
    if (h == 0) return (which >= 0 && which < 32) ? device_values[which] : 0;
    window *w = get(h);
    if (!w || which <= 0 || which > FOREGROUND) return 0;
    return which == VISIBLE ? w->visible : which == FOREGROUND ? foreground == (int)h : w->values[which];
}

EXPORT int StandIn_AddItem(intptr_t h, const char *text, const char *label, intptr_t child)
{
    window *w = get(h);
    if (!w || (w->kind != VLIST && w->kind != LIST)) return 0;
    w->items = realloc(w->items, sizeof(item) * (w->count + 1));
    w->items[w->count++] = (item){ strdup(text ? text : ""), strdup(label ? label : ""), (int)child };
    return 1;
}

/* --- window queries --- */
EXPORT int GetClassName(intptr_t h, char *buffer, int size)
{
    window *w = get(h);
    if (!w) return 0;
    copy_u8(buffer, size, w->cls);
    return (int)strlen(buffer);
}

EXPORT intptr_t GetParent(intptr_t h)
{
    window *w = get(h);
    return w ? w->parent : 0;
}

EXPORT int GetWindowLong(intptr_t h, int index)
{
    window *w = get(h);
    return (w && index == -16) ? w->style : 0;
}

/* The first visible window of the class. */
EXPORT intptr_t FindWindow(const char *cls, const char *name)
{
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (wins[i].used && wins[i].visible && cls && !strcmp(wins[i].cls, cls)) return HWND_BASE + i;
    return 0;
}

/* --- HTML view --- */
/* Number of element children of the first element named parent (or of every element named parent
 * together when all is set). */
static int count_children(const uint16_t *xml16, const char *parent, int all)
{
    char *xml = xml16 ? u16_to_u8(xml16) : strdup(""), *p = xml;
    int depth = -1, count = 0;
    size_t n = strlen(parent);
    while ((p = strchr(p, '<'))) {
        if (p[1] == '?' || p[1] == '!') { p++; continue; }
        int closing = p[1] == '/';
        char *end = strchr(p, '>');
        if (!end) break;
        int selfClosing = end[-1] == '/';
        if (closing) { if (depth > 0) depth--; else if (depth == 0) depth = -1; }
        else if (depth < 0) {
            if (!strncmp(p + 1, parent, n) && strchr(" />\t\r\n", p[1 + n]) && !selfClosing) depth = 0;
        } else {
            if (depth == 0) count++;
            if (!selfClosing) depth++;
        }
        if (depth < 0 && closing && !all && count) break;
        p = end + 1;
    }
    free(xml);
    return count;
}

static int html_message(window *w, int msg, intptr_t lParam)
{
    switch (msg - 0x400) {
    case 501: case 503: case 505: {
        uint16_t *s = w->strings[msg - 0x400 == 501 ? 0 : msg - 0x400 == 503 ? 2 : 1];
        return s ? (int)u16_len(s) + 1 : 0;
    }
    case 502:
        if (!lParam) return 0;
        ((int32_t *)lParam)[0] = w->values[VIEWPORT_X];
        ((int32_t *)lParam)[1] = w->values[VIEWPORT_Y];
        return 1;
    case 504: {
        int index = (int)lParam;
        if (index < 0 || index >= count_children(w->strings[0], "focusable", 0)) return 0;
        w->values[HTML_FOCUS] = index;
        return 1;
    }
    case 506: {
        int index = (int)lParam;
        if (index < 0 || index >= count_children(w->strings[1], "frames", 1)) return 0;
        w->values[FRAME_FOCUS] = index;
        return 1;
    }
    }
    return 0;
}

/* datk_ext.dll: the same messages across processes; text is copied into the caller's buffer. */
EXPORT int RemoteSendMessageW(intptr_t h, uint32_t msg, int32_t wParam, void *lParam, uint32_t wParamSize,
    uint32_t lParamSize, int32_t *result)
{
    pthread_mutex_lock(&lock);
    window *w = get(h);
    int ok = 0;
    if (w && w->kind == HTML) {
        int m = (int)msg - 0x400;
        if (m == 501 || m == 503 || m == 505) {
            uint16_t *s = w->strings[m == 501 ? 0 : m == 503 ? 2 : 1];
            size_t n = s ? u16_len(s) + 1 : 0, room = lParamSize / 2;
            if (n > room) n = room;
            if (lParam && n) memcpy(lParam, s, n * sizeof(uint16_t));
            *result = (int32_t)n;
            ok = s != NULL;
        } else {
            *result = html_message(w, (int)msg, (intptr_t)lParam);
            ok = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* --- lists --- */
static int page_size(window *w)
{
    return w->values[ITEMS_PER_PAGE] > 0 ? w->values[ITEMS_PER_PAGE] - w->values[PAGE_DOWN_ITEM] : w->count;
}

static void next_page(window *w)
{
    int real = page_size(w);
    if (w->values[ITEMS_PER_PAGE] <= 0 || w->top + real >= w->count) return;
    w->top += real;
    w->values[FOCUS] = w->top;
}

static void vlist_key(window *w, int vk)
{
    int *f = &w->values[FOCUS], columns = w->values[COLUMNS] > 0 ? w->values[COLUMNS] : 1;
    int real = page_size(w), end = w->top + real < w->count ? w->top + real : w->count;
    int position = *f - w->top;
    switch (vk) {
    case 0x26: if (*f >= 0 && *f - columns >= w->top) *f -= columns; break;                    /* up */
    case 0x28: if (*f >= 0 && *f + columns < end) *f += columns; break;                         /* down */
    case 0x25: if (*f > w->top && position % columns > 0) (*f)--; break;                        /* left */
    case 0x27: if (*f >= 0 && position % columns < columns - 1 && *f + 1 < end) (*f)++; break;  /* right */
    case 0x0D: if (*f == -1) next_page(w); else w->values[PRESSED] = *f; break;                 /* enter */
    case 0x70: next_page(w); break;                                                             /* left soft key */
    case 0x1B:                                                                                  /* back */
        if (w->values[ITEMS_PER_PAGE] > 0 && w->top > 0) { w->top -= real; *f = w->top; }
        break;
    default:
        if (vk >= '0' && vk <= '9' && w->values[PAGE_DOWN_ITEM] && w->values[ITEMS_PER_PAGE] > 0
            && vk - '0' == w->values[ITEMS_PER_PAGE] % 10)
            next_page(w);
    }
}

static void list_key(window *w, int vk)
{
    int *f = &w->values[FOCUS];
    if (vk == 0x26 && *f > 0) (*f)--;
    else if (vk == 0x28 && *f + 1 < w->count) (*f)++;
    else if (vk == 0x0D && *f >= 0) w->values[PRESSED] = *f;
}

/* An item's rectangle in screen coordinates. */
static RECT item_rect(window *w, int i)
{
    int height = w->values[ITEM_HEIGHT], top = w->r.top + (i - w->top) * height;
    return (RECT){ w->r.left, top, w->r.right, top + height };
}

static int list_message(window *w, int msg, int wParam, intptr_t lParam)
{
    switch (msg) {
    case 0x1004: return w->count;                                       /* LVM_GETITEMCOUNT */
    case 0x100C: return w->values[FOCUS];                               /* LVM_GETNEXTITEM */
    case 0x100E:                                                        /* LVM_GETITEMRECT */
        if (w->kind != LIST || wParam < 0 || wParam >= w->count || !lParam) return 0;
        *(RECT *)lParam = item_rect(w, wParam);
        return 1;
    case 0x1013: {                                                      /* LVM_ENSUREVISIBLE */
        int rows = (w->r.bottom - w->r.top) / w->values[ITEM_HEIGHT];
        if (wParam < 0 || wParam >= w->count) return 0;
        if (wParam < w->top) w->top = wParam;
        else if (rows > 0 && wParam >= w->top + rows) w->top = wParam - rows + 1;
        return 1;
    }
    case 0x1053: {                                                      /* LVM_FINDITEMW: exact text */
        char *text = lParam ? u16_to_u8((const uint16_t *)lParam) : strdup("");
        int found = -1;
        for (int i = 0; i < w->count && found < 0; i++)
            if (!strcmp(w->items[i].text, text)) found = i;
        free(text);
        return found;
    }
    case 0x400 + 15: return w->values[ITEMS_PER_PAGE];                  /* VLVM_GETPAGEITEMCOUNT */
    case 0x400 + 16: return w->values[COLUMNS];                         /* VLVM_GETPAGECOLUMNCOUNT */
    case 0x400 + 17: return w->values[PAGE_DOWN_ITEM];                  /* VLVM_ISPAGEDOWNITEMDESIRED */
    }
    return 0;
}

EXPORT intptr_t SendMessage(intptr_t h, int msg, int wParam, intptr_t lParam)
{
    pthread_mutex_lock(&lock);
    window *w = get(h);
    int r = 0;
    if (w && w->kind == HTML) r = html_message(w, msg, msg == 0x400 + 502 ? lParam : (int)lParam);
    else if (w && (w->kind == VLIST || w->kind == LIST)) r = list_message(w, msg, wParam, msg == 0x100E || msg == 0x1053 ? lParam : (int)lParam);
    pthread_mutex_unlock(&lock);
    return r;
}

/* --- input: keys go to the foreground window, clicks to the window under the point --- */
EXPORT void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, intptr_t extra)
{
    if (flags & 0x2) return;                                            /* key up */
    pthread_mutex_lock(&lock);
    window *w = get(foreground);
    if (w && w->kind == VLIST) vlist_key(w, vk);
    else if (w && w->kind == LIST) list_key(w, vk);
    pthread_mutex_unlock(&lock);
}

static int contains(RECT r, int x, int y) { return x >= r.left && x < r.right && y >= r.top && y < r.bottom; }

EXPORT void mouse_event(uint32_t flags, int x, int y, uint32_t data, intptr_t extra)
{
    if (!(flags & 0x2)) return;                                         /* acts on the button going down */
    pthread_mutex_lock(&lock);
    window *hit = NULL;
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (wins[i].used && wins[i].visible && contains(wins[i].r, x, y)) hit = &wins[i];
    if (hit && hit->kind == LIST) {
        int height = hit->values[ITEM_HEIGHT], i = hit->top + (y - hit->r.top) / height;
        if (i < hit->count) {
            hit->values[FOCUS] = i;
            window *child = get(hit->items[i].child);
            if (child && contains(child->r, x, y)) child->visible = 1;
        }
    }
    pthread_mutex_unlock(&lock);
}

/* --- lucy_ce.dll over the virtual list views --- */
static window *vlist_named(const char *name)
{
    window *w = get(foreground);
    if (!name && w && w->kind == VLIST) return w;
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (wins[i].used && wins[i].kind == VLIST && wins[i].visible && !name) return &wins[i];
    return NULL;
}

EXPORT int32_t GetVirtualListViewLength(const char *name)
{
    window *w = vlist_named(name);
    return w ? w->count : -1;
}

EXPORT int32_t GetCurrentVirtualListViewIndex(const char *name)
{
    window *w = vlist_named(name);
    return w ? w->values[FOCUS] : -1;
}

EXPORT int GetVirtualListViewStringByIndex(const char *name, uint32_t row, char *buffer, uint32_t size, int label)
{
    window *w = vlist_named(name);
    if (!w || row >= (uint32_t)w->count) return 0;
    copy_u8(buffer, (int)size, label ? w->items[row].label : w->items[row].text);
    return 1;
}

/* Searches the virtual list view under parent (or parent itself): exact (0) or substring (1). */
EXPORT int FindVirtualListViewItemByStringHwnd(intptr_t parent, const char *text, int compare, int label)
{
    for (int i = 0; i < MAX_WINDOWS; i++) {
        window *w = &wins[i];
        if (!w->used || w->kind != VLIST || (w->parent != (int)parent && HWND_BASE + i != (int)parent)) continue;
        for (int j = 0; j < w->count; j++) {
            const char *s = label ? w->items[j].label : w->items[j].text;
            if (compare ? strstr(s, text) != NULL : strcmp(s, text) == 0) return j;
        }
    }
    return -1;
}

/* --- the screen, for CaptureScreen: white, each visible window in a colour of its class --- */
int screen_pixel(int x, int y)
{
    int colour = 0xFFFFFF;
    for (int i = 0; i < MAX_WINDOWS; i++)
        if (wins[i].used && wins[i].visible && contains(wins[i].r, x, y)) {
            unsigned hash = 5381;
            for (const char *c = wins[i].cls; *c; c++) hash = hash * 33 + (unsigned char)*c;
            colour = (int)(hash & 0x7F7F7F) + 0x404040;
        }
    return colour;
}
