/* Stand-in for Windows' kernel32.dll: the four calls that src/RegisterDll.cs imports, over dlopen. */
#include <dlfcn.h>
#include <stdint.h>

void *LoadLibrary(const char *name)
{
    return dlopen(name, RTLD_NOW);
}

void *LoadLibraryExW(const uint16_t *name, void *file, uint32_t flags)
{
    char path[4096], *p = path;
    for (; *name && p < path + sizeof path - 3; name++)
        if (*name < 0x80) *p++ = *name;
        else if (*name < 0x800) *p++ = 0xC0 | *name >> 6, *p++ = 0x80 | (*name & 0x3F);
        else *p++ = 0xE0 | *name >> 12, *p++ = 0x80 | (*name >> 6 & 0x3F), *p++ = 0x80 | (*name & 0x3F);
    *p = 0;
    return LoadLibrary(path);
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : 0;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
