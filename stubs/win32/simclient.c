/*
 * Stand-in for the Windows device DLLs (setupapi/cfgmgr32/hid/kernel32): the connection to the
 * headset simulator (stubs/HeadsetSimulator) over the Unix socket named by HEADSET_SIM_SOCKET,
 * plus UTF-8/UTF-16 helpers.
 */
#include "win32sim.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/un.h>

const char *sim_socket_path(void)
{
    const char *p = getenv("HEADSET_SIM_SOCKET");
    return (p && *p) ? p : "/tmp/headset-sim.sock";
}

int sim_write_all(int fd, const void *buf, size_t len)
{
    const char *p = buf;
    while (len > 0) {
        ssize_t n = send(fd, p, len, MSG_NOSIGNAL);
        if (n < 0) { if (errno == EINTR) continue; return -1; }
        p += n; len -= (size_t)n;
    }
    return 0;
}

int sim_read_all(int fd, void *buf, size_t len)
{
    char *p = buf;
    while (len > 0) {
        ssize_t n = recv(fd, p, len, 0);
        if (n < 0) { if (errno == EINTR) continue; return -1; }
        if (n == 0) return -1;
        p += n; len -= (size_t)n;
    }
    return 0;
}

int sim_readline(int fd, char *buf, int cap)
{
    int n = 0;
    for (;;) {
        char c;
        ssize_t r = recv(fd, &c, 1, 0);
        if (r < 0 && errno == EINTR) continue;
        if (r <= 0) return n > 0 ? n : -1;
        if (c == '\n') break;
        if (n < cap - 1) buf[n++] = c;
    }
    buf[n] = 0;
    return n;
}

int sim_connect_cmd(const char *line)
{
    int fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0) return -1;
    struct sockaddr_un a;
    memset(&a, 0, sizeof a);
    a.sun_family = AF_UNIX;
    strncpy(a.sun_path, sim_socket_path(), sizeof a.sun_path - 1);
    if (connect(fd, (struct sockaddr *)&a, sizeof a) < 0) { close(fd); return -1; }
    if (sim_write_all(fd, line, strlen(line)) < 0) { close(fd); return -1; }
    return fd;
}

uint32_t sim_hash(const char *serial)
{
    uint32_t h = 2166136261u;
    for (const unsigned char *p = (const unsigned char *)serial; *p; p++) { h ^= *p; h *= 16777619u; }
    h = (h ^ (h >> 24)) & 0xFFFFFF;
    return h ? h : 1;
}

const simdev_t *sim_find_hash(const simlist_t *l, uint32_t hash)
{
    for (int i = 0; i < l->count; i++)
        if (l->dev[i].hash == hash) return &l->dev[i];
    return NULL;
}

/* LIST reply: lines "DEV\t<name>\t<vid>\t<pid>\t<dfupid>\t<serial>\t<fw>\t<usb|ble>\t<yes|no>", then "END". */
int sim_list(simlist_t *out, int usb_only)
{
    out->count = 0;
    int fd = sim_connect_cmd("LIST\n");
    if (fd < 0) return -1;
    char line[512];
    while (sim_readline(fd, line, sizeof line) >= 0) {
        if (strcmp(line, "END") == 0) break;
        if (strncmp(line, "DEV\t", 4) != 0) continue;
        char *f[9]; int nf = 0;
        char *s = line + 4;
        f[nf++] = s;
        while (nf < 9 && (s = strchr(s, '\t'))) { *s++ = 0; f[nf++] = s; }
        if (nf < 8 || out->count >= SIM_MAX_DEVICES) continue;
        simdev_t *d = &out->dev[out->count];
        memset(d, 0, sizeof *d);
        snprintf(d->name, sizeof d->name, "%s", f[0]);
        d->vid = (uint16_t)strtoul(f[1], NULL, 0);
        d->pid = (uint16_t)strtoul(f[2], NULL, 0);
        d->dfupid = (uint16_t)strtoul(f[3], NULL, 0);
        snprintf(d->serial, sizeof d->serial, "%s", f[4]);
        snprintf(d->fw, sizeof d->fw, "%s", f[5]);
        d->usb = strcmp(f[6], "ble") != 0;
        d->gnp = strcmp(f[7], "no") != 0;
        d->hash = sim_hash(d->serial);
        if (usb_only && !d->usb) continue;
        out->count++;
    }
    close(fd);
    return 0;
}

size_t utf8_to_utf16(const char *s, size_t slen, WCHAR *out, size_t cap)
{
    size_t n = 0, i = 0;
    const unsigned char *u = (const unsigned char *)s;
    while (i < slen) {
        uint32_t c = u[i];
        int extra = 0;
        if (c >= 0xF0) { c &= 0x07; extra = 3; }
        else if (c >= 0xE0) { c &= 0x0F; extra = 2; }
        else if (c >= 0xC0) { c &= 0x1F; extra = 1; }
        i++;
        while (extra-- > 0 && i < slen) c = (c << 6) | (u[i++] & 0x3F);
        if (c >= 0x10000) {
            if (out && n + 1 < cap) { c -= 0x10000; out[n] = (WCHAR)(0xD800 | (c >> 10)); out[n + 1] = (WCHAR)(0xDC00 | (c & 0x3FF)); }
            n += 2;
        } else {
            if (out && n < cap) out[n] = (WCHAR)c;
            n++;
        }
    }
    return n;
}

size_t utf16_len(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

size_t utf16_to_utf8(const WCHAR *s, char *out, size_t cap)
{
    size_t n = 0;
    for (size_t i = 0; s[i]; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        char b[4]; int k;
        if (c < 0x80) { b[0] = (char)c; k = 1; }
        else if (c < 0x800) { b[0] = (char)(0xC0 | (c >> 6)); b[1] = (char)(0x80 | (c & 0x3F)); k = 2; }
        else if (c < 0x10000) { b[0] = (char)(0xE0 | (c >> 12)); b[1] = (char)(0x80 | ((c >> 6) & 0x3F)); b[2] = (char)(0x80 | (c & 0x3F)); k = 3; }
        else { b[0] = (char)(0xF0 | (c >> 18)); b[1] = (char)(0x80 | ((c >> 12) & 0x3F)); b[2] = (char)(0x80 | ((c >> 6) & 0x3F)); b[3] = (char)(0x80 | (c & 0x3F)); k = 4; }
        for (int j = 0; j < k; j++) { if (n + 1 < cap) out[n] = b[j]; n++; }
    }
    if (cap) out[n < cap ? n : cap - 1] = 0;
    return n;
}
