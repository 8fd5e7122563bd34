/* Stand-in for the kernel32.dll and user32.dll functions that NativeMethods imports, which Mono
 * on Linux lacks. Built by DalnoNia.csproj into libwin32stub.so and mapped by DalnoNia.dll.config. */
#include <unistd.h>

void *GetCurrentProcess(void)
{
    return (void *)-1; /* the current-process pseudo handle */
}

int TerminateProcess(void *process, unsigned int exitCode)
{
    (void)process;
    _exit((int)exitCode);
}

int SetWindowPos(void *hwnd, void *insertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
    (void)hwnd; (void)insertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}
