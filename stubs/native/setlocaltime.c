/* Stand-in for kernel32's SetLocalTime, for Mono on a machine without Windows.
 * It never changes this machine's clock: it records the requested date and time
 * in the file named by SETLOCALTIME_RECORD (appended), else on standard output,
 * and reports success. */
#include <stdio.h>
#include <stdlib.h>

typedef struct {
    short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

int SetLocalTime(const SYSTEMTIME *st)
{
    const char *path = getenv("SETLOCALTIME_RECORD");
    FILE *out = (path && *path) ? fopen(path, "a") : stdout;
    if (!out)
        return 0;
    fprintf(out, "SetLocalTime %04d-%02d-%02d %02d:%02d:%02d\n",
            st->wYear, st->wMonth, st->wDay, st->wHour, st->wMinute, st->wSecond);
    if (out != stdout)
        fclose(out);
    else
        fflush(out);
    return 1;
}
