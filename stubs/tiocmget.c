/* Part of the serial environment of the stand-in Picolink (stubs/serial-env.sh), not of the program.
 * Debian's Mono 6.8 opens a serial port with ioctl(TIOCMGET), which a pseudo-terminal answers with
 * ENOTTY, so SerialPort.Open fails there. Preloaded, this ioctl passes every call on and only turns
 * a TIOCMGET that failed with ENOTTY into success with no modem lines set. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	void *arg;
	va_list args;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);

	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY && request == TIOCMGET) {
		*(int *)arg = 0;
		return 0;
	}
	return result;
}
