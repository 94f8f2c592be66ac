/* Stand-in for the Windows CE device: the registry (coredll Reg*, the qa.dll registry helpers and
 * RegisterAppToLaunchAtBoot), one in-memory tree under the four predefined roots. */
#include "device.h"
#include <pthread.h>
#include <strings.h>

#define REG_SZ 1
#define REG_DWORD 4

typedef struct value { char *name; uint32_t type, size; unsigned char *data; struct value *next; } value;
typedef struct key { char *name; struct key *parent, *children, *next; value *values; int deleted; } key;

static key roots[4];
static key *handles[1024];          /* open keys; handle = index + 0x1000 */
static struct { key *node; key *at; int used; } searches[256];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static key *from_handle(uint32_t h)
{
    if (h >= 0x80000000u && h <= 0x80000003u) return &roots[h - 0x80000000u];
    if (h >= 0x1000 && h < 0x1000 + 1024 && handles[h - 0x1000] && !handles[h - 0x1000]->deleted)
        return handles[h - 0x1000];
    return NULL;
}

static key *child(key *k, const char *name, size_t len, int create)
{
    for (key *c = k->children; c; c = c->next)
        if (strlen(c->name) == len && strncasecmp(c->name, name, len) == 0) return c;
    if (!create) return NULL;
    key *c = calloc(1, sizeof(key));
    c->name = strndup(name, len);
    c->parent = k;
    key **link = &k->children;
    while (*link) link = &(*link)->next;
    *link = c;
    return c;
}

/* Walks a backslash-separated path; create makes the missing keys, and sets *created when any was. */
static key *walk(key *k, const char *path, int create, int *created)
{
    const char *p = path ? path : "";
    while (k && *p) {
        const char *end = strchr(p, '\\');
        size_t len = end ? (size_t)(end - p) : strlen(p);
        if (len) {
            key *found = child(k, p, len, 0);
            if (!found && create) {
                found = child(k, p, len, 1);
                if (created) *created = 1;
            }
            k = found;
        }
        p += len + (end ? 1 : 0);
    }
    return k;
}

static value *find_value(key *k, const char *name)
{
    for (value *v = k->values; v; v = v->next)
        if (strcasecmp(v->name, name ? name : "") == 0) return v;
    return NULL;
}

static uint32_t new_handle(key *k)
{
    for (int i = 0; i < 1024; i++)
        if (!handles[i]) { handles[i] = k; return 0x1000 + i; }
    return 0;
}

static void mark_deleted(key *k)
{
    k->deleted = 1;
    for (key *c = k->children; c; c = c->next) mark_deleted(c);
}

static int set_value(key *k, const char *name, uint32_t type, const void *data, uint32_t size)
{
    value *v = find_value(k, name);
    if (!v) {
        v = calloc(1, sizeof(value));
        v->name = strdup(name ? name : "");
        v->next = k->values;
        k->values = v;
    }
    free(v->data);
    v->data = malloc(size ? size : 1);
    if (size) memcpy(v->data, data, size);
    v->type = type;
    v->size = size;
    return ERROR_SUCCESS;
}

static int get_value(key *k, const char *name, uint32_t *type, void *data, uint32_t *size)
{
    value *v = find_value(k, name);
    if (!v) return ERROR_FILE_NOT_FOUND;
    if (type) *type = v->type;
    if (!size) return data ? ERROR_INVALID_PARAMETER : ERROR_SUCCESS;
    if (data && *size < v->size) { *size = v->size; return ERROR_MORE_DATA; }
    if (data) memcpy(data, v->data, v->size);
    *size = v->size;
    return ERROR_SUCCESS;
}

int registry_set(uint32_t root, const char *subKey, const char *name, uint32_t type, const void *data, uint32_t size)
{
    pthread_mutex_lock(&lock);
    key *k = walk(from_handle(root), subKey, 1, NULL);
    int r = k ? set_value(k, name, type, data, size) : ERROR_INVALID_HANDLE;
    pthread_mutex_unlock(&lock);
    return r;
}

int registry_get(uint32_t root, const char *subKey, const char *name, uint32_t *type, void *data, uint32_t *size)
{
    pthread_mutex_lock(&lock);
    key *k = walk(from_handle(root), subKey, 0, NULL);
    int r = k ? get_value(k, name, type, data, size) : ERROR_FILE_NOT_FOUND;
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegCreateKeyEx(uint32_t hKey, const char *subKey, uint32_t reserved, void *cls, uint32_t options,
    uint32_t sam, uint32_t security, uint32_t *result, uint32_t *disposition)
{
    pthread_mutex_lock(&lock);
    key *k = from_handle(hKey);
    int created = 0, r = ERROR_INVALID_HANDLE;
    if (k) {
        k = walk(k, subKey, 1, &created);
        *result = new_handle(k);
        if (disposition) *disposition = created ? 1 : 2;
        r = ERROR_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegOpenKeyEx(uint32_t hKey, const char *subKey, uint32_t options, uint32_t sam, uint32_t *result)
{
    pthread_mutex_lock(&lock);
    key *k = from_handle(hKey);
    int r = ERROR_INVALID_HANDLE;
    if (k) {
        k = walk(k, subKey, 0, NULL);
        r = k ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
        if (k) *result = new_handle(k);
    }
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegCloseKey(uint32_t hKey)
{
    pthread_mutex_lock(&lock);
    int r = ERROR_INVALID_HANDLE;
    if (hKey >= 0x80000000u && hKey <= 0x80000003u) r = ERROR_SUCCESS;
    else if (hKey >= 0x1000 && hKey < 0x1000 + 1024 && handles[hKey - 0x1000]) {
        handles[hKey - 0x1000] = NULL;
        r = ERROR_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegFlushKey(uint32_t hKey)
{
    return from_handle(hKey) ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}

/* Removes the key and its whole subtree; the nodes stay allocated so that stale handles fail safely. */
EXPORT int RegDeleteKey(uint32_t hKey, const char *subKey)
{
    pthread_mutex_lock(&lock);
    key *parent = from_handle(hKey);
    int r = ERROR_INVALID_HANDLE;
    if (parent) {
        key *k = walk(parent, subKey, 0, NULL);
        r = ERROR_FILE_NOT_FOUND;
        if (k && k->parent) {
            key **link = &k->parent->children;
            while (*link != k) link = &(*link)->next;
            *link = k->next;
            mark_deleted(k);
            r = ERROR_SUCCESS;
        }
    }
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegDeleteValue(uint32_t hKey, const char *name)
{
    pthread_mutex_lock(&lock);
    key *k = from_handle(hKey);
    int r = ERROR_INVALID_HANDLE;
    if (k) {
        r = ERROR_FILE_NOT_FOUND;
        for (value **link = &k->values; *link; link = &(*link)->next)
            if (strcasecmp((*link)->name, name ? name : "") == 0) {
                value *v = *link;
                *link = v->next;
                free(v->data); free(v->name); free(v);
                r = ERROR_SUCCESS;
                break;
            }
    }
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegSetValueEx(uint32_t hKey, const char *name, uint32_t reserved, uint32_t type, const void *data, uint32_t size)
{
    pthread_mutex_lock(&lock);
    key *k = from_handle(hKey);
    int r = k ? set_value(k, name, type, data, size) : ERROR_INVALID_HANDLE;
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegQueryValueEx(uint32_t hKey, const char *name, uint32_t *reserved, uint32_t *type, void *data, uint32_t *size)
{
    pthread_mutex_lock(&lock);
    key *k = from_handle(hKey);
    int r = k ? get_value(k, name, type, data, size) : ERROR_INVALID_HANDLE;
    pthread_mutex_unlock(&lock);
    return r;
}

/* qa.dll helpers: strings arrive as UTF-8 and are kept as REG_SZ in UTF-16 with its terminator. */
EXPORT int WriteRegString(uint32_t root, const char *subKey, const char *name, const char *data, int size)
{
    size_t n;
    uint16_t *w = u8_to_u16(data, &n);
    int r = registry_set(root, subKey, name, REG_SZ, w, (uint32_t)((n + 1) * 2));
    free(w);
    return r == ERROR_SUCCESS;
}

EXPORT int ReadRegString(uint32_t root, const char *subKey, const char *name, char *buffer, int size)
{
    uint32_t type, length = 0;
    if (registry_get(root, subKey, name, &type, NULL, &length) != ERROR_SUCCESS || type != REG_SZ) return 0;
    uint16_t *w = calloc(length / 2 + 1, sizeof(uint16_t));
    registry_get(root, subKey, name, &type, w, &length);
    char *text = u16_to_u8(w);
    int fits = (int)strlen(text) < size;
    if (fits) copy_u8(buffer, size, text);
    free(text); free(w);
    return fits;
}

EXPORT int WriteRegDword(uint32_t root, const char *subKey, const char *name, uint32_t *value)
{
    return registry_set(root, subKey, name, REG_DWORD, value, 4) == ERROR_SUCCESS;
}

EXPORT int ReadRegDword(uint32_t root, const char *subKey, const char *name, uint32_t *value)
{
    uint32_t type, size = 4, v;
    if (registry_get(root, subKey, name, &type, &v, &size) != ERROR_SUCCESS || type != REG_DWORD || size != 4) return 0;
    *value = v;
    return 1;
}

EXPORT int CreateRegKey(uint32_t root, const char *subKey)
{
    pthread_mutex_lock(&lock);
    key *k = walk(from_handle(root), subKey, 1, NULL);
    pthread_mutex_unlock(&lock);
    return k != NULL;
}

EXPORT int DeleteRegKey(uint32_t root, const char *subKey)
{
    return RegDeleteKey(root, subKey) == ERROR_SUCCESS;
}

EXPORT uint32_t RegEnumKeyOpen(uint32_t root, const char *subKey)
{
    pthread_mutex_lock(&lock);
    key *k = walk(from_handle(root), subKey, 0, NULL);
    uint32_t h = 0;
    for (int i = 0; k && i < 256; i++)
        if (!searches[i].used) {
            searches[i].used = 1;
            searches[i].node = k;
            searches[i].at = k->children;
            h = 0x2000 + i;
            break;
        }
    pthread_mutex_unlock(&lock);
    return h;
}

EXPORT int RegEnumKeyNext(uint32_t search, char *buffer, uint32_t size)
{
    int r = 0;
    pthread_mutex_lock(&lock);
    if (search >= 0x2000 && search < 0x2000 + 256 && searches[search - 0x2000].used) {
        key *at = searches[search - 0x2000].at;
        while (at && at->deleted) at = at->next;
        if (at) {
            copy_u8(buffer, (int)size, at->name);
            searches[search - 0x2000].at = at->next;
            r = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return r;
}

EXPORT int RegEnumKeyClose(uint32_t search)
{
    if (search < 0x2000 || search >= 0x2000 + 256) return 0;
    searches[search - 0x2000].used = 0;
    return 1;
}

EXPORT int RegisterAppToLaunchAtBoot(const char *path, int index)
{
    char name[32];
    snprintf(name, sizeof name, "Launch%d", index);
    return WriteRegString(0x80000002u, "Init", name, path, 0);
}
