/*
 * Stand-in for the modem-control lines of a real serial device. Mono's SerialPort.Open sets DTR
 * and RTS through ioctl(TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC), which a pseudo-terminal refuses
 * with ENOTTY, so Open throws "Inappropriate ioctl for device". Loaded with LD_PRELOAD, this
 * makes exactly those four requests succeed when the real call fails with ENOTTY, so Mono can
 * open the pseudo-terminal of the programmer cable stand-in (cm2k_programmer.py).
 *
 * Build: gcc -shared -fPIC -o ptymodem.so ptymodem.c -ldl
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
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        /* A pseudo-terminal has no lines to report: all of them read as off. */
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
