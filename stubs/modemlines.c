/*
 * Stand-in for the modem signals (DTR, RTS, CTS, ...) of a serial line, for a pseudo-terminal
 * that has none. Loaded with LD_PRELOAD: when the real ioctl refuses TIOCMGET, TIOCMSET,
 * TIOCMBIS or TIOCMBIC with ENOTTY, the call is answered from one stored value, so that opening
 * the arm stand-in's pseudo-terminal as a serial port does not fail on the modem lines.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int stored_lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list arguments;
    int *lines;
    int result;

    va_start(arguments, request);
    lines = va_arg(arguments, int *);
    va_end(arguments);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, lines);
    if (result != -1 || errno != ENOTTY)
        return result;
    switch (request) {
    case TIOCMGET:
        *lines = stored_lines;
        return 0;
    case TIOCMSET:
        stored_lines = *lines;
        return 0;
    case TIOCMBIS:
        stored_lines |= *lines;
        return 0;
    case TIOCMBIC:
        stored_lines &= ~*lines;
        return 0;
    }
    return result;
}
