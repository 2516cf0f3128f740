/* Stand-in for the two kernel32.dll calls of CreatorHub.cs, built into libkernel32.so where the OS is
   not Windows. A Windows module cannot be loaded here, so LoadLibrary opens the file and returns a
   handle for it, or NULL with errno set; FreeLibrary releases it. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>

void *LoadLibraryW(const uint16_t *path)
{
    /* The path arrives as UTF-16 (CharSet.Unicode); fopen takes UTF-8. */
    char name[4096], *out = name;
    size_t in = 0, left = sizeof name - 1;
    while (path[in]) in++;
    in *= sizeof *path;
    iconv_t utf8 = iconv_open("UTF-8", "UTF-16LE");
    size_t done = iconv(utf8, (char **)&path, &in, &out, &left);
    iconv_close(utf8);
    if (done == (size_t)-1) return NULL;
    *out = 0;
    return fopen(name, "rb");
}

int FreeLibrary(void *module)
{
    return fclose(module) == 0;
}
