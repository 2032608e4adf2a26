/*
 * Stand-in for Windows' user32, not the real library: the four calls that Native.cs imports, so
 * the app runs under Mono where there is no Windows host. Every window reads 96 DPI, Windows'
 * "show animations" reads on, releasing the mouse capture succeeds, and the caption-drag message
 * starts no move loop and returns 0, so a press on the glass acts as a click.
 */
#include <stdint.h>

unsigned int GetDpiForWindow(void *window) { return 96; }

int SystemParametersInfoW(unsigned int action, unsigned int parameter, int *value, unsigned int update) {
    *value = 1;
    return 1;
}

int ReleaseCapture(void) { return 1; }

intptr_t SendMessageW(void *window, unsigned int message, intptr_t wParam, intptr_t lParam) { return 0; }
