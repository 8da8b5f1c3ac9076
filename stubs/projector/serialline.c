/* Stand-in for the modem control lines (DTR, RTS, ...) of the serial cable to the projector: preloaded into the
 * service (LD_PRELOAD) so that Mono's SerialPort, which sets DTR and RTS when it opens a port, can open the
 * pseudo-terminal of the projector stand-in (projector.py), which has no such lines. Every other ioctl goes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list args;
    void *arg;
    static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
    int result;
    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (real == 0)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL)) {
        switch (request) {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCMBIS: lines |= *(int *)arg; return 0;
        case TIOCMBIC: lines &= ~*(int *)arg; return 0;
        }
    }
    return result;
}
