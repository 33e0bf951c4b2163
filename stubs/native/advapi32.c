/*
 * Stand-in for the Windows advapi32.dll calls the program makes (Mono loads libadvapi32.so for
 * DllImport("advapi32.dll")): LogonUserW, CredReadW and CredFree, plus kernel32's CloseHandle
 * (SharedCS.dll.config maps kernel32.dll here). Signatures and the CREDENTIALW layout are as on
 * Windows (BOOL is a 4-byte int, strings are UTF-16 = uint16_t; pointer-sized fields follow the
 * platform, so 64-bit and 32-bit layouts both match). Failures return FALSE and set errno to the
 * Win32 error code, which Mono hands to Marshal.GetLastWin32Error for SetLastError imports.
 *
 * LogonUserW: checks a logon against the users file named by NX_LOGON_USERS. One user a line,
 *   "NAME<TAB>PASSWORD" in UTF-8, where NAME is "DOMAIN\user" (the domain exactly as callers pass
 *   it, e.g. "." or "CONTOSO") or, for a call without a domain, "user" or "user@domain". Names
 *   compare ignoring ASCII case, passwords exactly; empty lines and lines starting with '#' are
 *   skipped. The logon type and provider are not checked. Failure: ERROR_LOGON_FAILURE (1326).
 * CredReadW: the Credential Manager is the folder named by NX_CREDENTIALS_DIR, one generic
 *   credential (CRED_TYPE_GENERIC) per file, the file name being the target name. The file is UTF-8
 *   text: first line the user name, second line the password (stored in CredentialBlob as UTF-16
 *   without terminator, as Windows programs store passwords). LastWritten is the file's time.
 *   No such file, or another type: ERROR_NOT_FOUND (1168). The result is freed with CredFree.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "utf16.h"

#define ERROR_NOT_FOUND 1168
#define ERROR_LOGON_FAILURE 1326
#define CRED_TYPE_GENERIC 1
#define CRED_PERSIST_LOCAL_MACHINE 2

typedef int BOOL;
typedef uint16_t WCHAR;

typedef struct
{
    uint32_t dwLowDateTime;
    uint32_t dwHighDateTime;
} FILETIME;

typedef struct
{
    uint32_t Flags;
    uint32_t Type;
    WCHAR *TargetName;
    WCHAR *Comment;
    FILETIME LastWritten;
    uint32_t CredentialBlobSize;
    uint8_t *CredentialBlob;
    uint32_t Persist;
    uint32_t AttributeCount;
    void *Attributes;
    WCHAR *TargetAlias;
    WCHAR *UserName;
} CREDENTIALW;

/* UTF-8 to UTF-16 in out (room for n units, may be NULL to count); returns the units needed
   without the terminator. */
static size_t to_utf16(const char *s, WCHAR *out, size_t n)
{
    size_t o = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p)
    {
        uint32_t c = *p++;
        static const uint32_t mask[] = {0x7F, 0x1F, 0x0F, 0x07};
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= mask[more];
        while (more-- && (*p & 0xC0) == 0x80)
            c = (c << 6) | (*p++ & 0x3F);
        WCHAR u[2];
        int len = 1;
        if (c >= 0x10000)
        {
            u[0] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
            u[1] = (WCHAR)(0xDC00 + ((c - 0x10000) & 0x3FF));
            len = 2;
        }
        else
            u[0] = (WCHAR)c;
        for (int i = 0; i < len; i++, o++)
            if (out && o < n)
                out[o] = u[i];
    }
    if (out && o < n)
        out[o] = 0;
    return o;
}

static void chomp(char *s)
{
    s[strcspn(s, "\r\n")] = 0;
}

static int same_name(const char *a, const char *b)
{
    for (; *a && *b; a++, b++)
    {
        char x = (*a >= 'A' && *a <= 'Z') ? *a + 32 : *a;
        char y = (*b >= 'A' && *b <= 'Z') ? *b + 32 : *b;
        if (x != y)
            return 0;
    }
    return *a == *b;
}

BOOL LogonUserW(const WCHAR *user, const WCHAR *domain, const WCHAR *password, uint32_t logonType,
                uint32_t logonProvider, void **token)
{
    char name[1024], pass[512], line[2048];
    const char *path = getenv("NX_LOGON_USERS");
    FILE *f = path ? fopen(path, "r") : NULL;
    BOOL ok = 0;

    *token = NULL;
    if (domain && *domain)
    {
        to_utf8(domain, name, sizeof name - 512);
        strcat(name, "\\");
    }
    else
        name[0] = 0;
    to_utf8(user, name + strlen(name), 512);
    to_utf8(password, pass, sizeof pass);

    while (f && !ok && fgets(line, sizeof line, f))
    {
        chomp(line);
        char *tab = strchr(line, '\t');
        if (line[0] == '#' || !tab)
            continue;
        *tab = 0;
        ok = same_name(line, name) && 0 == strcmp(tab + 1, pass);
    }
    if (f)
        fclose(f);
    if (!ok)
    {
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }
    *token = malloc(1);
    return 1;
}

BOOL CloseHandle(void *handle)
{
    free(handle);
    return 1;
}

BOOL CredReadW(const WCHAR *target, uint32_t type, uint32_t flags, CREDENTIALW **credential)
{
    char path[4096], user[1024] = "", pass[1024] = "";
    const char *dir = getenv("NX_CREDENTIALS_DIR");
    struct stat st;
    FILE *f = NULL;

    *credential = NULL;
    if (dir && type == CRED_TYPE_GENERIC)
    {
        size_t len = (size_t)snprintf(path, sizeof path, "%s/", dir);
        to_utf8(target, path + len, sizeof path - len);
        f = fopen(path, "r");
    }
    if (!f || fstat(fileno(f), &st) != 0 || !S_ISREG(st.st_mode))
    {
        if (f)
            fclose(f);
        errno = ERROR_NOT_FOUND;
        return 0;
    }
    if (fgets(user, sizeof user, f))
        chomp(user);
    if (fgets(pass, sizeof pass, f))
        chomp(pass);
    fclose(f);

    /* One block, freed by CredFree: the struct, then target name, user name and password. */
    size_t nTarget = 0, nUser = to_utf16(user, NULL, 0), nPass = to_utf16(pass, NULL, 0);
    while (target[nTarget])
        nTarget++;
    CREDENTIALW *c = calloc(1, sizeof *c + (nTarget + nUser + nPass + 2) * sizeof(WCHAR));
    WCHAR *p = (WCHAR *)(c + 1);

    c->Type = type;
    c->TargetName = p;
    memcpy(p, target, (nTarget + 1) * sizeof(WCHAR));
    p += nTarget + 1;
    c->UserName = p;
    to_utf16(user, p, nUser + 1);
    p += nUser + 1;
    c->CredentialBlob = (uint8_t *)p;
    c->CredentialBlobSize = (uint32_t)(nPass * sizeof(WCHAR));
    to_utf16(pass, p, nPass);
    uint64_t ft = ((uint64_t)st.st_mtime + 11644473600ULL) * 10000000ULL;
    c->LastWritten.dwLowDateTime = (uint32_t)ft;
    c->LastWritten.dwHighDateTime = (uint32_t)(ft >> 32);
    c->Persist = CRED_PERSIST_LOCAL_MACHINE;
    *credential = c;
    return 1;
}

void CredFree(void *buffer)
{
    free(buffer);
}
