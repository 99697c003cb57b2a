/*
 * Stand-in for Windows CE's system library coredll.dll: the two calls the scan engine makes.
 * GetTickCount: milliseconds from a monotonic clock. GetModuleFileName: the running program's
 * .exe (the first argument ending in ".exe" on mono's command line), as an absolute path written
 * with backslashes, so the engine's GetCurrentDir finds the program's folder; with MONO_IOMAP=all
 * the files beside the program are then found.
 */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000u + ts.tv_nsec / 1000000);
}

uint32_t GetModuleFileName(void *module, char *name, int size)
{
    (void)module;
    char args[8192];
    FILE *f = fopen("/proc/self/cmdline", "r");
    if (!f || size <= 0) {
        if (f) fclose(f);
        return 0;
    }
    size_t n = fread(args, 1, sizeof args - 1, f);
    fclose(f);
    args[n] = 0;
    for (char *arg = args; arg < args + n; arg += strlen(arg) + 1) {
        size_t len = strlen(arg);
        char path[PATH_MAX];
        if (len < 4 || strcasecmp(arg + len - 4, ".exe") != 0 || !realpath(arg, path))
            continue;
        if ((int)strlen(path) >= size)
            return 0;
        for (char *c = path; *c; c++)
            if (*c == '/') *c = '\\';
        strcpy(name, path);
        return (uint32_t)strlen(path);
    }
    return 0;
}
