/*
 * Stand-in, for Linux, for the two Windows loader functions that NVIDIA.Win32.Kernel32.NativeMethods
 * declares: LoadLibrary opens a library with dlopen (a bare file name is looked for in the current
 * folder first, as Windows does) and GetProcAddress finds an export with dlsym.
 * Built into libkernel32.so beside the assemblies, where the runtime's probing finds "kernel32".
 */
#include <dlfcn.h>
#include <limits.h>
#include <stdlib.h>

void *LoadLibrary(const char *file_name)
{
    char resolved[PATH_MAX];
    if (file_name == NULL)
        return NULL;
    /* A file found from the current folder is opened by its full path, so that libraries of the
       same name in different folders stay apart. */
    if (realpath(file_name, resolved) != NULL)
        return dlopen(resolved, RTLD_NOW);
    return dlopen(file_name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *proc_name)
{
    return module == NULL || proc_name == NULL ? NULL : dlsym(module, proc_name);
}
