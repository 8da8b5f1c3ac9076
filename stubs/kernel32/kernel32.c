/* Stand-in for kernel32.dll's CreateSymbolicLinkW (Windows API) under Mono: makes a POSIX symbolic
   link. Built by .ci/run into libkernel32.so and mapped by the <dllmap> in 012's mivaVel.dll.config. */
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

/* UTF-16 (as Mono marshals CharSet.Unicode strings) to a new UTF-8 string. */
static char *to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    if (!out) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* dwFlags (1 = directory) needs no counterpart: a POSIX link serves files and directories alike. */
unsigned char CreateSymbolicLinkW(const uint16_t *lpSymlinkFileName, const uint16_t *lpTargetFileName, uint32_t dwFlags)
{
    (void)dwFlags;
    char *link = to_utf8(lpSymlinkFileName), *target = to_utf8(lpTargetFileName);
    int ok = link && target && symlink(target, link) == 0;
    free(link);
    free(target);
    return ok ? 1 : 0;
}
