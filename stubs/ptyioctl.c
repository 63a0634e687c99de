/*
 * Stand-in for a serial cable's modem lines, for a socat pty pair that stands for the cable.
 * A pty has no modem lines, and Mono's SerialPort.Open sets DTR and RTS by ioctl, which a pty
 * refuses with ENOTTY. Preloaded (LD_PRELOAD), this ioctl lets TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC succeed where the real call fails with ENOTTY, and passes every other call through.
 * A real serial port needs none of this.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
