/* Stand-in for Windows' user32.dll, built into libuser32.so beside the SAP2000 stand-in when not on
 * Windows, where Mono finds it for the plugin's [DllImport("user32.dll")]. This machine has no SAP2000
 * main window, so EnumWindows enumerates none and the plugin takes its own floating-window path.
 * Only the call the plugin makes on that path. */

typedef int (*each_window)(void *window, void *data);

int EnumWindows(each_window each, void *data)
{
    (void)each;
    (void)data;
    return 1;
}
