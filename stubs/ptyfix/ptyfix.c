/* Stand-in for a serial port's modem-control lines on a pseudo-terminal. Preloaded
 * (LD_PRELOAD) into the process that runs cProtocol, it turns ENOTTY from TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC into success, TIOCMGET reporting no lines, so that Mono's SerialPort
 * can open a pty with DtrEnable set. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int res = real_ioctl(fd, request, arg);
    if (res == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return res;
}
