/*
 * Stand-in for ftrScanAPI, the fingerprint scanner's driver library, for machines without the scanner.
 * It simulates one scanner, on the base interface; no hardware is touched and no image is taken.
 * A finger is on it while the environment variable FTR_FINGER_PRESENT is 1.
 * Failures return 0 (or a null handle) and leave their error code in errno.
 * The build compiles it into libftrScanAPI.so, which Mono loads for DllImport("ftrScanAPI.dll").
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>

static struct
{
    int open;
    unsigned int options;
    unsigned char green, red;
} scanner;

static int base_interface;
static unsigned int log_mask, log_level;

static int is_open(void *handle)
{
    if (handle != &scanner || !scanner.open)
    {
        errno = EBADF;
        return 0;
    }
    return 1;
}

void *ftrScanOpenDeviceOnInterface(int number)
{
    if (number != base_interface)
    {
        errno = ENODEV;
        return NULL;
    }
    if (scanner.open)
    {
        errno = EBUSY;
        return NULL;
    }
    memset(&scanner, 0, sizeof scanner);
    scanner.open = 1;
    return &scanner;
}

void *ftrScanOpenDevice(void)
{
    return ftrScanOpenDeviceOnInterface(base_interface);
}

void ftrScanCloseDevice(void *handle)
{
    if (is_open(handle))
        scanner.open = 0;
}

int ftrScanSetOptions(void *handle, unsigned int mask, unsigned int flags)
{
    if (!is_open(handle))
        return 0;
    scanner.options = (scanner.options & ~mask) | (flags & mask);
    return 1;
}

int ftrScanIsFingerPresent(void *handle, void *frame_parameters)
{
    const char *finger = getenv("FTR_FINGER_PRESENT");
    if (!is_open(handle))
        return 0;
    if (finger == NULL || strcmp(finger, "1") != 0)
    {
        errno = ENOENT;
        return 0;
    }
    return 1;
}

int ftrScanSetDiodesStatus(void *handle, unsigned char green, unsigned char red)
{
    if (!is_open(handle))
        return 0;
    scanner.green = green;
    scanner.red = red;
    return 1;
}

int ftrGetBaseInterfaceNumber(void)
{
    return base_interface;
}

int ftrSetBaseInterface(int number)
{
    base_interface = number;
    return 1;
}

int ftrSetLoggingFacilityLevel(unsigned int mask, unsigned int level, const char *file_name)
{
    if (level > 2)
    {
        errno = EINVAL;
        return 0;
    }
    log_mask = mask;
    log_level = level;
    return 1;
}
