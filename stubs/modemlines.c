/* Stand-in for a serial port's modem lines, loaded into Mono with LD_PRELOAD: a pseudo-terminal
 * refuses the modem-line ioctls that Mono's SerialPort.Open makes; here they succeed, no line set. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*realIoctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);
    if (!realIoctl)
        realIoctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = realIoctl(fd, request, argument);
    if (result < 0 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
