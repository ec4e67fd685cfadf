/*
 * Stand-in for a serial port's modem-control lines (DTR, RTS, CTS, DSR, CD), written from its
 * caller, Mono's SerialPort.Open, which sets DTR and RTS on every port it opens. The RS485 bus is
 * a pseudo-terminal here (socat, stubs/Rs485Peer), which has no modem lines, so those ioctls fail
 * and the port would not open. Preloaded into mono (LD_PRELOAD), this keeps the lines of a
 * terminal that refuses them as bits in memory; every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o modem.so modem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>
static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap; va_start(ap, request); void *arg = va_arg(ap, void *); va_end(ap);
    if (!real) real = dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd)) {
        switch (request) {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCMBIS: lines |= *(int *)arg; return 0;
        case TIOCMBIC: lines &= ~*(int *)arg; return 0;
        }
    }
    return r;
}
