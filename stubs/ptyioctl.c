/*
 * Preload library for the reader stand-in (see README): Mono's SerialPort sets and reads the
 * modem lines (DTR, RTS and the rest) when it opens a port, and those ioctls fail on a
 * pseudo-terminal, so the port would not open. Preloaded with LD_PRELOAD into the program, this
 * lets the four modem-line ioctls succeed on a pseudo-terminal, with TIOCMGET reporting no line
 * set, and passes every other call through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (next_ioctl == NULL)
        next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = next_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
