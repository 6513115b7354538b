/* Stand-in for iphlpapi.dll as Jalmevik/src/Forest/base_function.cs calls it: SendARP,
 * declared there twice (byte[6] and ref Int64 for the MAC). No ARP request is sent. The MAC of
 * dest (an IPv4 address in network byte order, as inet_addr gives it) comes from the kernel's
 * ARP table, /proc/net/arp, skipping incomplete entries (flags 0) and all-zero MACs; or, when
 * dest is one of this host's own addresses, from that interface, since GetMac() asks for the
 * local address as Windows answers it. Found: 6 bytes into mac, *length = 6, 0 (NO_ERROR). Not
 * found: 67 (ERROR_BAD_NET_NAME, what Windows Vista and later give when no ARP reply comes).
 * A NULL pointer or *length < 6: 87 (ERROR_INVALID_PARAMETER). src is not used. */
#include <ifaddrs.h>
#include <stdio.h>
#include <string.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <netpacket/packet.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_PARAMETER 87

static int zero(const unsigned char *m)
{
    return (m[0] | m[1] | m[2] | m[3] | m[4] | m[5]) == 0;
}

static int from_arp(unsigned int dest, unsigned char *m)
{
    FILE *f = fopen("/proc/net/arp", "r");
    char line[256], ip[64];
    unsigned int type, flags, b[6];
    struct in_addr a;
    int i, found = 0;

    if (f == NULL)
        return 0;
    if (fgets(line, sizeof line, f) == NULL)   /* header */
        line[0] = '\0';
    while (!found && fgets(line, sizeof line, f) != NULL) {
        if (sscanf(line, "%63s %x %x %x:%x:%x:%x:%x:%x", ip, &type, &flags,
                   &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 9)
            continue;
        if (flags == 0 || inet_aton(ip, &a) == 0 || a.s_addr != dest)
            continue;
        for (i = 0; i < 6; i++)
            m[i] = (unsigned char)b[i];
        found = !zero(m);
    }
    fclose(f);
    return found;
}

static int from_interface(unsigned int dest, unsigned char *m)
{
    struct ifaddrs *list, *p, *q;
    int found = 0;

    if (getifaddrs(&list) != 0)
        return 0;
    for (p = list; p != NULL && !found; p = p->ifa_next) {
        if (p->ifa_addr == NULL || p->ifa_addr->sa_family != AF_INET
            || ((struct sockaddr_in *)p->ifa_addr)->sin_addr.s_addr != dest)
            continue;
        for (q = list; q != NULL && !found; q = q->ifa_next) {
            struct sockaddr_ll *ll = (struct sockaddr_ll *)q->ifa_addr;

            if (ll == NULL || ll->sll_family != AF_PACKET || ll->sll_halen != 6
                || strcmp(q->ifa_name, p->ifa_name) != 0)
                continue;
            memcpy(m, ll->sll_addr, 6);
            found = !zero(m);
        }
    }
    freeifaddrs(list);
    return found;
}

int SendARP(int dest, int src, void *mac, int *length)
{
    unsigned char m[6];

    (void)src;
    if (mac == NULL || length == NULL || *length < 6)
        return ERROR_INVALID_PARAMETER;
    if (!from_arp((unsigned int)dest, m) && !from_interface((unsigned int)dest, m))
        return ERROR_BAD_NET_NAME;
    memcpy(mac, m, 6);
    *length = 6;
    return NO_ERROR;
}
