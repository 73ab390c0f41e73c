/*
 * Stand-in for the native BrMIBCommunication.dll that 007 MIBCommunicationService calls:
 * GetRequestInt / SetRequestInt (cdecl, ANSI strings) do an SNMP v1 integer GET / SET of one
 * object on the destination's UDP port 161 (community "public" for GET, "internal" for SET).
 * Return value: the reply's SNMP error status (0 no error, 2 noSuchName, ...), or
 * -1 no reply (timeout, port unreachable), -2 bad argument, -3 reply without an INTEGER.
 * Built as libBrMIBCommunication.so, which Mono loads for "BrMIBCommunication.dll".
 */
#include <arpa/inet.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define SNMP_PORT 161
#define TIMEOUT_MS 1000
#define TRY_COUNT 3

static int request_id = 1;

/* Appends tag, length and content at out[*pos]; returns 0, or -1 when it does not fit. */
static int put_tlv(unsigned char *out, int size, int *pos, unsigned char tag, const unsigned char *content, int len)
{
    int need = 1 + (len < 0x80 ? 1 : 3) + len;
    if (*pos + need > size) return -1;
    out[(*pos)++] = tag;
    if (len < 0x80) {
        out[(*pos)++] = (unsigned char)len;
    } else {
        out[(*pos)++] = 0x82;
        out[(*pos)++] = (unsigned char)(len >> 8);
        out[(*pos)++] = (unsigned char)len;
    }
    memcpy(out + *pos, content, len);
    *pos += len;
    return 0;
}

static int put_int(unsigned char *out, int size, int *pos, long value)
{
    unsigned char buf[8];
    int n = 0, i;
    unsigned char tmp[8];
    do {
        tmp[n++] = (unsigned char)(value & 0xFF);
        value >>= 8;
    } while (!((value == 0 && !(tmp[n - 1] & 0x80)) || (value == -1 && (tmp[n - 1] & 0x80))));
    for (i = 0; i < n; i++) buf[i] = tmp[n - 1 - i];
    return put_tlv(out, size, pos, 0x02, buf, n);
}

static int put_oid(unsigned char *out, int size, int *pos, const char *oid)
{
    unsigned char buf[128];
    unsigned long parts[64];
    int count = 0, n = 0, i;
    const char *p = oid;
    while (*p && count < 64) {
        char *end;
        if (*p == '.') { p++; continue; }
        parts[count++] = strtoul(p, &end, 10);
        if (end == p) return -1;
        p = end;
    }
    if (count < 2) return -1;
    buf[n++] = (unsigned char)(parts[0] * 40 + parts[1]);
    for (i = 2; i < count; i++) {
        unsigned char groups[5];
        int g = 0;
        unsigned long v = parts[i];
        do { groups[g++] = v & 0x7F; v >>= 7; } while (v);
        while (g > 0) {
            if (n >= (int)sizeof buf) return -1;
            g--;
            buf[n++] = groups[g] | (g ? 0x80 : 0);
        }
    }
    return put_tlv(out, size, pos, 0x06, buf, n);
}

/* Reads the TLV at *pos; sets *tag, *content, *len and moves *pos past it. */
static int get_tlv(const unsigned char *in, int size, int *pos, unsigned char *tag, const unsigned char **content, int *len)
{
    int l, i;
    if (*pos + 2 > size) return -1;
    *tag = in[(*pos)++];
    l = in[(*pos)++];
    if (l & 0x80) {
        int count = l & 0x7F;
        if (count > 2 || *pos + count > size) return -1;
        for (l = 0, i = 0; i < count; i++) l = (l << 8) | in[(*pos)++];
    }
    if (*pos + l > size) return -1;
    *content = in + *pos;
    *len = l;
    *pos += l;
    return 0;
}

static long to_int(const unsigned char *c, int len)
{
    long v = (len > 0 && (c[0] & 0x80)) ? -1 : 0;
    int i;
    for (i = 0; i < len; i++) v = (v << 8) | c[i];
    return v;
}

/* Builds the request; returns its length or -1. */
static int build(unsigned char *out, int size, int pdu_tag, int id, const char *community, const char *oid, int set, int value)
{
    unsigned char vb[256], list[260], pdu[300];
    int vbn = 0, listn = 0, pdun = 0, n = 0;
    unsigned char msg[320];
    int msgn = 0;
    static const unsigned char null_value[1];
    if (put_oid(vb, sizeof vb, &vbn, oid) < 0) return -1;
    if (set ? put_int(vb, sizeof vb, &vbn, value) : put_tlv(vb, sizeof vb, &vbn, 0x05, null_value, 0)) return -1;
    if (put_tlv(list, sizeof list, &listn, 0x30, vb, vbn) < 0) return -1;
    if (put_int(pdu, sizeof pdu, &pdun, id) || put_int(pdu, sizeof pdu, &pdun, 0) || put_int(pdu, sizeof pdu, &pdun, 0)
        || put_tlv(pdu, sizeof pdu, &pdun, 0x30, list, listn)) return -1;
    if (put_int(msg, sizeof msg, &msgn, 0)
        || put_tlv(msg, sizeof msg, &msgn, 0x04, (const unsigned char *)community, (int)strlen(community))
        || put_tlv(msg, sizeof msg, &msgn, (unsigned char)pdu_tag, pdu, pdun)) return -1;
    if (put_tlv(out, size, &n, 0x30, msg, msgn) < 0) return -1;
    return n;
}

/* Parses a GetResponse with the given ID: sets *status and, when it holds one, *value. */
static int parse(const unsigned char *in, int size, int id, int *status, int *value, int *has_value)
{
    const unsigned char *c, *msg, *pdu, *list, *vb;
    unsigned char tag;
    int len, msglen, pdulen, listlen, vblen, pos = 0, mpos = 0, ppos = 0, lpos = 0, vpos = 0;
    if (get_tlv(in, size, &pos, &tag, &msg, &msglen) || tag != 0x30) return -1;
    if (get_tlv(msg, msglen, &mpos, &tag, &c, &len) || tag != 0x02) return -1;
    if (get_tlv(msg, msglen, &mpos, &tag, &c, &len) || tag != 0x04) return -1;
    if (get_tlv(msg, msglen, &mpos, &tag, &pdu, &pdulen) || tag != 0xA2) return -1;
    if (get_tlv(pdu, pdulen, &ppos, &tag, &c, &len) || tag != 0x02 || to_int(c, len) != id) return -1;
    if (get_tlv(pdu, pdulen, &ppos, &tag, &c, &len) || tag != 0x02) return -1;
    *status = (int)to_int(c, len);
    if (get_tlv(pdu, pdulen, &ppos, &tag, &c, &len) || tag != 0x02) return -1;
    if (get_tlv(pdu, pdulen, &ppos, &tag, &list, &listlen) || tag != 0x30) return -1;
    *has_value = 0;
    if (get_tlv(list, listlen, &lpos, &tag, &vb, &vblen) || tag != 0x30) return 0;
    if (get_tlv(vb, vblen, &vpos, &tag, &c, &len) || tag != 0x06) return 0;
    if (get_tlv(vb, vblen, &vpos, &tag, &c, &len)) return 0;
    if (tag == 0x02 || tag == 0x41 || tag == 0x42 || tag == 0x43) {
        *value = (int)to_int(c, len);
        *has_value = 1;
    } else if (tag >= 0x80 && tag <= 0x82 && *status == 0) {
        *status = 2; /* v2c noSuchObject / noSuchInstance read as noSuchName */
    }
    return 0;
}

static int request(const char *destination, const char *oid, int set, int value, int *data)
{
    unsigned char out[512], in[1500];
    struct sockaddr_in addr;
    int fd, n, try_, id, status = -1, result = -1;
    if (!destination || !oid || !data) return -2;
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons(SNMP_PORT);
    if (inet_pton(AF_INET, destination, &addr.sin_addr) != 1) return -2;
    id = __sync_fetch_and_add(&request_id, 1);
    n = build(out, sizeof out, set ? 0xA3 : 0xA0, id, set ? "internal" : "public", oid, set, value);
    if (n < 0) return -2;
    fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (fd < 0) return -1;
    if (connect(fd, (struct sockaddr *)&addr, sizeof addr) < 0) { close(fd); return -1; }
    for (try_ = 0; try_ < TRY_COUNT && result == -1; try_++) {
        struct pollfd p;
        if (send(fd, out, n, 0) < 0) continue;
        p.fd = fd;
        p.events = POLLIN;
        while (poll(&p, 1, TIMEOUT_MS) > 0) {
            int got = (int)recv(fd, in, sizeof in, 0), has_value = 0, v = 0;
            if (got < 0) break; /* port unreachable */
            if (parse(in, got, id, &status, &v, &has_value) == 0) {
                if (status == 0 && !has_value) { result = -3; break; }
                if (has_value) *data = v;
                result = status;
                break;
            }
        }
    }
    close(fd);
    return result;
}

int GetRequestInt(const char *destination, const char *oid, int *data)
{
    return request(destination, oid, 0, 0, data);
}

int SetRequestInt(const char *destination, const char *oid, int request_value, int *data)
{
    return request(destination, oid, 1, request_value, data);
}
