/* Stand-in for user32.dll's foreground-window calls that SendKeyEvents makes, built into
 * libuser32.so off Windows. The window in front is the one whose title the environment variable
 * FOREGROUND_WINDOW holds; unset, no window is in front. */
#include <stdlib.h>
#include <string.h>

void *GetForegroundWindow(void)
{
    return getenv("FOREGROUND_WINDOW");
}

int GetWindowText(void *window, char *text, int count)
{
    const char *title = getenv("FOREGROUND_WINDOW");
    if (window == NULL || title == NULL || count <= 0)
        return 0;
    strncpy(text, title, count - 1);
    text[count - 1] = '\0';
    return (int)strlen(text);
}
