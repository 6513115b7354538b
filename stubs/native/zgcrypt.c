/* Stand-in for zgcrypt.dll as Jalmevik/src/Forest/base_function.cs calls it: md5(source,
 * output) for jalmevikMD5, which reads the first 32 characters of output and ignores the
 * return value. The MD5 of strlen(source) bytes of source (UTF-8, as Mono passes it) goes into
 * output as 32 lowercase hex digits and a NUL. Returns 0, or -1 with output left alone. */
#include <string.h>
#include <openssl/evp.h>

int md5(const char *source, char *output)
{
    unsigned char digest[EVP_MAX_MD_SIZE];
    unsigned int len, i;

    if (source == NULL || output == NULL
        || !EVP_Digest(source, strlen(source), digest, &len, EVP_md5(), NULL) || len != 16)
        return -1;
    for (i = 0; i < len; i++) {
        output[2 * i] = "0123456789abcdef"[digest[i] >> 4];
        output[2 * i + 1] = "0123456789abcdef"[digest[i] & 15];
    }
    output[32] = '\0';
    return 0;
}
