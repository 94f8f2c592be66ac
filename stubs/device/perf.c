/* Stand-in for the Windows CE device: the thread tracker (TTracker), CePerf sessions and the perf log
 * parser (pparsedb.dll). */
#include "device.h"
#include <dirent.h>
#include <pthread.h>
#include <time.h>
#include <unistd.h>

uint32_t GetTickCount(void);

/* --- TTracker: sessions append to their log file while logging is enabled --- */
static FILE *trackers[64];
static int trackingEnabled;

EXPORT int32_t ThrdTrackerRegister(uint32_t *session, const char *logFileName)
{
    char *p = device_path(logFileName);
    FILE *f = *p ? fopen(p, "a") : NULL;
    free(p);
    for (int i = 0; f && i < 64; i++)
        if (!trackers[i]) {
            trackers[i] = f;
            *session = i + 1;
            return 0;
        }
    if (f) fclose(f);
    return -1;
}

EXPORT void ThrdTrackerUnregister(uint32_t session)
{
    if (session >= 1 && session <= 64 && trackers[session - 1]) {
        fclose(trackers[session - 1]);
        trackers[session - 1] = NULL;
    }
}

EXPORT int32_t ThrdTrackerGlobalLoggingEnable(uint32_t enable)
{
    trackingEnabled = enable != 0;
    return 0;
}

static void read_line(const char *path, char *text, size_t size)
{
    FILE *f = fopen(path, "r");
    text[0] = 0;
    if (f) { if (!fgets(text, (int)size, f)) text[0] = 0; fclose(f); }
    text[strcspn(text, "\n")] = 0;
}

EXPORT int32_t ThrdTrackerLogData(uint32_t session, uint32_t flags, const char *tag)
{
    if (session < 1 || session > 64 || !trackers[session - 1]) return -1;
    if (!trackingEnabled) return 0;
    FILE *f = trackers[session - 1];
    char path[300], name[256];
    int threads = 0;
    fprintf(f, "TAG %s %u\n", tag ? tag : "", GetTickCount());
    DIR *d = opendir("/proc/self/task");
    for (struct dirent *e; d && (e = readdir(d));) {
        if (e->d_name[0] == '.') continue;
        threads++;
        snprintf(path, sizeof path, "/proc/self/task/%s/comm", e->d_name);
        read_line(path, name, sizeof name);
        if (flags & 1) fprintf(f, "THREAD %s %s\n", e->d_name, name);
    }
    if (d) closedir(d);
    if (flags & 2) {
        read_line("/proc/self/comm", name, sizeof name);
        fprintf(f, "PROCESS %d %s threads=%d\n", (int)getpid(), name, threads);
    }
    fflush(f);
    return 0;
}

/* --- CePerf: sessions by name; their events stay in memory until a flush writes them as text --- */
typedef struct { uint16_t Version, Reserved; uint32_t StorageFlags; const uint16_t *StoragePath;
    uint32_t DurationFlags, StatisticsFlags, LocalStatisticFlags; } CEPERF_SESSION_INFO;

static struct { char *name, *path, *events; uint32_t status; } sessions[32];
static pthread_mutex_t perfLock = PTHREAD_MUTEX_INITIALIZER;

#define CEPERF_FAILED 0x80004005u

static void add_event(int s, const char *what)
{
    char line[512];
    snprintf(line, sizeof line, "%u\t%s\t%s\n", GetTickCount(), sessions[s].name, what);
    size_t old = sessions[s].events ? strlen(sessions[s].events) : 0;
    sessions[s].events = realloc(sessions[s].events, old + strlen(line) + 1);
    strcpy(sessions[s].events + old, line);
}

static void apply(int s, uint32_t status, const CEPERF_SESSION_INFO *info)
{
    char what[128];
    if (info && info->StoragePath) {
        char *u = u16_to_u8(info->StoragePath);
        free(sessions[s].path);
        sessions[s].path = device_path(u);
        free(u);
    }
    if (status & 1) sessions[s].status |= 1;
    if (status & 2) sessions[s].status &= ~1u;
    if (status & 4) sessions[s].status |= 4;
    if (status & 8) sessions[s].status &= ~4u;
    snprintf(what, sizeof what, "recording %s, storage %s", (sessions[s].status & 1) ? "enabled" : "disabled",
        (sessions[s].status & 4) ? "enabled" : "disabled");
    add_event(s, what);
}

EXPORT uint32_t CePerfOpenSession(uint32_t *handle, const char *name, uint32_t status, const CEPERF_SESSION_INFO *info)
{
    int s = -1;
    if (!name || !*name) return CEPERF_FAILED;
    pthread_mutex_lock(&perfLock);
    for (int i = 0; i < 32 && s < 0; i++)
        if (sessions[i].name && strcmp(sessions[i].name, name) == 0) s = i;
    for (int i = 0; i < 32 && s < 0; i++)
        if (!sessions[i].name) { s = i; sessions[i].name = strdup(name); }
    if (s >= 0) { apply(s, status, info); *handle = s + 1; }
    pthread_mutex_unlock(&perfLock);
    return s >= 0 ? 0 : CEPERF_FAILED;
}

static int session_of(uint32_t handle, const char *name)
{
    int s = (int)handle - 1;
    return (s >= 0 && s < 32 && sessions[s].name && (!name || strcmp(name, sessions[s].name) == 0)) ? s : -1;
}

EXPORT uint32_t CePerfControlSession(uint32_t handle, const char *name, uint32_t controlFlags, uint32_t status, const CEPERF_SESSION_INFO *info)
{
    pthread_mutex_lock(&perfLock);
    int s = session_of(handle, name);
    if (s >= 0) apply(s, status, info);
    pthread_mutex_unlock(&perfLock);
    return s >= 0 ? 0 : CEPERF_FAILED;
}

EXPORT uint32_t CePerfFlushSession(uint32_t handle, const char *name, uint32_t flags, uint32_t reserved)
{
    uint32_t r = 0;
    pthread_mutex_lock(&perfLock);
    int s = session_of(handle, name);
    if (s < 0) r = CEPERF_FAILED;
    else {
        if ((flags & 0x8) && (sessions[s].status & 4) && sessions[s].events) {   /* FLUSH_DATA, storage on */
            FILE *f = sessions[s].path ? fopen(sessions[s].path, "a") : NULL;
            if (f) { fputs(sessions[s].events, f); fclose(f); }
            else r = CEPERF_FAILED;
        }
        if (r == 0 && (flags & 0x20)) { free(sessions[s].events); sessions[s].events = NULL; }   /* FLUSH_AND_CLEAR */
    }
    pthread_mutex_unlock(&perfLock);
    return r;
}

/* --- pparsedb.dll: turns a perf log of "<ticks>\t<session>\t<event>" lines into a CSV --- */
EXPORT int ParsePerfLog(const uint16_t *scenario16, const uint16_t *file16, int toCsv, int toDatabase, int display)
{
    char *scenario = u16_to_u8(scenario16), *u = u16_to_u8(file16), *file = device_path(u);
    FILE *in = fopen(file, "r"), *csv = NULL;
    char line[1024];
    int rows = 0;
    free(u);
    if (in && toCsv) {
        char *slash = strrchr(file, '/');
        size_t dir = slash ? (size_t)(slash - file + 1) : 0;
        char *path = malloc(dir + strlen(scenario) + 5);
        sprintf(path, "%.*s%s.csv", (int)dir, file, scenario);
        csv = fopen(path, "w");
        free(path);
        if (csv) fprintf(csv, "Scenario,Ticks,Session,Event\n");
    }
    while (in && fgets(line, sizeof line, in)) {
        char session[256], event[512];
        unsigned ticks;
        if (sscanf(line, "%u\t%255[^\t]\t%511[^\n]", &ticks, session, event) != 3) continue;
        rows++;
        if (csv) fprintf(csv, "%s,%u,%s,\"%s\"\n", scenario, ticks, session, event);
        if (display) printf("%s: %u ms %s %s\n", scenario, ticks, session, event);
    }
    if (display && in) printf("%s: %d perf records in %s%s\n", scenario, rows, file, toDatabase ? " (no database on the stand-in)" : "");
    fflush(stdout);
    if (csv) fclose(csv);
    if (in) fclose(in);
    int ok = in != NULL && (!toCsv || csv != NULL);
    free(scenario); free(file);
    return ok;
}
