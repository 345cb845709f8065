/* Stand-in for the Windows API calls of Launcher.exe (kernel32.dll, user32.dll) under Mono:
   no console, no windows; each call prints its name and arguments to stderr. */
#include <stdio.h>

int AttachConsole(int process) { fprintf(stderr, "AttachConsole(%d)\n", process); return 0; }
int IsIconic(void *window) { fprintf(stderr, "IsIconic(%p)\n", window); return 0; }
int ShowWindowAsync(void *window, int show) { fprintf(stderr, "ShowWindowAsync(%p, %d)\n", window, show); return 1; }
int SetForegroundWindow(void *window) { fprintf(stderr, "SetForegroundWindow(%p)\n", window); return 1; }
