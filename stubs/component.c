/* Stand-in for a COM component, built once for each with its own CLSID: DllRegisterServer creates
   the key HKCR\CLSID\{CLSID} in Mono's registry store, one folder a key, names lower-cased. */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define SELFREG_E_CLASS 0x80040201

unsigned DllRegisterServer(void)
{
    const char *store = getenv("MONO_REGISTRY_PATH");
    char path[4096], *c;
    if (!store || snprintf(path, sizeof path, "%s/ClassesRoot/clsid/%s/", store, CLSID) >= (int)sizeof path)
        return SELFREG_E_CLASS;
    for (c = path + strlen(path) - strlen(CLSID) - 1; *c; c++)
        *c = tolower((unsigned char)*c);
    for (c = path + 1; *c; c++)
        if (*c == '/') {
            *c = 0;
            if (mkdir(path, 0755) != 0 && errno != EEXIST)
                return SELFREG_E_CLASS;
            *c = '/';
        }
    return 0; /* S_OK */
}
