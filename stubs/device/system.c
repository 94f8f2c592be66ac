/* Stand-in for the Windows CE device: memory, disk, screen, gestures, power, shortcuts, the qa.dll
 * device facts, release folders, network connections and string resource modules. */
#include "device.h"
#include <stdarg.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/sysinfo.h>
#include <sys/utsname.h>
#include <unistd.h>

int device_values[32];

typedef struct {
    uint32_t dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys, dwTotalPageFile, dwAvailPageFile,
        dwTotalVirtual, dwAvailVirtual;
} MEMORYSTATUS;

static uint32_t clamp32(uint64_t v) { return v > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)v; }

EXPORT void GlobalMemoryStatus(MEMORYSTATUS *status)
{
    struct sysinfo si;
    sysinfo(&si);
    uint64_t total = (uint64_t)si.totalram * si.mem_unit, avail = (uint64_t)(si.freeram + si.bufferram) * si.mem_unit;
    status->dwLength = sizeof(MEMORYSTATUS);
    status->dwMemoryLoad = total ? (uint32_t)(100 - avail * 100 / total) : 0;
    status->dwTotalPhys = clamp32(total);
    status->dwAvailPhys = clamp32(avail);
    status->dwTotalPageFile = clamp32((uint64_t)si.totalswap * si.mem_unit);
    status->dwAvailPageFile = clamp32((uint64_t)si.freeswap * si.mem_unit);
    status->dwTotalVirtual = 0x7FFFFFFFu;       /* a 32-bit device process's 2 GB */
    long pages = 0;
    FILE *f = fopen("/proc/self/statm", "r");
    if (f) { if (fscanf(f, "%*s %ld", &pages) != 1) pages = 0; fclose(f); }
    uint64_t used = (uint64_t)pages * (uint64_t)sysconf(_SC_PAGESIZE);
    status->dwAvailVirtual = used < 0x7FFFFFFFu ? 0x7FFFFFFFu - (uint32_t)used : 0;
}

EXPORT int GetDiskFreeSpaceEx(const char *directory, uint64_t *freeToCaller, uint64_t *total, uint64_t *totalFree)
{
    char *p = device_path(directory);
    struct statvfs s;
    int r = statvfs(p, &s);
    free(p);
    if (r != 0) { errno = ERROR_PATH_NOT_FOUND; return 0; }
    if (freeToCaller) *freeToCaller = (uint64_t)s.f_bavail * s.f_frsize;
    if (total) *total = (uint64_t)s.f_blocks * s.f_frsize;
    if (totalFree) *totalFree = (uint64_t)s.f_bfree * s.f_frsize;
    return 1;
}

/* The device's screen is 240 x 320. */
EXPORT int GetSystemMetrics(int index)
{
    return index == 0 ? 240 : index == 1 ? 320 : 0;
}

EXPORT int SystemParametersInfo(uint32_t action, uint32_t param, void *data, uint32_t winIni)
{
    if (action == 0x109 && data && !device_values[GESTURES_OFF]) return 1;   /* SPI_GETGESTURE */
    /* Gestures off: 1 fails with ERROR_NOT_SUPPORTED_SPI, a larger value is the error itself. */
    errno = action == 0x109 && device_values[GESTURES_OFF] > 1 ? device_values[GESTURES_OFF] : ERROR_NOT_SUPPORTED_SPI;
    return 0;
}

/* Resets are recorded and printed; nothing on the host restarts. */
EXPORT int KernelIoControl(int code, void *in, int inSize, void *out, int outSize, int *returned)
{
    if (code != 0x101003C) { errno = ERROR_NOT_SUPPORTED; return 0; }     /* IOCTL_HAL_REBOOT */
    device_values[HARD_RESETS]++;
    printf("device stand-in: hard reset%s\n", device_values[CLEAN_REBOOT_FLAG] ? " (clean)" : "");
    fflush(stdout);
    return 1;
}

EXPORT void SetCleanRebootFlag(void)
{
    device_values[CLEAN_REBOOT_FLAG] = 1;
}

EXPORT uint32_t SetSystemPowerState(const char *state, uint32_t flags, uint32_t options)
{
    if (!(flags & 0x800000)) return ERROR_NOT_SUPPORTED;                     /* POWER_STATE_RESET */
    device_values[SOFT_RESETS]++;
    printf("device stand-in: soft reset\n");
    fflush(stdout);
    return ERROR_SUCCESS;
}

/* Writes the device's text shortcut "<length>#<target>"; fails when the file exists. */
EXPORT int SHCreateShortcut(const char *shortcut, const char *target)
{
    char *p = device_path(shortcut);
    struct stat st;
    FILE *f = stat(p, &st) == 0 ? NULL : fopen(p, "w");
    free(p);
    if (!f) return 0;
    fprintf(f, "%d#%s", (int)strlen(target), target);
    fclose(f);
    return 1;
}

/* With module 0: the path of the running program's main assembly (the first argument of mono). */
EXPORT int GetModuleFileName(int module, char *buffer, int size)
{
    char args[8192], *path = NULL, resolved[4096];
    FILE *f = fopen("/proc/self/cmdline", "r");
    size_t n = f ? fread(args, 1, sizeof args - 1, f) : 0;
    if (f) fclose(f);
    args[n] = 0;
    for (char *a = args + strlen(args) + 1; a < args + n; a += strlen(a) + 1)
        if (*a != '-') { path = a; break; }
    if (module != 0 || !path || !realpath(path, resolved)) return 0;
    copy_u8(buffer, size, resolved);
    return (int)strlen(buffer);
}

EXPORT int GetDeviceId(unsigned char *id)
{
    char hex[64] = { 0 };
    FILE *f = fopen("/etc/machine-id", "r");
    if (!f) return 0;
    int ok = fscanf(f, "%63s", hex) == 1 && strlen(hex) >= 32;
    fclose(f);
    for (int i = 0; ok && i < 16; i++) {
        unsigned v;
        ok = sscanf(hex + 2 * i, "%2x", &v) == 1;
        id[i] = (unsigned char)v;
    }
    return ok;
}

EXPORT uint32_t GetCpuType(void)
{
    struct utsname u;
    uname(&u);
    if (strstr(u.machine, "arm") || strstr(u.machine, "aarch64")) return 0x5060011;  /* ARMV7 */
    if (strstr(u.machine, "86")) return 0x10011;                                     /* X86 */
    return 0;
}

EXPORT int GetDeviceName(char *buffer, int size)
{
    char name[256];
    if (gethostname(name, sizeof name) != 0) return 0;
    name[255] = 0;
    copy_u8(buffer, size, name);
    return 1;
}

EXPORT int GetPlatform(char *buffer, int size)
{
    copy_u8(buffer, size, "PocketPC");
    return 1;
}

EXPORT int GetProduct(char *buffer, int size)
{
    copy_u8(buffer, size, "Windows Mobile 6.5 Professional");
    return 1;
}

/* The device's locale follows the host's LANG. */
EXPORT int GetCurrentLCID(void)
{
    static const struct { const char *lang; int lcid; } map[] = {
        { "ja_JP", 1041 }, { "zh_CN", 2052 }, { "zh_TW", 1028 }, { "ko_KR", 1042 }, { "de_DE", 1031 }, { "fr_FR", 1036 } };
    const char *lang = getenv("LANG");
    for (size_t i = 0; lang && i < sizeof map / sizeof map[0]; i++)
        if (strncmp(lang, map[i].lang, 5) == 0) return map[i].lcid;
    return 1033;
}

/* The display name of an existing file is its file name; 0 when it does not exist. */
EXPORT uint32_t GetFileDisplayName(const uint16_t *path, uint16_t *displayName, int length)
{
    char *u = u16_to_u8(path), *p = device_path(u);
    struct stat st;
    uint32_t r = 0;
    if (stat(p, &st) == 0 && S_ISREG(st.st_mode)) {
        char *name = strrchr(p, '/');
        r = (uint32_t)copy_u16(displayName, length, name ? name + 1 : p);
    }
    free(u); free(p);
    return r;
}

EXPORT int CreateReleaseDirectory(const char *path)
{
    char *p = device_path(path);
    int ok = make_dirs(p);
    free(p);
    errno = ok ? 0 : ERROR_PATH_NOT_FOUND;
    return ok;
}

/* Creates the local mount folder \Network\<localName> and remembers the connection. */
EXPORT int WNetAddConnection3(int type, const char *localName, const char *remoteName, const char *user, const char *password)
{
    char path[1024];
    snprintf(path, sizeof path, "/Network/%s", localName);
    if (type != 1 || !make_dirs(path)) return ERROR_INVALID_PARAMETER;
    printf("device stand-in: %s connected as \\Network\\%s\n", remoteName, localName);
    fflush(stdout);
    return ERROR_SUCCESS;
}

/* A resource module on the stand-in is a text file of lines "<id>=<text>". */
static char *modules[64];

EXPORT intptr_t LoadLibraryEx(const uint16_t *name, intptr_t file, uint32_t flags)
{
    char *u = u16_to_u8(name), *p = device_path(u);
    struct stat st;
    free(u);
    for (int i = 0; stat(p, &st) == 0 && S_ISREG(st.st_mode) && i < 64; i++)
        if (!modules[i]) { modules[i] = p; return 0x100 + i; }
    free(p);
    errno = ERROR_FILE_NOT_FOUND;
    return 0;
}

EXPORT int LoadString(intptr_t module, uint32_t id, uint16_t *buffer, int size)
{
    int i = (int)module - 0x100, r = 0;
    char line[4096];
    FILE *f = (i >= 0 && i < 64 && modules[i]) ? fopen(modules[i], "r") : NULL;
    while (f && fgets(line, sizeof line, f)) {
        char *eq = strchr(line, '=');
        if (!eq || strtoul(line, NULL, 10) != id) continue;
        line[strcspn(line, "\r\n")] = 0;
        r = copy_u16(buffer, size, eq + 1);
        break;
    }
    if (f) fclose(f);
    return r;
}

EXPORT int FreeLibrary(intptr_t module)
{
    int i = (int)module - 0x100;
    if (i < 0 || i >= 64 || !modules[i]) return 0;
    free(modules[i]);
    modules[i] = NULL;
    return 1;
}
