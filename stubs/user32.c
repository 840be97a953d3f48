/* Stand-in for the Windows taskbar's FlashWindow (user32.dll): Mono loads it as libuser32.so
   beside PHPLive.exe. It prints each call instead of flashing the taskbar button. */
#include <stdio.h>

int FlashWindow(void *window, int invert)
{
    printf("FlashWindow %p %d\n", window, invert);
    fflush(stdout);
    return 1;
}
