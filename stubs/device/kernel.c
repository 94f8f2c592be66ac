/* Stand-in for the Windows CE device: kernel objects. Mutexes, events and file mappings; named ones
 * are shared with other processes on the machine through named semaphores and POSIX shared memory. */
#include "device.h"
#include <fcntl.h>
#include <pthread.h>
#include <semaphore.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

enum { MUTEX = 1, EVENT, MAPPING };

typedef struct object {
    int kind, refs;
    char *name;
    sem_t *sem;                 /* mutex: a semaphore of one */
    pthread_t owner;
    int owned;                  /* recursion count of the owning thread */
    int *state;                 /* event: [0] signalled, [1] manual reset */
    int fd;                     /* mapping */
    size_t size;
} object;

static object *objects[512];    /* handle = index + 0x40 */
static struct { void *address; size_t length, regionSize; } views[512];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int unnamed;

static object *get(int h)
{
    return (h >= 0x40 && h < 0x40 + 512) ? objects[h - 0x40] : NULL;
}

/* The host name of a device object: prefix, process-unique for unnamed objects, no slashes. */
static char *host_name(const char *prefix, const char *name)
{
    char *s;
    if (name && *name) {
        s = malloc(strlen(prefix) + strlen(name) + 2);
        sprintf(s, "/%s%s", prefix, name);
    } else {
        s = malloc(strlen(prefix) + 40);
        sprintf(s, "/%s~%d.%d", prefix, (int)getpid(), ++unnamed);
    }
    for (char *c = s + 1; *c; c++)
        if (*c == '/') *c = '_';
    return s;
}

/* The object of that kind and name already open in this process, or a new one; 0 when full. */
static int open_object(int kind, const char *name, object **found, int *existed)
{
    *existed = 0;
    pthread_mutex_lock(&lock);
    int free_slot = -1;
    for (int i = 0; i < 512; i++) {
        object *o = objects[i];
        if (!o) { if (free_slot < 0) free_slot = i; continue; }
        if (name && *name && o->kind == kind && o->name && strcmp(o->name, name) == 0 && !*found) {
            *found = o;
            *existed = 1;
        }
    }
    if (free_slot < 0) { pthread_mutex_unlock(&lock); return 0; }
    if (!*found) {
        *found = calloc(1, sizeof(object));
        (*found)->kind = kind;
        (*found)->name = (name && *name) ? strdup(name) : NULL;
        (*found)->fd = -1;
    }
    (*found)->refs++;
    objects[free_slot] = *found;
    pthread_mutex_unlock(&lock);
    return free_slot + 0x40;
}

static struct timespec deadline(uint32_t ms)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += ms / 1000;
    t.tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t.tv_nsec >= 1000000000L) { t.tv_sec++; t.tv_nsec -= 1000000000L; }
    return t;
}

EXPORT intptr_t CreateMutex(intptr_t attributes, int initialOwner, const char *name)
{
    object *o = NULL;
    int existed, h = open_object(MUTEX, name, &o, &existed);
    if (!h) { errno = 8; return 0; }
    if (!existed) {
        char *hn = host_name("cemutex.", name);
        o->sem = sem_open(hn, O_CREAT, 0600, 1);
        if (!name || !*name) sem_unlink(hn);
        free(hn);
    }
    if (initialOwner && !existed) {
        sem_wait(o->sem);
        o->owner = pthread_self();
        o->owned = 1;
    }
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return h;
}

EXPORT int ReleaseMutex(int h)
{
    object *o = get(h);
    if (!o || o->kind != MUTEX || !o->owned || !pthread_equal(o->owner, pthread_self())) {
        errno = 288; /* ERROR_NOT_OWNER */
        return 0;
    }
    if (--o->owned == 0) sem_post(o->sem);
    return 1;
}

EXPORT intptr_t CreateEvent(int attributes, int manualReset, int initialState, const char *name)
{
    object *o = NULL;
    int existed, h = open_object(EVENT, name, &o, &existed);
    if (!h) { errno = 8; return 0; }
    if (!existed) {
        char *hn = host_name("ceevent.", name);
        int fd = shm_open(hn, O_RDWR | O_CREAT | O_EXCL, 0600), fresh = fd >= 0;
        if (!fresh) fd = shm_open(hn, O_RDWR, 0600);
        if (fresh && ftruncate(fd, 2 * sizeof(int)) != 0) { close(fd); fd = -1; }
        if (!name || !*name) shm_unlink(hn);
        free(hn);
        if (fd < 0) { errno = 5; return 0; }
        o->state = mmap(NULL, 2 * sizeof(int), PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
        close(fd);
        if (fresh) {
            o->state[1] = manualReset;
            __atomic_store_n(&o->state[0], initialState ? 1 : 0, __ATOMIC_SEQ_CST);
        }
        existed = !fresh;
    }
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return h;
}

EXPORT int SetEventEx(int h)
{
    object *o = get(h);
    if (!o || o->kind != EVENT) { errno = ERROR_INVALID_HANDLE; return 0; }
    __atomic_store_n(&o->state[0], 1, __ATOMIC_SEQ_CST);
    return 1;
}

EXPORT int ResetEventEx(int h)
{
    object *o = get(h);
    if (!o || o->kind != EVENT) { errno = ERROR_INVALID_HANDLE; return 0; }
    __atomic_store_n(&o->state[0], 0, __ATOMIC_SEQ_CST);
    return 1;
}

/* 0 when signalled, 258 on timeout, -1 (WAIT_FAILED) for a bad handle; ms -1 waits without limit. */
EXPORT uint32_t WaitForSingleObject(int h, uint32_t ms)
{
    object *o = get(h);
    if (!o || (o->kind != MUTEX && o->kind != EVENT)) { errno = ERROR_INVALID_HANDLE; return 0xFFFFFFFFu; }
    if (o->kind == MUTEX) {
        if (o->owned && pthread_equal(o->owner, pthread_self())) { o->owned++; return 0; }
        struct timespec t = deadline(ms);
        int r;
        do r = (ms == 0xFFFFFFFFu) ? sem_wait(o->sem) : sem_timedwait(o->sem, &t);
        while (r != 0 && errno == EINTR);
        if (r != 0) return WAIT_TIMEOUT;
        o->owner = pthread_self();
        o->owned = 1;
        return 0;
    }
    for (uint32_t waited = 0;; waited++) {
        int expected = 1;
        if (o->state[1] ? __atomic_load_n(&o->state[0], __ATOMIC_SEQ_CST) == 1
                        : __atomic_compare_exchange_n(&o->state[0], &expected, 0, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST))
            return 0;
        if (ms != 0xFFFFFFFFu && waited >= ms) return WAIT_TIMEOUT;
        usleep(1000);
    }
}

EXPORT int CloseHandle(int h)
{
    pthread_mutex_lock(&lock);
    object *o = get(h);
    if (!o) { pthread_mutex_unlock(&lock); errno = ERROR_INVALID_HANDLE; return 0; }
    objects[h - 0x40] = NULL;
    if (--o->refs == 0) {
        if (o->sem) sem_close(o->sem);
        if (o->state) munmap(o->state, 2 * sizeof(int));
        if (o->fd >= 0) close(o->fd);
        free(o->name);
        free(o);
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

/* Pagefile-backed mappings only (hFile is -1); errno 183 when the named mapping existed. */
EXPORT intptr_t CreateFileMapping(intptr_t file, intptr_t attributes, uint32_t protect, uint32_t sizeHigh,
    uint32_t sizeLow, const char *name)
{
    object *o = NULL;
    int existed, h = open_object(MAPPING, name, &o, &existed);
    if (!h) { errno = 8; return 0; }
    if (!existed) {
        char *hn = host_name("cemap.", name);
        int fd = shm_open(hn, O_RDWR | O_CREAT | O_EXCL, 0600);
        size_t size = ((size_t)sizeHigh << 32) | sizeLow;
        if (fd >= 0) {
            if (ftruncate(fd, (off_t)size) != 0) { close(fd); fd = -1; }
        } else if ((fd = shm_open(hn, O_RDWR, 0600)) >= 0) {
            struct stat st;
            fstat(fd, &st);
            size = (size_t)st.st_size;
            existed = 1;
        }
        if (!name || !*name) shm_unlink(hn);
        free(hn);
        if (fd < 0) { CloseHandle(h); errno = 5; return 0; }
        o->fd = fd;
        o->size = size;
    }
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return h;
}

EXPORT void *MapViewOfFile(int h, uint32_t access, uint32_t offsetHigh, uint32_t offsetLow, uint32_t bytes)
{
    object *o = get(h);
    if (!o || o->kind != MAPPING) { errno = ERROR_INVALID_HANDLE; return NULL; }
    size_t length = bytes ? bytes : o->size;
    int prot = PROT_READ | ((access & 0x2) ? PROT_WRITE : 0);
    void *address = mmap(NULL, length, prot, MAP_SHARED, o->fd, (off_t)(((uint64_t)offsetHigh << 32) | offsetLow));
    if (address == MAP_FAILED) { errno = 8; return NULL; }
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 512; i++)
        if (!views[i].address) {
            views[i].address = address;
            views[i].length = length;
            views[i].regionSize = o->size;
            break;
        }
    pthread_mutex_unlock(&lock);
    errno = 0;
    return address;
}

EXPORT int UnmapViewOfFile(void *address)
{
    int r = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 512; i++)
        if (address && views[i].address == address) {
            munmap(address, views[i].length);
            views[i].address = NULL;
            r = 1;
            break;
        }
    pthread_mutex_unlock(&lock);
    if (!r) errno = 487; /* ERROR_INVALID_ADDRESS */
    return r;
}

typedef struct {
    void *BaseAddress, *AllocationBase;
    uint32_t AllocationProtect, RegionSize, State, Protect, Type;
} MEMORY_BASIC_INFORMATION;

/* Describes a mapped view: RegionSize is the mapping's size, Type MEM_MAPPED. */
EXPORT uint32_t VirtualQuery(void *address, MEMORY_BASIC_INFORMATION *info, uint32_t length)
{
    if (length < sizeof(MEMORY_BASIC_INFORMATION)) return 0;
    for (int i = 0; i < 512; i++)
        if (views[i].address && (char *)address >= (char *)views[i].address
            && (char *)address < (char *)views[i].address + views[i].length) {
            memset(info, 0, sizeof *info);
            info->BaseAddress = info->AllocationBase = views[i].address;
            info->AllocationProtect = info->Protect = 0x04; /* PAGE_READWRITE */
            info->RegionSize = (uint32_t)views[i].regionSize;
            info->State = 0x1000;                          /* MEM_COMMIT */
            info->Type = 0x40000;                          /* MEM_MAPPED */
            return sizeof(MEMORY_BASIC_INFORMATION);
        }
    return 0;
}

/* coredll's memmove; written out so that it never calls itself through the C library's name. */
EXPORT __attribute__((optimize("no-tree-loop-distribute-patterns"))) void *memmove(void *dest, const void *src, size_t count)
{
    unsigned char *d = dest;
    const unsigned char *s = src;
    if (d < s) for (size_t i = 0; i < count; i++) d[i] = s[i];
    else for (size_t i = count; i > 0; i--) d[i - 1] = s[i - 1];
    return dest;
}
