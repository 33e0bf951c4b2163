/*
 * Part of the native stand-ins (nxcapi.c, advapi32.c): strings arrive from DllImport as UTF-16
 * (LPWStr), and the C library's file calls take UTF-8.
 */
#include <stdint.h>
#include <string.h>

/* UTF-16 (may be NULL) to UTF-8 in out (size n). */
static void to_utf8(const uint16_t *s, char *out, size_t n)
{
    size_t o = 0;
    for (; s && *s; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        }
        static const unsigned char lead[] = {0, 0, 0xC0, 0xE0, 0xF0};
        char b[4];
        int len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        for (int i = len - 1; i > 0; i--, c >>= 6)
            b[i] = (char)(0x80 | (c & 0x3F));
        b[0] = (char)(lead[len] | c);
        if (o + len >= n)
            break;
        memcpy(out + o, b, len);
        o += len;
    }
    out[o] = 0;
}
