/* Stand-in for kernel32.dll as Jalmevik/src/Forest/base_function.cs calls it:
 * GetPrivateProfileString and WritePrivateProfileString on INI files, and SetLocalTime.
 *
 * INI rules kept from Windows: section and key names match case-insensitively around trimmed
 * blanks; the first matching section and key win; lines starting with ';' are comments; a value
 * is trimmed and loses one pair of enclosing quotes; a missing file, section or key gives the
 * default, less its trailing blanks; the result is cut to nSize - 1 bytes and its length is
 * returned. A write replaces the key's line, or adds the key after the section's last entry,
 * or adds the section at the end, creating the file if need be; other lines are kept as they
 * are and new lines end in CR LF. NULL names (listing, deleting) are not offered: no caller uses
 * them. Strings are bytes as Mono passes them (UTF-8). '\' in file names becomes '/', since the
 * callers build "dir\name.ini"; a name without a directory is taken from the current one.
 *
 * SetLocalTime leaves the clock alone and reports failure. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NONE ((size_t)-1)

struct hit {
    int section;        /* the section was found */
    size_t keyline;     /* start of the key's line, or NONE */
    size_t keyend;      /* end of that line, before its line break */
    size_t val, vallen; /* the key's value, trimmed */
    size_t insert;      /* just past the section's last entry (or header) and its line break */
};

/* Copies file into buf with '\' turned into '/'; 0 when it does not fit. */
static int unixpath(const char *file, char *buf, size_t size)
{
    size_t i, n = strlen(file);

    if (n >= size)
        return 0;
    for (i = 0; i <= n; i++)
        buf[i] = file[i] == '\\' ? '/' : file[i];
    return 1;
}

/* The whole file, or NULL with errno ENOENT when it is missing, other errno when unreadable. */
static char *slurp(const char *path, size_t *n)
{
    FILE *f = fopen(path, "rb");
    char *b = NULL;
    long size;

    if (f == NULL)
        return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (size = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0) {
        b = malloc((size_t)size + 1);
        if (b != NULL && fread(b, 1, (size_t)size, f) != (size_t)size) {
            free(b);
            b = NULL;
        }
        *n = (size_t)size;
    }
    fclose(f);
    if (b == NULL)
        errno = EIO;
    return b;
}

static int blank(char c)
{
    return c == ' ' || c == '\t';
}

static void trim(const char *b, size_t *s, size_t *e)
{
    while (*s < *e && blank(b[*s]))
        (*s)++;
    while (*e > *s && blank(b[*e - 1]))
        (*e)--;
}

static int same(const char *b, size_t s, size_t e, const char *name)
{
    return strlen(name) == e - s && strncasecmp(b + s, name, e - s) == 0;
}

static void scan(const char *b, size_t n, const char *app, const char *key, struct hit *h)
{
    size_t pos = 0, s, e, end, next, c;
    int in = 0;

    memset(h, 0, sizeof *h);
    h->keyline = NONE;
    while (pos < n) {
        s = pos;
        for (e = s; e < n && b[e] != '\n'; e++)
            ;
        next = e < n ? e + 1 : e;
        if (e > s && b[e - 1] == '\r')
            e--;
        end = e;
        trim(b, &s, &e);
        if (s < e && b[s] == '[') {
            if (in)
                break;
            for (c = s + 1; c < e && b[c] != ']'; c++)
                ;
            s++;
            trim(b, &s, &c);
            if (same(b, s, c, app)) {
                in = h->section = 1;
                h->insert = next;
            }
        } else if (in && s < e && b[s] != ';') {
            h->insert = next;
            for (c = s; c < e && b[c] != '='; c++)
                ;
            if (c < e) {
                size_t ke = c, vs = c + 1;

                trim(b, &s, &ke);
                trim(b, &vs, &e);
                if (same(b, s, ke, key)) {
                    h->keyline = pos;
                    h->keyend = end;
                    h->val = vs;
                    h->vallen = e - vs;
                    return;
                }
            }
        }
        pos = next;
    }
}

int GetPrivateProfileString(const char *app, const char *key, const char *def,
                            char *out, int size, const char *file)
{
    char path[4096];
    const char *v = def != NULL ? def : "";
    size_t len, n = strlen(v);
    char *b = NULL;
    struct hit h;

    if (out == NULL || size <= 0)
        return 0;
    while (n > 0 && blank(v[n - 1]))
        n--;
    if (app != NULL && key != NULL && file != NULL && unixpath(file, path, sizeof path)
        && (b = slurp(path, &len)) != NULL) {
        scan(b, len, app, key, &h);
        if (h.keyline != NONE) {
            v = b + h.val;
            n = h.vallen;
            if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) {
                v++;
                n -= 2;
            }
        }
    }
    if (n > (size_t)size - 1)
        n = (size_t)size - 1;
    memcpy(out, v, n);
    out[n] = '\0';
    free(b);
    return (int)n;
}

int WritePrivateProfileString(const char *app, const char *key, const char *value,
                              const char *file)
{
    char path[4096];
    size_t n = 0;
    char *b;
    struct hit h;
    FILE *f;
    int ok;

    if (app == NULL || key == NULL || value == NULL || file == NULL
        || !unixpath(file, path, sizeof path))
        return 0;
    b = slurp(path, &n);
    if (b == NULL) {
        if (errno != ENOENT)
            return 0;
        n = 0;
    }
    scan(b != NULL ? b : "", n, app, key, &h);
    f = fopen(path, "wb");
    if (f == NULL) {
        free(b);
        return 0;
    }
    if (h.keyline != NONE) {
        fwrite(b, 1, h.keyline, f);
        fprintf(f, "%s=%s", key, value);
        fwrite(b + h.keyend, 1, n - h.keyend, f);
    } else if (h.section) {
        fwrite(b, 1, h.insert, f);
        fprintf(f, "%s%s=%s\r\n", b[h.insert - 1] == '\n' ? "" : "\r\n", key, value);
        fwrite(b + h.insert, 1, n - h.insert, f);
    } else {
        if (n > 0)
            fwrite(b, 1, n, f);
        fprintf(f, "%s[%s]\r\n%s=%s\r\n", n > 0 && b[n - 1] != '\n' ? "\r\n" : "",
                app, key, value);
    }
    ok = !ferror(f);
    if (fclose(f) != 0)
        ok = 0;
    free(b);
    return ok;
}

/* Mono passes the SYSTEMTIME by reference; it is not read. */
int SetLocalTime(const void *time)
{
    (void)time;
    return 0;
}
