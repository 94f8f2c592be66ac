/* Stand-in for the Windows CE device: the qa.dll process helpers, run as host processes. */
#include "device.h"
#include <signal.h>
#include <spawn.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

extern char **environ;

enum { CPD_OK, CPD_FAIL, CPD_TIMEOUT, CPD_HUNG };

/* Splits an argument string at spaces; double quotes group. */
static char **arguments(const char *image, const char *line)
{
    size_t n = strlen(line ? line : ""), count = 1;
    char **argv = calloc(n + 2, sizeof(char *));
    char *word = malloc(n + 1), *w = NULL;
    int quoted = 0;
    argv[0] = device_path(image);
    for (const char *c = line ? line : ""; ; c++) {
        if (*c == '"') { quoted = !quoted; if (!w) w = word; continue; }
        if (!*c || (*c == ' ' && !quoted)) {
            if (w) { *w = 0; argv[count++] = strdup(word); w = NULL; }
            if (!*c) break;
            continue;
        }
        if (!w) w = word;
        *w++ = *c;
    }
    free(word);
    return argv;
}

static pid_t start(const char *image, const char *line)
{
    char **argv = arguments(image, line);
    pid_t pid;
    int r = posix_spawn(&pid, argv[0], NULL, NULL, argv, environ);
    for (char **a = argv; *a; a++) free(*a);
    free(argv);
    if (r != 0) { errno = ERROR_FILE_NOT_FOUND; return -1; }
    return pid;
}

static long cpu_ticks(pid_t pid)
{
    char path[64], text[1024];
    snprintf(path, sizeof path, "/proc/%d/stat", (int)pid);
    FILE *f = fopen(path, "r");
    size_t n = f ? fread(text, 1, sizeof text - 1, f) : 0;
    if (f) fclose(f);
    text[n] = 0;
    char *p = strrchr(text, ')');
    long utime = 0, stime = 0;
    if (p) sscanf(p + 2, "%*c %*d %*d %*d %*d %*d %*u %*u %*u %*u %*u %ld %ld", &utime, &stime);
    return utime + stime;
}

/* Waits for the child: CPD_OK with its status, CPD_TIMEOUT after timeout ms (-1: none), CPD_HUNG
 * when it used no CPU time for idle ms (-1: not checked). A child that does not end is killed. */
static int wait_child(pid_t pid, int timeout, int idle, int *status)
{
    long lastCpu = -1;
    int waited = 0, idleFor = 0;
    for (;;) {
        if (waitpid(pid, status, WNOHANG) == pid) return CPD_OK;
        int result = (timeout >= 0 && waited >= timeout) ? CPD_TIMEOUT : (idle >= 0 && idleFor >= idle) ? CPD_HUNG : -1;
        if (result >= 0) {
            kill(pid, SIGKILL);
            waitpid(pid, status, 0);
            return result;
        }
        usleep(10000);
        waited += 10;
        long cpu = cpu_ticks(pid);
        idleFor = cpu == lastCpu ? idleFor + 10 : 0;
        lastCpu = cpu;
    }
}

static int exit_code(int status)
{
    return WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
}

EXPORT int CreateProcessEx(const char *image, const char *line, int wait, int timeout)
{
    int status;
    while (waitpid(-1, &status, WNOHANG) > 0) ;
    pid_t pid = start(image, line);
    if (pid < 0) return 0;
    if (wait && wait_child(pid, timeout, -1, &status) != CPD_OK) { errno = WAIT_TIMEOUT; return 0; }
    return 1;
}

EXPORT int CreateProcessExitCode(const char *image, const char *line, int wait, int timeout, int *exitCode)
{
    int status;
    pid_t pid = start(image, line);
    if (pid < 0) return 0;
    if (wait_child(pid, wait ? timeout : -1, -1, &status) != CPD_OK) { errno = WAIT_TIMEOUT; return 0; }
    *exitCode = exit_code(status);
    errno = 0;
    return 1;
}

EXPORT int CreateProcessDebugger(const char *image, const char *line, int timeout, int idle)
{
    int status;
    pid_t pid = start(image, line);
    if (pid < 0) return CPD_FAIL;
    int r = wait_child(pid, timeout, idle, &status);
    return r == CPD_OK && exit_code(status) != 0 ? CPD_FAIL : r;
}
