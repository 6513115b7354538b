/* Stand-in for mwcyurf32.dll, the USB card reader driver that Elvatix.dev-EYE-U010/src/DeviceBaby.cs
 * calls. It simulates a reader with at most one Mifare S50 card (16 sectors x 4 blocks x 16
 * bytes) in its field.
 *
 * The card is the file named by the environment variable MWCYURF32_CARD. No variable, or no
 * such file, means no card. The file holds the 4 serial bytes, then the 64 blocks of 16 bytes
 * (1028 bytes in all). An empty file is a blank card: serial from the file's inode, block 0 =
 * serial + BCC, other data blocks zero, every trailer FF*6 FF 07 80 69 FF*6; the whole image is
 * written on its first write. A file of any other size is a card that does not answer. Each
 * rf_request (and rf_card) reads the file again, so changing the file changes the card; each
 * rf_write rewrites it at once. The serial goes to C# as an int whose low byte is serial byte 0.
 * The request mode is not looked at (DeviceBaby always asks for ALL; halted cards answer).
 *
 * Addresses are absolute block numbers 0..63, as DeviceBaby passes (secnum * 4 + blocknum),
 * for rf_authentication_key as well as rf_read/rf_write; authentication covers addr / 4.
 * DeviceBaby passes RequestMode.ALL (1) as the key mode, with its key A: modes 0 and 1 check
 * key A (trailer bytes 0..5); no caller uses key B, so other modes fail. Access bits are kept
 * but not enforced: key A opens all four blocks of its sector. As on a real card, block 0
 * cannot be written and key A reads back as zeros.
 *
 * Return codes: 0 success, 1 no card, 2 handle not open, 3 out of order (no request, select
 * or wrong serial), 4 authentication failed, 5 block not authenticated or read-only,
 * 6 card file not written, 7 bad argument. */
#include <fcntl.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define HANDLE 1
#define BLOCKS 64
#define IMAGE (4 + BLOCKS * 16)

enum { E_NOCARD = 1, E_HANDLE, E_ORDER, E_AUTH, E_ACCESS, E_WRITE, E_ARG };

static int opened;
static unsigned char card[IMAGE];   /* serial, then blocks */
static char path[4096];
static int present;                 /* card loaded by the last request */
static int selected;
static int authsector = -1;

static unsigned char *block(int addr)
{
    return card + 4 + addr * 16;
}

static int serial(void)
{
    return card[0] | card[1] << 8 | card[2] << 16 | (int)((unsigned)card[3] << 24);
}

static void blank(unsigned long ino)
{
    static const unsigned char trailer[16] = {
        0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x07,
        0x80, 0x69, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff
    };
    int i;

    memset(card, 0, sizeof card);
    for (i = 0; i < 4; i++)
        card[i] = (unsigned char)(ino >> (8 * i));
    memcpy(block(0), card, 4);
    block(0)[4] = card[0] ^ card[1] ^ card[2] ^ card[3];
    for (i = 3; i < BLOCKS; i += 4)
        memcpy(block(i), trailer, 16);
}

/* Reads the card file into card[]; returns 0 or E_NOCARD. */
static int load(void)
{
    const char *env = getenv("MWCYURF32_CARD");
    struct stat st;
    int fd, ok = 0;

    present = selected = 0;
    authsector = -1;
    if (env == NULL || *env == '\0' || strlen(env) >= sizeof path)
        return E_NOCARD;
    fd = open(env, O_RDONLY);
    if (fd < 0)
        return E_NOCARD;
    if (fstat(fd, &st) == 0) {
        if (st.st_size == 0) {
            blank((unsigned long)st.st_ino);
            ok = 1;
        } else if (st.st_size == IMAGE) {
            ok = read(fd, card, IMAGE) == IMAGE;
        }
    }
    close(fd);
    if (!ok)
        return E_NOCARD;
    strcpy(path, env);
    present = 1;
    return 0;
}

/* Writes card[] back to the file the card was loaded from; returns 0 or E_WRITE. */
static int save(void)
{
    int fd = open(path, O_WRONLY);
    int ok;

    if (fd < 0)
        return E_WRITE;
    ok = pwrite(fd, card, IMAGE, 0) == IMAGE;
    if (close(fd) != 0)
        ok = 0;
    return ok ? 0 : E_WRITE;
}

int rf_usb_cy_init(void)
{
    opened = 1;
    return HANDLE;
}

short rf_usb_cy_exit(int dev)
{
    if (dev != HANDLE || !opened)
        return E_HANDLE;
    opened = present = selected = 0;
    authsector = -1;
    return 0;
}

/* DeviceBaby passes a 20-byte buffer and no length. */
short rf_get_status(int dev, unsigned char *buffer)
{
    static const char model[] = "MWCYURF32-STANDIN";

    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (buffer == NULL)
        return E_ARG;
    memcpy(buffer, model, sizeof model);
    return 0;
}

short rf_srd_snr(int dev, int len, unsigned char *buffer)
{
    static const char snr[] = "STANDIN-0001";
    int i;

    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (buffer == NULL || len < 0)
        return E_ARG;
    for (i = 0; i < len; i++)
        buffer[i] = (unsigned char)(i < (int)sizeof snr ? snr[i] : 0);
    return 0;
}

short rf_beep(int dev, int xsec)
{
    (void)xsec;
    return dev == HANDLE && opened ? 0 : E_HANDLE;
}

short rf_request(int dev, unsigned char mode, short *type)
{
    int rc;

    (void)mode;
    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (type == NULL)
        return E_ARG;
    rc = load();
    if (rc == 0)
        *type = 0x0004;   /* M1_S50 */
    return (short)rc;
}

short rf_anticoll(int dev, unsigned char bc, int *sn)
{
    (void)bc;
    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (sn == NULL)
        return E_ARG;
    if (!present)
        return E_ORDER;
    *sn = serial();
    return 0;
}

short rf_select(int dev, int sn, unsigned char *size)
{
    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (size == NULL)
        return E_ARG;
    if (!present || sn != serial())
        return E_ORDER;
    selected = 1;
    authsector = -1;
    *size = 8;
    return 0;
}

short rf_card(int dev, unsigned char mode, int *sn)
{
    short type;
    unsigned char size;
    short rc = rf_request(dev, mode, &type);

    if (rc == 0)
        rc = rf_anticoll(dev, 0, sn);
    if (rc == 0)
        rc = rf_select(dev, *sn, &size);
    return rc;
}

short rf_authentication_key(int dev, unsigned char mode, unsigned char addr,
                            const unsigned char *key)
{
    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (!selected)
        return E_ORDER;
    authsector = -1;
    if (key == NULL || addr >= BLOCKS || mode > 1)
        return E_AUTH;
    if (memcmp(block(addr | 3), key, 6) != 0)
        return E_AUTH;
    authsector = addr / 4;
    return 0;
}

short rf_read(int dev, unsigned char addr, unsigned char *data)
{
    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (data == NULL || addr >= BLOCKS)
        return E_ARG;
    if (!selected || authsector != addr / 4)
        return E_ACCESS;
    memcpy(data, block(addr), 16);
    if ((addr & 3) == 3)
        memset(data, 0, 6);
    return 0;
}

short rf_write(int dev, unsigned char addr, const unsigned char *data)
{
    unsigned char old[16];
    short rc;

    if (dev != HANDLE || !opened)
        return E_HANDLE;
    if (data == NULL || addr >= BLOCKS)
        return E_ARG;
    if (!selected || authsector != addr / 4 || addr == 0)
        return E_ACCESS;
    memcpy(old, block(addr), 16);
    memcpy(block(addr), data, 16);
    rc = (short)save();
    if (rc != 0)
        memcpy(block(addr), old, 16);
    return rc;
}

short rf_halt(int dev)
{
    if (dev != HANDLE || !opened)
        return E_HANDLE;
    selected = 0;
    authsector = -1;
    return 0;
}
