/* Stand-in for kernel32.dll (what DllInvoke imports): LoadLibrary, GetProcAddress, FreeLibrary,
   SetDllDirectory and FormatMessage over dlopen/dlsym/dlclose. Strings arrive as UTF-8; a failed load
   leaves an errno code for FormatMessage (the loader's own text goes to stderr). Mono is pointed here by
   the dllmap in DALMELIO.Extension.MidaDor.dll.config (its global config sends kernel32.dll to __Internal). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define FORMAT_MESSAGE_ALLOCATE_BUFFER 0x100
#define FORMAT_MESSAGE_FROM_SYSTEM 0x1000

static char dll_dir[4096]; /* SetDllDirectory's folder, "" = none */

static int copy_path(char *dest, size_t size, const char *src)
{
    char *p;
    if (strlen(src) >= size) return 0;
    strcpy(dest, src);
    for (p = dest; *p; p++)
        if (*p == '\\') *p = '/';
    return 1;
}

int SetDllDirectory(const char *path)
{
    if (!copy_path(dll_dir, sizeof dll_dir, path ? path : "")) {
        dll_dir[0] = 0;
        errno = ENAMETOOLONG;
        return 0;
    }
    return 1;
}

void *LoadLibrary(const char *path)
{
    char name[4096], full[8200];
    void *lib = NULL;
    if (!path || !copy_path(name, sizeof name, path)) {
        errno = EINVAL;
        return NULL;
    }
    /* A bare name is looked for in the SetDllDirectory folder first, then on the loader's search path. */
    if (!strchr(name, '/') && dll_dir[0]) {
        snprintf(full, sizeof full, "%s/%s", dll_dir, name);
        if (access(full, F_OK) == 0) lib = dlopen(full, RTLD_NOW | RTLD_LOCAL);
    }
    if (!lib) lib = dlopen(name, RTLD_NOW | RTLD_LOCAL);
    if (!lib) {
        fprintf(stderr, "LoadLibrary: %s\n", dlerror());
        errno = strchr(name, '/') && access(name, F_OK) == 0 ? ENOEXEC : ENOENT;
    }
    return lib;
}

void *GetProcAddress(void *lib, const char *name)
{
    if (!lib || !name) {
        errno = EINVAL;
        return NULL;
    }
    return dlsym(lib, name);
}

int FreeLibrary(void *lib)
{
    return lib && dlclose(lib) == 0;
}

/* Only the system message table (FROM_SYSTEM), which is strerror's here. With ALLOCATE_BUFFER *buf gets a malloc'd copy (the caller frees it),
   otherwise buf is a buffer of size chars. Returns the length, 0 when the code has no text. */
unsigned FormatMessage(unsigned flags, void **source, unsigned id, unsigned lang, char **buf, unsigned size, void **args)
{
    const char *text;
    size_t len;
    (void)source; (void)lang; (void)args;
    if (!(flags & FORMAT_MESSAGE_FROM_SYSTEM) || !buf) {
        errno = EINVAL;
        return 0;
    }
    text = strerror((int)id);
    if (!strncmp(text, "Unknown error", 13)) return 0;
    len = strlen(text);
    if (flags & FORMAT_MESSAGE_ALLOCATE_BUFFER) {
        if (!(*buf = strdup(text))) return 0;
    } else {
        if (len >= size) return 0;
        memcpy(buf, text, len + 1);
    }
    return (unsigned)len;
}
