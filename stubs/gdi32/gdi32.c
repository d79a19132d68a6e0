/* Stand-in for the display device context of Windows' gdi32.dll, built as libgdi32.so, to which
 * Monitor.Client.dll.config sends Monitor.Client's gdi32 calls under Mono. CreateDC opens the X
 * display and DeleteDC closes it; GetDeviceCaps answers VERTRES (10) and DESKTOPVERTRES (117) with
 * its screen height, as X has no DPI scaling, and 0 for any other index or without a display. */
#include <X11/Xlib.h>

void *CreateDC(const void *driver, const void *device, const void *output, const void *initData)
{
    return XOpenDisplay(NULL);
}

int GetDeviceCaps(void *hdc, int index)
{
    Display *display = hdc;

    if (display == NULL || (index != 10 && index != 117))
        return 0;
    return DisplayHeight(display, DefaultScreen(display));
}

int DeleteDC(void *hdc)
{
    return hdc != NULL && XCloseDisplay(hdc) == 0;
}
