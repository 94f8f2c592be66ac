/* Stand-in for the Windows CE device: the clock (the host's plus an offset that SetLocalTime sets),
 * FILETIME and SYSTEMTIME arithmetic, and the counters. */
#include "device.h"
#include <time.h>

#define TICKS_PER_DAY 864000000000LL
#define UNIX_EPOCH_TICKS 116444736000000000LL   /* 1970-01-01 in 100 ns ticks since 1601 */

static int64_t clockOffset;

static int leap(int y) { return (y % 4 == 0 && y % 100 != 0) || y % 400 == 0; }

static int days_in_month(int y, int m)
{
    static const int d[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    return m == 2 && leap(y) ? 29 : d[m - 1];
}

/* Days from 1601-01-01 to the start of year y. */
static int64_t days_before_year(int y)
{
    int64_t n = y - 1601;
    return n * 365 + n / 4 - n / 100 + n / 400;
}

static int valid(const SYSTEMTIME *st)
{
    return st->wYear >= 1601 && st->wYear <= 30827 && st->wMonth >= 1 && st->wMonth <= 12
        && st->wDay >= 1 && st->wDay <= days_in_month(st->wYear, st->wMonth) && st->wHour < 24
        && st->wMinute < 60 && st->wSecond < 60 && st->wMilliseconds < 1000;
}

static int64_t to_ticks(const SYSTEMTIME *st)
{
    int64_t days = days_before_year(st->wYear);
    for (int m = 1; m < st->wMonth; m++) days += days_in_month(st->wYear, m);
    days += st->wDay - 1;
    return days * TICKS_PER_DAY + ((st->wHour * 60LL + st->wMinute) * 60 + st->wSecond) * 10000000LL
        + st->wMilliseconds * 10000LL;
}

static void from_ticks(int64_t ticks, SYSTEMTIME *st)
{
    int64_t days = ticks / TICKS_PER_DAY, rest = ticks % TICKS_PER_DAY;
    int y = 1601 + (int)(days / 366);
    while (days_before_year(y + 1) <= days) y++;
    int d = (int)(days - days_before_year(y)), m = 1;
    while (d >= days_in_month(y, m)) d -= days_in_month(y, m++);
    st->wYear = y;
    st->wMonth = m;
    st->wDay = d + 1;
    st->wDayOfWeek = (uint16_t)((days + 1) % 7);     /* 1601-01-01 was a Monday */
    st->wHour = rest / 36000000000LL;
    st->wMinute = (rest / 600000000LL) % 60;
    st->wSecond = (rest / 10000000LL) % 60;
    st->wMilliseconds = (rest / 10000LL) % 1000;
}

static int64_t host_local_ticks(void)
{
    struct timespec t;
    struct tm tm;
    clock_gettime(CLOCK_REALTIME, &t);
    localtime_r(&t.tv_sec, &tm);
    return ((int64_t)t.tv_sec + tm.tm_gmtoff) * 10000000LL + t.tv_nsec / 100 + UNIX_EPOCH_TICKS;
}

EXPORT void GetLocalTime(SYSTEMTIME *st)
{
    from_ticks(host_local_ticks() + clockOffset, st);
}

EXPORT int SetLocalTime(const SYSTEMTIME *st)
{
    if (!valid(st)) { errno = ERROR_INVALID_PARAMETER; return 0; }
    clockOffset = to_ticks(st) - host_local_ticks();
    return 1;
}

EXPORT int SystemTimeToFileTime(const SYSTEMTIME *st, uint64_t *fileTime)
{
    if (!valid(st)) { errno = ERROR_INVALID_PARAMETER; return 0; }
    *fileTime = (uint64_t)to_ticks(st);
    return 1;
}

EXPORT int FileTimeToSystemTime(const uint64_t *fileTime, SYSTEMTIME *st)
{
    SYSTEMTIME result;
    if (*fileTime >= 0x8000000000000000ULL) { errno = ERROR_INVALID_PARAMETER; return 0; }
    from_ticks((int64_t)*fileTime, &result);
    if (!valid(&result)) { errno = ERROR_INVALID_PARAMETER; return 0; }
    *st = result;
    return 1;
}

EXPORT int QueryPerformanceFrequency(uint64_t *frequency)
{
    *frequency = 1000000000ULL;
    return 1;
}

EXPORT int QueryPerformanceCounter(uint64_t *count)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    *count = (uint64_t)t.tv_sec * 1000000000ULL + (uint64_t)t.tv_nsec;
    return 1;
}

EXPORT uint32_t GetTickCount(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint32_t)((uint64_t)t.tv_sec * 1000 + (uint64_t)t.tv_nsec / 1000000);
}
