/* Stand-in for the two kernel32.dll calls that AlnoNix.UsbIO makes on Windows: LoadLibrary over
   dlopen and FreeLibrary over dlclose. A name without a path is looked for beside this library
   first, where the build places FTD2XX.DLL. The build compiles it with the machine's cc into
   kernel32.dll.so, a name the runtime's probing finds for "kernel32.dll". */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    Dl_info info;
    char path[4096];

    if (strchr(name, '/') == NULL && dladdr((void *)LoadLibrary, &info) != 0 && info.dli_fname != NULL)
    {
        const char *slash = strrchr(info.dli_fname, '/');
        if (slash != NULL)
        {
            snprintf(path, sizeof path, "%.*s/%s", (int)(slash - info.dli_fname), info.dli_fname, name);
            void *handle = dlopen(path, RTLD_NOW);
            if (handle != NULL)
                return handle;
        }
    }
    return dlopen(name, RTLD_NOW);
}

int FreeLibrary(void *handle)
{
    return handle != NULL && dlclose(handle) == 0;
}
