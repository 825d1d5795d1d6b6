/*
 * Stand-in for the headset hardware: a simulated GN headset (one or more devices) that the
 * native Windows-API shim of stubs/win32 talks to, in place of the USB HID device behind
 * hid.dll/kernel32 ReadFile/WriteFile on Windows.
 *
 *   headset-sim --devices <file> [--socket <path>]
 *   (defaults: $HEADSET_SIM_DEVICES, $HEADSET_SIM_SOCKET or /tmp/headset-sim.sock)
 *
 * Device list file, one device a line (# starts a comment), comma separated:
 *   name, VID, PID, DFU PID, serial, firmware version, transport usb|ble|dongle, GN protocol yes|no
 * optionally followed by key=value fields: fwu=<id>[+<id>...] (IDENT FWU_PROTOCOL answer,
 * default 13 = GnpFile), battery=<percent>.
 * A device with fwu=10 (Qualcomm HID) in update mode presents its USB drive as the folder
 * <socket path>.drives/<serial>/ (see the Qualcomm HID block).
 * Transport dongle: a headset on no bus of its own, carried at GN address HS1 by the usb device
 * of the line above (see the dongle block).
 *
 * Socket protocol (one connection per request; a text command line first):
 *   LIST                         -> "DEV\t<name>\t<vid>\t<pid>\t<dfupid>\t<serial>\t<fw>\t<usb|ble>\t<yes|no>" per
 *                                   present device, then "END"
 *   OPEN\t<serial>               -> "OK" then HID report frames both ways: 2-byte LE length + report
 *                                   (report id in byte 0). Input reports go to every open handle.
 *   GETREPORT\t<serial>\t<F|I>\t<id> -> "OK\t<hex of the report>"
 *   SETFEATURE\t<serial>\t<hex>  -> "OK"
 *   GNP\t<serial>                -> "OK" then raw GN packets both ways, each prefixed by one length
 *                                   byte (for the Bluetooth LE stand-in)
 *   SET\t<serial>\t<fw|version|serial|dfu>\t<value> -> "OK" (for the vendor-library stand-ins): fw = install
 *                                   firmware <value> and restart (gone after 1 s, back after 3 s);
 *                                   version = runs firmware <value> from now on, no restart (as stdin version);
 *                                   serial = the serial number becomes <value>; dfu = 1 enters, 0 leaves DFU mode
 *   BULK\t<serial>               -> "OK" then the WinUSB bulk pipes both ways: 2-byte LE length + one pipe
 *                                   transfer (BulkUsb update, see the BulkUsb block)
 * stdin commands: list | press <button> [serial] | release <button> [serial] | jack in|out [serial]
 *   | qd in|out [serial] | unplug [serial] | plug [serial] | reboot [serial] | dfu [serial]
 *   | version <ver> [serial] | nack file|off [serial] | fail bulk|ota|fuota [serial] | help | quit
 *   (buttons: hook mute flash redial linebusy reject)
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <poll.h>
#include <signal.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <dirent.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#include "md5.h"

#define MAX_DEV 32
#define MAX_CLIENTS 128
#define MAX_FILES 8
#define REPORT_LEN 64

/* GN protocol packet types (top two bits of byte 3), as 023's PacketType */
#define PT_EVENT 0x00
#define PT_READ 0x40
#define PT_WRITE 0x80
#define PT_REPLY 0xC0

/* commands */
#define CMD_IDENT 2
#define CMD_FILE 3
#define CMD_DFU 7
#define CMD_DEVICE 13
#define CMD_FWU 15
#define CMD_STATUS 18
#define CMD_VIDEO 38
#define CMD_ECHO 252
#define CMD_NACK 254
#define CMD_ACK 255

/* NACK codes */
#define NACK_BAD_STATE 0xF3
#define NACK_UNKNOWN_CMD 0xF6
#define NACK_FILE_NOT_FOUND 0xF7
#define NACK_ILLEGAL_PARAM 0xFA
#define NACK_OUT_OF_SEQUENCE 0xFB
#define NACK_NO_SPACE 0xFC
#define NACK_UNKNOWN_SUB_CMD 0xFF

typedef struct {
    char name[64];
    uint8_t *data;
    uint32_t size;
    uint8_t md5[16];
} simfile_t;

typedef struct {
    char name[128];
    unsigned vid, pid, dfupid;
    char serial[64];
    char fw[32];
    int usb, gnp;
    uint8_t fwu[8];
    int nfwu;
    int battery;
    /* state */
    int present, dfu_mode, busy;
    uint8_t buttons1, buttons2; /* input report 2 bytes 1 and 2 */
    uint8_t leds1, leds2;       /* output report 3 bytes 1 and 2 */
    uint8_t feature1;
    simfile_t files[MAX_FILES];
    /* file transfer in progress */
    int xfer_active;
    char xfer_name[64];
    uint8_t *xfer_data;
    uint32_t xfer_size, xfer_got;
    uint8_t xfer_seq;
    int delete_pending;
    /* reboot */
    double reboot_at, return_at;
    char next_fw[32];
} device_t;

enum { C_CMD, C_HID, C_GNP, C_BULK };

typedef struct {
    int fd;
    int state;
    int dev;
    uint8_t in[8192];
    size_t inlen;
    uint8_t pkt[256]; /* GN packet being assembled from output reports */
    size_t pktlen;
} client_t;

static device_t devs[MAX_DEV];
static int ndev;
static client_t clients[MAX_CLIENTS];
static int nclients;
static int listen_fd = -1;
static const char *sock_path;
static int verbose;

static double now_s(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (double)ts.tv_sec + ts.tv_nsec / 1e9;
}

static void say(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vprintf(fmt, ap);
    va_end(ap);
    printf("\n");
    fflush(stdout);
}

static void trim(char *s)
{
    char *p = s;
    while (isspace((unsigned char)*p)) p++;
    memmove(s, p, strlen(p) + 1);
    size_t n = strlen(s);
    while (n > 0 && isspace((unsigned char)s[n - 1])) s[--n] = 0;
}

static unsigned cur_pid(const device_t *d) { return d->dfu_mode && d->dfupid ? d->dfupid : d->pid; }

/* ---------------------------------------------------------------- device list */

static void dongle_line(int i, const char *transport);

static int load_devices(const char *path)
{
    FILE *f = fopen(path, "r");
    if (!f) { fprintf(stderr, "headset-sim: cannot read device list %s: %s\n", path, strerror(errno)); return -1; }
    char line[1024];
    int lineno = 0;
    while (fgets(line, sizeof line, f)) {
        lineno++;
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        trim(line);
        if (!*line) continue;
        char *fields[16];
        int nf = 0;
        char *s = line;
        for (;;) {
            char *c = strchr(s, ',');
            if (c) *c = 0;
            trim(s);
            if (nf < 16) fields[nf++] = s;
            if (!c) break;
            s = c + 1;
        }
        if (nf < 8) { fprintf(stderr, "headset-sim: %s:%d: expected 8 fields\n", path, lineno); continue; }
        if (ndev >= MAX_DEV) break;
        device_t *d = &devs[ndev];
        memset(d, 0, sizeof *d);
        snprintf(d->name, sizeof d->name, "%s", fields[0]);
        d->vid = (unsigned)strtoul(fields[1], NULL, 0);
        d->pid = (unsigned)strtoul(fields[2], NULL, 0);
        d->dfupid = (unsigned)strtoul(fields[3], NULL, 0);
        snprintf(d->serial, sizeof d->serial, "%s", fields[4]);
        snprintf(d->fw, sizeof d->fw, "%s", fields[5]);
        d->usb = strcasecmp(fields[6], "ble") != 0;
        dongle_line(ndev, fields[6]);
        d->gnp = strcasecmp(fields[7], "no") != 0;
        d->fwu[0] = 13;
        d->nfwu = 1;
        d->battery = 80;
        for (int i = 8; i < nf; i++) {
            if (strncasecmp(fields[i], "fwu=", 4) == 0) {
                d->nfwu = 0;
                char *p = fields[i] + 4;
                while (*p && d->nfwu < 8) {
                    d->fwu[d->nfwu++] = (uint8_t)strtoul(p, &p, 0);
                    while (*p && !isdigit((unsigned char)*p)) p++;
                }
            } else if (strncasecmp(fields[i], "battery=", 8) == 0) {
                d->battery = atoi(fields[i] + 8);
            }
        }
        d->present = 1;
        d->buttons2 = 0x03; /* QD connected, jack in */
        d->feature1 = 0x03;
        ndev++;
    }
    fclose(f);
    return 0;
}

static device_t *find_device(const char *serial, int present_only)
{
    for (int i = 0; i < ndev; i++)
        if (strcasecmp(devs[i].serial, serial) == 0 && (!present_only || devs[i].present)) return &devs[i];
    return NULL;
}

/* ---------------------------------------------------------------- clients */

static void close_client(int i)
{
    close(clients[i].fd);
    clients[i] = clients[--nclients];
}

static void close_device_clients(device_t *d)
{
    int idx = (int)(d - devs);
    for (int i = nclients - 1; i >= 0; i--)
        if (clients[i].state != C_CMD && clients[i].dev == idx) close_client(i);
}

static int write_all(int fd, const void *buf, size_t len)
{
    const char *p = buf;
    while (len > 0) {
        ssize_t n = send(fd, p, len, MSG_NOSIGNAL);
        if (n < 0) { if (errno == EINTR) continue; return -1; }
        p += n;
        len -= (size_t)n;
    }
    return 0;
}

static void send_input_report(device_t *d, const uint8_t *report)
{
    uint8_t frame[2 + REPORT_LEN];
    frame[0] = REPORT_LEN;
    frame[1] = 0;
    memcpy(frame + 2, report, REPORT_LEN);
    int idx = (int)(d - devs);
    for (int i = 0; i < nclients; i++)
        if (clients[i].state == C_HID && clients[i].dev == idx) write_all(clients[i].fd, frame, sizeof frame);
}

static void send_button_report(device_t *d)
{
    uint8_t r[REPORT_LEN] = {0};
    r[0] = 2;
    r[1] = d->buttons1;
    r[2] = d->buttons2;
    send_input_report(d, r);
}

static device_t *carrier_of(device_t *d);

/* Sends a GN packet from the device: as input report 1 to HID handles (chunked into 63-byte
 * pieces), and length-prefixed to raw GNP connections. */
static void send_packet(device_t *d, const uint8_t *pkt, size_t len)
{
    if (verbose) {
        printf("[%s] >>", d->serial);
        for (size_t i = 0; i < len; i++) printf(" %02x", pkt[i]);
        printf("\n");
        fflush(stdout);
    }
    d = carrier_of(d);
    int idx = (int)(d - devs);
    for (size_t off = 0; off < len; off += 63) {
        uint8_t r[REPORT_LEN] = {0};
        r[0] = 1;
        memcpy(r + 1, pkt + off, len - off < 63 ? len - off : 63);
        send_input_report(d, r);
    }
    uint8_t frame[1 + 256];
    frame[0] = (uint8_t)len;
    memcpy(frame + 1, pkt, len);
    for (int i = 0; i < nclients; i++)
        if (clients[i].state == C_GNP && clients[i].dev == idx) write_all(clients[i].fd, frame, len + 1);
}

/* ---------------------------------------------------------------- GN protocol */

typedef struct {
    uint8_t dst, src, id, type, cmd;
    int has_sub;
    uint8_t sub;
    const uint8_t *data;
    size_t dlen;
} gnp_t;

static void reply(device_t *d, const gnp_t *rq, const void *data, size_t dlen)
{
    uint8_t p[64];
    if (dlen > 57) dlen = 57;
    p[0] = rq->src;
    p[1] = rq->dst;
    p[2] = rq->id;
    p[3] = (uint8_t)(PT_REPLY | (6 + dlen));
    p[4] = rq->cmd;
    p[5] = rq->sub;
    if (dlen) memcpy(p + 6, data, dlen);
    send_packet(d, p, 6 + dlen);
}

static void ack(device_t *d, const gnp_t *rq)
{
    uint8_t p[5] = {rq->src, rq->dst, rq->id, (uint8_t)(PT_REPLY | 5), CMD_ACK};
    send_packet(d, p, 5);
}

static void nack(device_t *d, const gnp_t *rq, uint8_t code)
{
    uint8_t p[6] = {rq->src, rq->dst, rq->id, (uint8_t)(PT_REPLY | 6), CMD_NACK, code};
    send_packet(d, p, 6);
    say("[%s] GNP NACK 0x%02x to cmd %u sub %u type 0x%02x", d->serial, code, rq->cmd, rq->sub, rq->type);
}

static void reply_str(device_t *d, const gnp_t *rq, const char *s, int nul)
{
    reply(d, rq, s, strlen(s) + (nul ? 1 : 0));
}

/* Finds a firmware version in the bytes of a transferred file: the text after "version" and
 * '=', ':', '"' or spaces, made of digits and dots. */
static int find_version_in(const uint8_t *b, size_t n, char *out, size_t cap)
{
    for (size_t i = 0; i + 8 < n; i++) {
        if (strncasecmp((const char *)b + i, "version", 7) != 0) continue;
        size_t j = i + 7;
        int seps = 0;
        while (j < n && seps < 4 && (b[j] == '=' || b[j] == ':' || b[j] == '"' || b[j] == '\'' || b[j] == ' ')) { j++; seps++; }
        if (seps == 0 || j >= n || !isdigit(b[j])) continue;
        size_t k = 0;
        int dots = 0;
        while (j < n && k + 1 < cap && (isdigit(b[j]) || b[j] == '.')) { dots += b[j] == '.'; out[k++] = (char)b[j++]; }
        out[k] = 0;
        while (k > 0 && out[k - 1] == '.') out[--k] = 0;
        if (dots >= 1) return 1;
    }
    return 0;
}

static void bump_version(const char *v, char *out, size_t cap)
{
    unsigned a = 0, b = 0, c = 0;
    sscanf(v, "%u.%u.%u", &a, &b, &c);
    snprintf(out, cap, "%u.%u.%u", a, b, c + 1);
}

static void build_vector_version(device_t *d, const uint8_t *b, size_t n, char *out, size_t cap);

static void schedule_reboot(device_t *d, const char *new_fw)
{
    double t = now_s();
    d->reboot_at = t + 1.0;
    d->return_at = t + 3.0;
    snprintf(d->next_fw, sizeof d->next_fw, "%s", new_fw ? new_fw : d->fw);
}

static simfile_t *find_file(device_t *d, const char *name)
{
    for (int i = 0; i < MAX_FILES; i++)
        if (d->files[i].data && strcmp(d->files[i].name, name) == 0) return &d->files[i];
    return NULL;
}

static void delete_file(device_t *d, const char *name)
{
    simfile_t *f = find_file(d, name);
    if (f) { free(f->data); memset(f, 0, sizeof *f); }
}

/* "nack file [serial]" (stdin): from then on the device answers every FILE write of a data block
 * that awaits a reply with NACK NO_SPACE and drops the transfer, until "nack off [serial]". */
static int nack_file_writes[MAX_DEV];
static device_t *pick_device(const char *serial);

static int file_write_nacked(device_t *d, const gnp_t *rq)
{
    if (!nack_file_writes[d - devs] || rq->sub != 0 || rq->type != PT_WRITE || rq->dlen < 1 || (rq->data[0] & 0xC0) != 0x40) return 0;
    d->xfer_active = 0;
    nack(d, rq, NACK_NO_SPACE);
    return 1;
}

static void nack_command(const char *what, const char *serial)
{
    device_t *d = pick_device(serial);
    if (!d) return;
    nack_file_writes[d - devs] = strcmp(what, "file") == 0;
    say("[%s] FILE data writes %s", d->serial, nack_file_writes[d - devs] ? "NACKed" : "accepted");
}

static void handle_file(device_t *d, const gnp_t *rq)
{
    const uint8_t *x = rq->data;
    size_t n = rq->dlen;
    if (file_write_nacked(d, rq)) return;
    switch (rq->sub) {
    case 0: /* WRITE: start (name + size), continuation (0x40|len, seq, data), cancel (0x80) */
        if (n < 1) { nack(d, rq, NACK_ILLEGAL_PARAM); return; }
        if ((x[0] & 0xC0) == 0x00) {
            size_t plen = x[0] & 0x3F;
            if (plen < 5 || n < 1 + plen) { nack(d, rq, NACK_ILLEGAL_PARAM); return; }
            uint32_t size = ((uint32_t)x[1] << 24) | ((uint32_t)x[2] << 16) | ((uint32_t)x[3] << 8) | x[4];
            free(d->xfer_data);
            d->xfer_data = malloc(size ? size : 1);
            d->xfer_size = size;
            d->xfer_got = 0;
            d->xfer_seq = 0;
            d->xfer_active = 1;
            size_t nl = plen - 4 < sizeof d->xfer_name - 1 ? plen - 4 : sizeof d->xfer_name - 1;
            memcpy(d->xfer_name, x + 5, nl);
            d->xfer_name[nl] = 0;
            say("[%s] file transfer start: %s, %u bytes", d->serial, d->xfer_name, size);
        } else if ((x[0] & 0xC0) == 0x40) {
            if (!d->xfer_active) { if (rq->type != PT_EVENT) nack(d, rq, NACK_BAD_STATE); return; }
            size_t blen = (x[0] & 0x3F);
            if (blen < 1 || n < 1 + blen) { if (rq->type != PT_EVENT) nack(d, rq, NACK_ILLEGAL_PARAM); return; }
            if (x[1] != d->xfer_seq) {
                say("[%s] file transfer: block %u out of sequence (expected %u)", d->serial, x[1], d->xfer_seq);
                d->xfer_active = 0;
                if (rq->type != PT_EVENT) nack(d, rq, NACK_OUT_OF_SEQUENCE);
                return;
            }
            size_t dl = blen - 1;
            if (d->xfer_got + dl > d->xfer_size) dl = d->xfer_size - d->xfer_got;
            memcpy(d->xfer_data + d->xfer_got, x + 2, dl);
            d->xfer_got += (uint32_t)dl;
            d->xfer_seq++;
            if (d->xfer_got >= d->xfer_size) {
                delete_file(d, d->xfer_name);
                simfile_t *f = NULL;
                for (int i = 0; i < MAX_FILES && !f; i++) if (!d->files[i].data) f = &d->files[i];
                if (!f) { f = &d->files[0]; free(f->data); }
                snprintf(f->name, sizeof f->name, "%s", d->xfer_name);
                f->data = d->xfer_data;
                f->size = d->xfer_size;
                md5_digest(f->data, f->size, f->md5);
                d->xfer_data = NULL;
                d->xfer_active = 0;
                say("[%s] file transfer complete: %s, %u bytes", d->serial, f->name, f->size);
            }
        } else if (x[0] & 0x80) {
            d->xfer_active = 0;
            say("[%s] file transfer cancelled", d->serial);
        }
        if (rq->type != PT_EVENT) ack(d, rq);
        return;
    case 3: { /* GET_DIR: first block -> count, next blocks -> entries */
        static int cursor[MAX_DEV];
        int di = (int)(d - devs);
        int count = 0;
        for (int i = 0; i < MAX_FILES; i++) count += d->files[i].data != NULL;
        if (n < 1 || x[0] == 0) {
            cursor[di] = 0;
            uint8_t r[2] = {0x01, (uint8_t)count};
            reply(d, rq, r, 2);
            return;
        }
        int k = 0;
        for (int i = 0; i < MAX_FILES; i++) {
            if (!d->files[i].data) continue;
            if (k++ != cursor[di]) continue;
            simfile_t *f = &d->files[i];
            uint8_t r[58] = {0};
            size_t nl = strlen(f->name);
            if (nl > 33) nl = 33;
            r[0] = (uint8_t)(0x40 | (24 + nl));
            memcpy(r + 5, f->md5, 16);
            r[21] = (uint8_t)(f->size >> 24);
            r[22] = (uint8_t)(f->size >> 16);
            r[23] = (uint8_t)(f->size >> 8);
            r[24] = (uint8_t)f->size;
            memcpy(r + 25, f->name, nl);
            cursor[di]++;
            reply(d, rq, r, 25 + nl);
            return;
        }
        nack(d, rq, NACK_FILE_NOT_FOUND);
        return;
    }
    case 4: /* DELETE: write starts deleting, read polls (1 = done) */
        if (rq->type == PT_WRITE) {
            if (n < 1) { nack(d, rq, NACK_ILLEGAL_PARAM); return; }
            char name[64];
            size_t nl = x[0] & 0x3F;
            if (nl > n - 1) nl = n - 1;
            if (nl > sizeof name - 1) nl = sizeof name - 1;
            memcpy(name, x + 1, nl);
            name[nl] = 0;
            if (!find_file(d, name)) { nack(d, rq, NACK_FILE_NOT_FOUND); return; }
            delete_file(d, name);
            say("[%s] file deleted: %s", d->serial, name);
            ack(d, rq);
        } else {
            uint8_t r[1] = {1};
            reply(d, rq, r, 1);
        }
        return;
    default:
        nack(d, rq, NACK_UNKNOWN_SUB_CMD);
    }
}

/* ---------------------------------------------------------------- BulkUsb, CSR OTA, enter DFU */
/* The update engines 011 (BulkUsb), 037 (CSR over-the-air) and the "enter firmware update mode"
 * command of 042's FwuDevice.
 *
 * BulkUsb (011): "BULK\t<serial>" opens the device's WinUSB bulk pipes; both directions then carry
 * frames of a 2-byte LE length and one pipe transfer. A command is 512 bytes: 0xAA, id, data length
 * (LE16), CRC-16/CCITT (0x1021, init 0xFFFF, over id, the two length bytes and the data, LE16), data.
 * Ids: 1 start (LE32 file size) -> MsgStartSuccess, 2 data (no reply; an error found in a data
 * packet is the reply to end), 3 end -> MsgFileTransferSuccess, 4 md5 -> MsgMd5Sum + 16 bytes.
 * Messages use the same 6-byte header (magic, id, length, CRC). Then, over the GN protocol: DFU
 * FIRMWARE_UPDATE_FROM_FILE starts the system update (STATUS FWU_PROGRESS events, FWU_STATE 0x1A,
 * reboot with the version of the build vector); the attach event after that reboot answers
 * FWU_STATE 0x10 (done).
 *
 * CSR OTA (037): FWU BC_OTA_SELECT_PARTITION, BC_OTA_START (-> event FLASH_ERASE_DONE),
 * BC_OTA_WRITE_CRC, BC_OTA_WRITE_BLOCK events (-> WRITE_BLOCK_PRELOAD event with the chunk number
 * after chunk 0, after every preload-count chunks and after the last; then VERIFY_STATUS 0 when the
 * CRC fits), BC_OTA_SOFTWARE_VERSION write/read, BC_OTA_DFU_FROM_SQIF (-> reboot with the version
 * written).
 *
 * stdin "fail bulk|ota [serial]": the next bulk transfer ends with MsgFileSaveFailed, or the next
 * BC_OTA_WRITE_CRC is NACKed (no space), so that tests can see an update fail. */
#define CMD_STATUS_FWU_STATE 18
#define CMD_STATUS_FWU_PROGRESS 39
#define BULK_MAGIC 0xAA
enum { MSG_WRONG_MAGIC = 0x10, MSG_CRC_FAILED, MSG_FILE_OPEN_FAILED, MSG_FILE_SAVE_FAILED, MSG_MISSING_START,
       MSG_FILE_SIZE_MISMATCH, MSG_MD5_SUM, MSG_START_SUCCESS, MSG_FILE_TRANSFER_SUCCESS, MSG_FWU_IN_PROGRESS };

typedef struct {
    /* GN addresses seen last, for the device's own events */
    uint8_t host_addr, self_addr, event_id;
    /* BulkUsb */
    int bulk_active, bulk_error, bulk_ready, bulk_merge, fail_bulk;
    uint8_t *bulk_data;
    uint32_t bulk_size, bulk_got;
    uint8_t bulk_md5[16];
    /* CSR OTA */
    int ota_erased, fail_ota;
    uint32_t ota_crc, ota_total, ota_preload, ota_next;
    uint8_t *ota_data;
    size_t ota_len, ota_cap;
    char ota_version[32];
} fwu_ext_t;

static fwu_ext_t fwu_ext[MAX_DEV];

static fwu_ext_t *ext_of(device_t *d) { return &fwu_ext[d - devs]; }

static void send_event(device_t *d, uint8_t cmd, uint8_t sub, const uint8_t *data, size_t dlen)
{
    fwu_ext_t *x = ext_of(d);
    uint8_t p[64];
    if (dlen > 57) dlen = 57;
    p[0] = x->host_addr;
    p[1] = x->self_addr;
    p[2] = x->event_id++;
    p[3] = (uint8_t)(PT_EVENT | (6 + dlen));
    p[4] = cmd;
    p[5] = sub;
    if (dlen) memcpy(p + 6, data, dlen);
    send_packet(d, p, 6 + dlen);
}

static uint16_t crc16_ccitt(uint16_t crc, const uint8_t *b, size_t n)
{
    for (size_t i = 0; i < n; i++) {
        crc ^= (uint16_t)(b[i] << 8);
        for (int k = 0; k < 8; k++) crc = (crc & 0x8000) ? (uint16_t)((crc << 1) ^ 0x1021) : (uint16_t)(crc << 1);
    }
    return crc;
}

static void bulk_message(int fd, uint8_t id, const uint8_t *data, size_t dlen)
{
    uint8_t f[2 + 6 + 16];
    uint8_t *m = f + 2;
    m[0] = BULK_MAGIC;
    m[1] = id;
    m[2] = (uint8_t)dlen;
    m[3] = (uint8_t)(dlen >> 8);
    uint16_t crc = crc16_ccitt(crc16_ccitt(0xFFFF, m + 1, 3), data, dlen);
    m[4] = (uint8_t)crc;
    m[5] = (uint8_t)(crc >> 8);
    if (dlen) memcpy(m + 6, data, dlen);
    f[0] = (uint8_t)(6 + dlen);
    f[1] = 0;
    write_all(fd, f, 2 + 6 + dlen);
}

static int fwrite_all(int fd, const uint8_t *b, size_t n) /* write_all sends, which a file refuses */
{
    while (n > 0) {
        ssize_t w = write(fd, b, n);
        if (w < 0) { if (errno == EINTR) continue; return 0; }
        b += w;
        n -= (size_t)w;
    }
    return 1;
}

/* The firmware version of a build vector: the version attribute of its buildVector element (in the
 * zip's XML), else any version the file names, else the running one plus one. */
static void build_vector_version(device_t *d, const uint8_t *b, size_t n, char *out, size_t cap)
{
    uint8_t *text = NULL;
    size_t tlen = 0;
    if (n > 4 && memcmp(b, "PK\3\4", 4) == 0) {
        char tmp[] = "/tmp/headset-sim-XXXXXX";
        int fd = mkstemp(tmp);
        if (fd >= 0) {
            int ok = fwrite_all(fd, b, n);
            close(fd);
            char cmd[128];
            snprintf(cmd, sizeof cmd, "unzip -p '%s' 2>/dev/null", tmp);
            FILE *p = ok ? popen(cmd, "r") : NULL;
            if (p) {
                size_t capb = 1 << 20, r;
                text = malloc(capb + 1);
                while (text && (r = fread(text + tlen, 1, capb - tlen, p)) > 0) {
                    tlen += r;
                    if (tlen == capb) { capb *= 2; text = realloc(text, capb + 1); }
                }
                pclose(p);
            }
            unlink(tmp);
        }
    }
    const uint8_t *t = text ? text : b;
    size_t tl = text ? tlen : n;
    int found = 0;
    const char *bv = (const char *)memmem(t, tl, "<buildVector", 12);
    if (bv) {
        const char *end = (const char *)memchr(bv, '>', tl - (size_t)((const uint8_t *)bv - t));
        const char *v = (const char *)memmem(bv, end ? (size_t)(end - bv) : tl - (size_t)((const uint8_t *)bv - t), " version=\"", 10);
        if (v) {
            v += 10;
            size_t k = 0;
            while (k + 1 < cap && (isdigit((unsigned char)v[k]) || v[k] == '.')) { out[k] = v[k]; k++; }
            out[k] = 0;
            found = k > 0;
        }
    }
    if (!found) found = find_version_in(t, tl, out, cap);
    if (!found) bump_version(d->fw, out, cap);
    free(text);
}

/* One transfer on the bulk OUT pipe. */
static void handle_bulk(client_t *c, device_t *d, const uint8_t *m, size_t len)
{
    fwu_ext_t *x = ext_of(d);
    if (len < 6 || m[0] != BULK_MAGIC) { bulk_message(c->fd, MSG_WRONG_MAGIC, NULL, 0); return; }
    uint8_t id = m[1];
    size_t dl = (size_t)m[2] | ((size_t)m[3] << 8);
    uint16_t crc = (uint16_t)(m[4] | (m[5] << 8));
    int err = 0;
    if (dl > len - 6 || crc16_ccitt(crc16_ccitt(0xFFFF, m + 1, 3), m + 6, dl) != crc) err = MSG_CRC_FAILED;
    const uint8_t *data = m + 6;
    switch (id) {
    case 1: /* start */
        if (err || dl < 4) { bulk_message(c->fd, err ? err : MSG_FILE_SIZE_MISMATCH, NULL, 0); return; }
        if (x->bulk_merge) { bulk_message(c->fd, MSG_FWU_IN_PROGRESS, NULL, 0); return; }
        free(x->bulk_data);
        x->bulk_size = (uint32_t)data[0] | ((uint32_t)data[1] << 8) | ((uint32_t)data[2] << 16) | ((uint32_t)data[3] << 24);
        x->bulk_data = malloc(x->bulk_size ? x->bulk_size : 1);
        x->bulk_got = 0;
        x->bulk_active = 1;
        x->bulk_error = 0;
        x->bulk_ready = 0;
        say("[%s] bulk transfer start: %u bytes", d->serial, x->bulk_size);
        bulk_message(c->fd, MSG_START_SUCCESS, NULL, 0);
        return;
    case 2: /* data: no reply */
        if (!x->bulk_active) { if (!x->bulk_error) x->bulk_error = MSG_MISSING_START; return; }
        if (err) { if (!x->bulk_error) x->bulk_error = err; return; }
        if (x->bulk_got + dl > x->bulk_size) { if (!x->bulk_error) x->bulk_error = MSG_FILE_SIZE_MISMATCH; return; }
        memcpy(x->bulk_data + x->bulk_got, data, dl);
        x->bulk_got += (uint32_t)dl;
        return;
    case 3: { /* end */
        int e = err ? err : x->bulk_error ? x->bulk_error : !x->bulk_active ? MSG_MISSING_START
              : x->bulk_got != x->bulk_size ? MSG_FILE_SIZE_MISMATCH : x->fail_bulk ? MSG_FILE_SAVE_FAILED : 0;
        x->bulk_active = 0;
        x->bulk_error = 0;
        if (e) {
            x->fail_bulk = 0;
            say("[%s] bulk transfer failed (message 0x%02x)", d->serial, e);
            bulk_message(c->fd, (uint8_t)e, NULL, 0);
            return;
        }
        md5_digest(x->bulk_data, x->bulk_size, x->bulk_md5);
        x->bulk_ready = 1;
        say("[%s] bulk transfer complete: %u bytes", d->serial, x->bulk_size);
        bulk_message(c->fd, MSG_FILE_TRANSFER_SUCCESS, NULL, 0);
        return;
    }
    case 4: /* md5 */
        if (err) { bulk_message(c->fd, (uint8_t)err, NULL, 0); return; }
        if (!x->bulk_ready) { bulk_message(c->fd, MSG_FILE_OPEN_FAILED, NULL, 0); return; }
        bulk_message(c->fd, MSG_MD5_SUM, x->bulk_md5, 16);
        return;
    default:
        bulk_message(c->fd, (uint8_t)(err ? err : MSG_WRONG_MAGIC), NULL, 0);
    }
}

/* CRC of 014's ChecksumCalculator (same table): over 0xFF x4 + data, taken from the last byte
 * backwards in pairs (the pair's first byte first), halves swapped at the end. */
static uint32_t ota_crc_of(const uint8_t *data, size_t n)
{
    static const uint32_t table[256] = {
            0u, 3681617473u, 1838353091u, 3068267650u, 3676706182u, 5706695u, 3065323333u, 1841568004u,
            1832725837u, 3058445068u, 11413390u, 3688833487u, 3055237323u, 1835679370u, 3683136008u, 16331849u,
            3665451674u, 17521883u, 3085520985u, 1821922840u, 22826780u, 3660400989u, 1825523167u, 3082699678u,
            3074914263u, 1815507350u, 3671358740u, 27622229u, 1818321489u, 3071304720u, 32663698u, 3666046675u,
            1871033205u, 3035936052u, 35043766u, 3647455223u, 3030623987u, 1876074674u, 3643845680u, 37857905u,
            45653560u, 3653867641u, 1865127163u, 3025834682u, 3651046334u, 49253887u, 3020783997u, 1870432060u,
            3053447663u, 1854861230u, 3631014700u, 52290925u, 1859779689u, 3047750184u, 55244458u, 3627806955u,
            3636642978u, 62112483u, 3042037345u, 1847642144u, 65327396u, 3633698661u, 1853348839u, 3037126054u,
            3742066410u, 75129003u, 2996333609u, 1776904808u, 70087532u, 3747378477u, 1774090671u, 2999943150u,
            2989902759u, 1766280678u, 3752149348u, 81020709u, 1762680353u, 2992724064u, 75715810u, 3757200035u,
            91307120u, 3724556849u, 1759655603u, 3012767986u, 3730254326u, 86388663u, 3015975733u, 1756702068u,
            1749815613u, 3007125372u, 98507774u, 3735952831u, 3010069691u, 1746600698u, 3740864120u, 92801081u,
            2962150815u, 1811928030u, 3709722460u, 107796765u, 1806221337u, 2967062104u, 104581850u, 3712666779u,
            3719559378u, 113442451u, 2954949137u, 1800533072u, 110488916u, 3722767125u, 1795614615u, 2960646614u,
            1794412293u, 2978318660u, 124224966u, 3692462983u, 2983369347u, 1789107394u, 3695284288u, 120624641u,
            130654792u, 3703088137u, 1784326283u, 2972430026u, 3706697678u, 127840655u, 2977742093u, 1779284812u,
            1701301141u, 3189165524u, 150258006u, 3548759831u, 3191987731u, 1697699922u, 3553809616u, 144954001u,
            140175064u, 3542868121u, 1707731995u, 3199789658u, 3548181342u, 135132447u, 3203398045u, 1704919004u,
            3206385935u, 1684838222u, 3532561356u, 167746957u, 1681622153u, 3209331400u, 162041418u, 3537471499u,
            3525360706u, 156350979u, 3216225921u, 1690480832u, 151431620u, 3531059077u, 1687528199u, 3219432774u,
            182614240u, 3516104353u, 1735488035u, 3154146402u, 3519311206u, 179661607u, 3159844773u, 1730568676u,
            1742689709u, 3165541356u, 172777326u, 3510458671u, 3170451499u, 1736984170u, 3513404136u, 169561257u,
            3499631226u, 199828539u, 3171625145u, 1719283448u, 197015548u, 3503239613u, 1714240831u, 3176938366u,
            3181711159u, 1725172086u, 3493201396u, 189203381u, 1719868081u, 3186760944u, 185602162u, 3496023603u,
            3127684479u, 1629334334u, 3623856060u, 210674173u, 1632286969u, 3124477624u, 215593530u, 3618157691u,
            3612442674u, 203458163u, 3133311729u, 1639156912u, 209163700u, 3607532533u, 1642372983u, 3130366262u,
            1612117989u, 3144151460u, 226884902u, 3606379367u, 3140543075u, 1614930978u, 3601066144u, 231927521u,
            220977832u, 3596279017u, 1622724715u, 3150566954u, 3591229230u, 226281839u, 3147744749u, 1626325932u,
            3588824586u, 244848715u, 3095008457u, 1661670024u, 248449932u, 3586002381u, 1666974031u, 3089958670u,
            3100914503u, 1671771398u, 3578214788u, 238436293u, 1676814017u, 3095601280u, 241249282u, 3574606403u,
            261309584u, 3571598033u, 1644187219u, 3111208978u, 3568652566u, 264525655u, 3106298837u, 1649892756u,
            1655597533u, 3118428060u, 255681310u, 3561776479u, 3112729691u, 1660516890u, 3558569624u, 258633945u
    };
    size_t total = n + 4;
    uint32_t acc = 0;
#define OTA_BYTE(i) ((i) < 4 ? 0xFFu : (uint32_t)data[(i) - 4])
#define OTA_UPD(v) (acc = (acc << 8) ^ table[acc >> 24] ^ (v))
    for (long idx = (long)total - 1; idx >= 0; idx -= 2) {
        if (idx > 0) OTA_UPD(OTA_BYTE((size_t)idx - 1));
        OTA_UPD(OTA_BYTE((size_t)idx));
    }
#undef OTA_BYTE
#undef OTA_UPD
    return (acc << 16) | (acc >> 16);
}

static int handle_ota(device_t *d, const gnp_t *rq)
{
    fwu_ext_t *x = ext_of(d);
    const uint8_t *p = rq->data;
    uint8_t b[8];
    switch (rq->sub) {
    case 45: /* BC_OTA_SELECT_PARTITION */
        if (rq->type == PT_WRITE) { say("[%s] OTA partition %u selected", d->serial, rq->dlen ? p[0] : 0); ack(d, rq); }
        else if (rq->type == PT_READ) { b[0] = 0; reply(d, rq, b, 1); }
        return 1;
    case 23: /* BC_OTA_START: erase, then FLASH_ERASE_DONE */
        if (rq->type != PT_WRITE) return 0;
        x->ota_erased = 1;
        x->ota_len = 0;
        x->ota_next = 0;
        x->ota_total = 0;
        ack(d, rq);
        say("[%s] OTA flash erased", d->serial);
        send_event(d, CMD_FWU, 24, NULL, 0);
        return 1;
    case 25: /* BC_OTA_WRITE_CRC */
        if (rq->type != PT_WRITE) return 0;
        if (x->fail_ota) { x->fail_ota = 0; nack(d, rq, NACK_NO_SPACE); return 1; }
        if (!x->ota_erased) { nack(d, rq, NACK_BAD_STATE); return 1; }
        if (rq->dlen < 8) { nack(d, rq, NACK_ILLEGAL_PARAM); return 1; }
        x->ota_crc = (uint32_t)p[0] | ((uint32_t)p[1] << 8) | ((uint32_t)p[2] << 16) | ((uint32_t)p[3] << 24);
        x->ota_total = (uint32_t)p[4] | ((uint32_t)p[5] << 8);
        x->ota_preload = (uint32_t)p[6] | ((uint32_t)p[7] << 8);
        if (x->ota_total == 0 && rq->dlen >= 12) /* extended chunk numbers */
            x->ota_total = (uint32_t)p[8] | ((uint32_t)p[9] << 8) | ((uint32_t)p[10] << 16) | ((uint32_t)p[11] << 24);
        if (!x->ota_preload) x->ota_preload = 1;
        x->ota_next = 0;
        x->ota_len = 0;
        say("[%s] OTA transfer: %u chunks, preload %u, CRC %08x", d->serial, x->ota_total, x->ota_preload, x->ota_crc);
        ack(d, rq);
        return 1;
    case 26: { /* BC_OTA_WRITE_BLOCK (event): seq LE16, length, 0, data */
        if (rq->dlen < 4 || !x->ota_erased || !x->ota_total) return 1;
        uint32_t seq = (uint32_t)p[0] | ((uint32_t)p[1] << 8);
        size_t n = p[2];
        if (n > rq->dlen - 4) n = rq->dlen - 4;
        if (seq != (x->ota_next & 0xFFFF)) {
            say("[%s] OTA chunk %u out of sequence (expected %u)", d->serial, seq, x->ota_next);
            return 1;
        }
        if (x->ota_len + n > x->ota_cap) {
            x->ota_cap = (x->ota_len + n) * 2 + 4096;
            x->ota_data = realloc(x->ota_data, x->ota_cap);
        }
        memcpy(x->ota_data + x->ota_len, p + 4, n);
        x->ota_len += n;
        uint32_t nr = x->ota_next++;
        if (nr == 0 || nr % x->ota_preload == 0 || x->ota_next == x->ota_total) {
            uint8_t a[4] = {(uint8_t)nr, (uint8_t)(nr >> 8), (uint8_t)(nr >> 16), (uint8_t)(nr >> 24)};
            send_event(d, CMD_FWU, 27, a, 4);
        }
        if (x->ota_next == x->ota_total) {
            uint32_t crc = ota_crc_of(x->ota_data, x->ota_len);
            b[0] = crc == x->ota_crc ? 0 : 1;
            say("[%s] OTA image received: %zu bytes, CRC %s", d->serial, x->ota_len, b[0] ? "wrong" : "verified");
            send_event(d, CMD_FWU, 28, b, 1);
        }
        return 1;
    }
    case 30: /* BC_OTA_SOFTWARE_VERSION */
        if (rq->type == PT_WRITE && rq->dlen >= 3) {
            snprintf(x->ota_version, sizeof x->ota_version, "%u.%u.%u", rq->data[0], rq->data[1], rq->data[2]);
            say("[%s] OTA software version %s written", d->serial, x->ota_version);
            ack(d, rq);
        } else if (rq->type == PT_READ) {
            unsigned a = 0, bb = 0, c = 0;
            sscanf(d->fw, "%u.%u.%u", &a, &bb, &c);
            b[0] = (uint8_t)a; b[1] = (uint8_t)bb; b[2] = (uint8_t)c;
            reply(d, rq, b, 3);
        } else {
            nack(d, rq, NACK_ILLEGAL_PARAM);
        }
        return 1;
    case 29: /* BC_OTA_DFU_FROM_SQIF: flash the received image and restart */
        if (rq->type == PT_READ) return 0;
        if (!x->ota_total || x->ota_next != x->ota_total) { if (rq->type == PT_WRITE) nack(d, rq, NACK_BAD_STATE); return 1; }
        if (rq->type == PT_WRITE) ack(d, rq);
        say("[%s] OTA flashing; will reboot with version %s", d->serial, x->ota_version[0] ? x->ota_version : d->fw);
        schedule_reboot(d, x->ota_version[0] ? x->ota_version : NULL);
        x->ota_erased = 0;
        x->ota_total = 0;
        x->ota_version[0] = 0;
        return 1;
    }
    return 0;
}

/* Returns 1 when the packet was one of these blocks'. */
static int handle_fwu_ext(device_t *d, const gnp_t *rq)
{
    fwu_ext_t *x = ext_of(d);
    x->host_addr = rq->src;
    x->self_addr = rq->dst;
    if (rq->cmd == CMD_DFU && rq->sub == 0x00 && (rq->type == PT_WRITE || rq->type == PT_EVENT)) {
        /* FIRMWARE_UPDATE_OVER_DFU: re-enumerate with the DFU PID, as stdin "dfu" */
        if (rq->type == PT_WRITE) ack(d, rq);
        if (!d->dfupid) { say("[%s] has no DFU PID", d->serial); return 1; }
        close_device_clients(d);
        d->dfu_mode = 1;
        say("[%s] now in DFU mode (PID 0x%04X)", d->serial, cur_pid(d));
        return 1;
    }
    if (rq->cmd == CMD_DEVICE && rq->sub == 0x01 && rq->type == PT_EVENT) { /* ATTACH_EVENT */
        if (x->bulk_merge) {
            x->bulk_merge = 0;
            uint8_t s[1] = {0x10}; /* FWU_STATE done */
            say("[%s] library merge done", d->serial);
            send_event(d, CMD_STATUS, CMD_STATUS_FWU_STATE, s, 1);
        }
        return 1;
    }
    if (rq->cmd == CMD_DFU && rq->sub == 0x03 && rq->type == PT_WRITE && x->bulk_ready) {
        /* FIRMWARE_UPDATE_FROM_FILE after a bulk transfer: system update, then reboot */
        char v[32];
        build_vector_version(d, x->bulk_data, x->bulk_size, v, sizeof v);
        ack(d, rq);
        for (int pct = 0; pct <= 100; pct += 25) {
            uint8_t pr[4] = {0x01, 0, 0, (uint8_t)pct};
            send_event(d, CMD_STATUS, CMD_STATUS_FWU_PROGRESS, pr, 4);
        }
        uint8_t s[1] = {0x1A}; /* FWU_STATE: rebooting */
        send_event(d, CMD_STATUS, CMD_STATUS_FWU_STATE, s, 1);
        say("[%s] system update from the bulk transfer; will reboot with version %s", d->serial, v);
        x->bulk_ready = 0;
        x->bulk_merge = 1;
        schedule_reboot(d, v);
        return 1;
    }
    if (rq->cmd == CMD_FWU) return handle_ota(d, rq);
    return 0;
}

/* ---------------------------------------------------------------- Qualcomm HID */
/* The Qualcomm HID update (031) of a device whose IDENT FWU_PROTOCOL lists 10: DFU
 * FIRMWARE_UPDATE_FROM_FILE carries one step byte. PRE_CHECK_PACKAGE (3) is acknowledged.
 * ACCEPT_FILE (0) is acknowledged, then the device re-enumerates with its DFU PID and presents a
 * USB mass storage drive for the package: the folder <socket path>.drives/<serial>/, which the
 * win32 shim shows as the volume of the device while it is in DFU mode. FILE_TRANSFER_DONE (1)
 * makes the device install the package copied onto its drive (NACK FILE_NOT_FOUND when the drive
 * holds none): it leaves (the drive with it), comes back in DFU mode while it programs, then
 * leaves again and comes back in normal mode running the package's version. */
static int is_qualcomm_hid(const device_t *d)
{
    for (int i = 0; i < d->nfwu; i++)
        if (d->fwu[i] == 10) return 1;
    return 0;
}

static char qualcomm_version[MAX_DEV][32]; /* version being installed; "" when none */

static void qualcomm_drive(const device_t *d, char *out, size_t cap)
{
    snprintf(out, cap, "%s.drives/%s", sock_path, d->serial);
}

static void qualcomm_remove_drive(const device_t *d)
{
    char dir[512], path[1024];
    qualcomm_drive(d, dir, sizeof dir);
    DIR *dp = opendir(dir);
    if (!dp) return;
    struct dirent *e;
    while ((e = readdir(dp)) != NULL) {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0) continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        unlink(path);
    }
    closedir(dp);
    rmdir(dir);
}

/* Reads the first regular file on the device's drive; NULL when there is none. */
static uint8_t *qualcomm_read_package(const device_t *d, size_t *size, char *name, size_t ncap)
{
    char dir[512], path[1024];
    qualcomm_drive(d, dir, sizeof dir);
    DIR *dp = opendir(dir);
    if (!dp) return NULL;
    uint8_t *data = NULL;
    struct dirent *e;
    while (!data && (e = readdir(dp)) != NULL) {
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        struct stat st;
        if (stat(path, &st) != 0 || !S_ISREG(st.st_mode)) continue;
        FILE *f = fopen(path, "rb");
        if (!f) continue;
        data = malloc((size_t)st.st_size + 1);
        *size = data ? fread(data, 1, (size_t)st.st_size, f) : 0;
        fclose(f);
        snprintf(name, ncap, "%s", e->d_name);
    }
    closedir(dp);
    return data;
}

/* From run_timers: the drive goes whenever the device leaves USB; after the first restart of an
 * install the device comes back in DFU mode and programs for 10 s before its last restart. */
static void qualcomm_timers(device_t *d, double t)
{
    if (!is_qualcomm_hid(d)) return;
    if (d->reboot_at > 0 && t >= d->reboot_at) qualcomm_remove_drive(d);
    char *v = qualcomm_version[d - devs];
    if (v[0] && d->return_at > 0 && d->reboot_at == 0 && t >= d->return_at) {
        d->present = 1;
        d->reboot_at = t + 10.0;
        d->return_at = t + 12.0;
        snprintf(d->next_fw, sizeof d->next_fw, "%s", v);
        say("[%s] back in DFU mode, programming firmware version %s", d->serial, v);
        v[0] = 0;
    }
}

/* Returns 1 when the packet was this block's. */
static int handle_qualcomm(device_t *d, const gnp_t *rq)
{
    if (rq->cmd != CMD_DFU || rq->sub != 0x03 || rq->type != PT_WRITE || !is_qualcomm_hid(d)) return 0;
    if (rq->dlen < 1) { nack(d, rq, NACK_ILLEGAL_PARAM); return 1; }
    switch (rq->data[0]) {
    case 3: /* PRE_CHECK_PACKAGE */
        ack(d, rq);
        say("[%s] ready to accept a firmware package", d->serial);
        return 1;
    case 0: { /* ACCEPT_FILE */
        if (d->dfu_mode || !d->dfupid) { nack(d, rq, NACK_BAD_STATE); return 1; }
        char dir[512];
        snprintf(dir, sizeof dir, "%s.drives", sock_path);
        mkdir(dir, 0777);
        qualcomm_drive(d, dir, sizeof dir);
        mkdir(dir, 0777);
        ack(d, rq);
        close_device_clients(d);
        d->dfu_mode = 1;
        say("[%s] accepting a firmware package: now in DFU mode (PID 0x%04X) with drive %s", d->serial, cur_pid(d), dir);
        return 1;
    }
    case 1: { /* FILE_TRANSFER_DONE */
        if (!d->dfu_mode) { nack(d, rq, NACK_BAD_STATE); return 1; }
        size_t n = 0;
        char name[256];
        uint8_t *p = qualcomm_read_package(d, &n, name, sizeof name);
        if (!p) {
            say("[%s] no firmware package on its drive", d->serial);
            nack(d, rq, NACK_FILE_NOT_FOUND);
            return 1;
        }
        char *v = qualcomm_version[d - devs];
        build_vector_version(d, p, n, v, sizeof qualcomm_version[0]);
        free(p);
        ack(d, rq);
        say("[%s] installing %s from its drive; will reboot with version %s", d->serial, name, v);
        schedule_reboot(d, NULL);
        return 1;
    }
    }
    nack(d, rq, NACK_ILLEGAL_PARAM);
    return 1;
}

/* ---------------------------------------------------------------- dongle */
/* A USB dongle that carries one headset at GN address HS1: the line after the dongle's own line
 * has transport "dongle". The dongle passes the GN requests addressed to HS1 to that headset,
 * which answers (and sends its events) through the dongle; while the headset is away (rebooting)
 * the dongle answers them with NACK ILLEGAL_ADDR. The headset is on no bus of its own.
 * For a Sitel over-the-air update (032) the dongle itself answers FWU CHECK_FUOTA_START_CONDITIONS
 * (0: ready), DEVICE GET_FUOTA_MODE_PERMISSION (1: granted; 0 after stdin "fail fuota") and
 * END_FUOTA_MODE. */
#define ADDR_HS1 4
static int carried_by[MAX_DEV]; /* 1 + index of the dongle that carries the device; 0 for none */
static int refuse_fuota[MAX_DEV];

static void dongle_line(int i, const char *transport)
{
    if (strcasecmp(transport, "dongle") == 0 && i > 0) carried_by[i] = i; /* the line above */
}

static device_t *carrier_of(device_t *d) { return carried_by[d - devs] ? &devs[carried_by[d - devs] - 1] : d; }

static void handle_gnp(device_t *d, const uint8_t *p, size_t len);

/* Returns 1 when the request was for the headset the dongle carries or one of its FUOTA requests. */
static int pass_to_hs1(device_t *d, const gnp_t *rq, const uint8_t *p, size_t len)
{
    for (int i = 0; i < ndev; i++) {
        if (carried_by[i] != (int)(d - devs) + 1) continue;
        if (rq->dst == ADDR_HS1) {
            if (devs[i].present) handle_gnp(&devs[i], p, len);
            else if (rq->type != PT_EVENT) nack(d, rq, 0xF5);
        } else if (rq->cmd == CMD_FWU && rq->sub == 53 && rq->type == PT_READ) {
            uint8_t b[1] = {0};
            reply(d, rq, b, 1);
        } else if (rq->cmd == CMD_DEVICE && rq->sub == 0x69 && rq->type == PT_READ) {
            uint8_t b[1] = {(uint8_t)!refuse_fuota[d - devs]};
            refuse_fuota[d - devs] = 0;
            say("[%s] FUOTA mode %s", d->serial, b[0] ? "granted" : "refused");
            reply(d, rq, b, 1);
        } else if (rq->cmd == CMD_DEVICE && rq->sub == 0x6A && rq->type == PT_WRITE) {
            say("[%s] FUOTA mode ended", d->serial);
            ack(d, rq);
        } else {
            return 0;
        }
        return 1;
    }
    return 0;
}

static void handle_gnp(device_t *d, const uint8_t *p, size_t len)
{
    if (len < 5) return;
    gnp_t rq;
    rq.dst = p[0];
    rq.src = p[1];
    rq.id = p[2];
    rq.type = p[3] & 0xC0;
    size_t plen = p[3] & 0x3F;
    if (plen > len) plen = len;
    rq.cmd = p[4];
    rq.has_sub = rq.cmd != CMD_ACK && plen > 5;
    rq.sub = rq.has_sub ? p[5] : 0;
    rq.data = p + (rq.has_sub ? 6 : 5);
    rq.dlen = plen > (size_t)(rq.has_sub ? 6 : 5) ? plen - (rq.has_sub ? 6 : 5) : 0;
    if (verbose) {
        printf("[%s] <<", d->serial);
        for (size_t i = 0; i < plen; i++) printf(" %02x", p[i]);
        printf("\n");
        fflush(stdout);
    }
    if (!d->gnp) {
        say("[%s] ignores GN protocol packet (device without GN protocol)", d->serial);
        return;
    }
    if (rq.type == PT_REPLY) return;
    if (pass_to_hs1(d, &rq, p, len)) return;
    /* No simulated headset sits in a desk hub: requests to the desk hub address (48) get NACK
     * ILLEGAL_ADDR, so the host finds no hub device behind the headset. */
    if (rq.dst == 48) { if (rq.type != PT_EVENT) nack(d, &rq, 0xF5); return; }
    if (rq.cmd == CMD_ECHO) {
        if (rq.type == PT_READ) reply(d, &rq, rq.data, rq.dlen);
        else if (rq.type == PT_WRITE) ack(d, &rq);
        return;
    }
    if (!rq.has_sub) { if (rq.type != PT_EVENT) nack(d, &rq, NACK_UNKNOWN_SUB_CMD); return; }
    if (rq.cmd == CMD_FILE) { handle_file(d, &rq); return; }
    if (handle_fwu_ext(d, &rq)) return;
    if (handle_qualcomm(d, &rq)) return;
    if (rq.type == PT_EVENT) return;
    int rd = rq.type == PT_READ;
    uint8_t b[8];
    switch (rq.cmd) {
    case CMD_IDENT:
        if (!rd) break;
        switch (rq.sub) {
        case 0x00: reply_str(d, &rq, d->name, 0); return;             /* NAME */
        case 0x01: reply_str(d, &rq, d->serial, 1); return;           /* ID (serial) */
        case 0x02: b[0] = 0x01; b[1] = 0; b[2] = 0; reply(d, &rq, b, 3); return; /* TYPE: headset; group, identifier (product type) 0 */
        case 0x03: case 0x0E: reply_str(d, &rq, d->fw, 1); return;    /* VERSION, VERSION1 */
        case 0x11: b[0] = (uint8_t)cur_pid(d); b[1] = (uint8_t)(cur_pid(d) >> 8); reply(d, &rq, b, 2); return; /* PID */
        case 0x12: b[0] = 1; b[1] = 1; reply(d, &rq, b, 2); return;   /* VERSION_REQ: hardware 1, configuration 1 */
        case 0x13: b[0] = (uint8_t)d->dfupid; b[1] = (uint8_t)(d->dfupid >> 8); reply(d, &rq, b, 2); return; /* DFU_PID */
        case 0x14: reply(d, &rq, d->fwu, (size_t)d->nfwu); return;    /* FWU_PROTOCOL */
        case 0x15: reply_str(d, &rq, d->name, 0); return;             /* AUDIO_NAME */
        case 0x17: reply_str(d, &rq, d->name, 0); return;             /* BLUETOOTH_NAME */
        }
        break;
    case CMD_STATUS:
        if (!rd && rq.sub == 8 && rq.dlen >= 1) {                              /* BUSY_STATE write: busylight */
            d->busy = rq.data[0] != 0;
            say("[%s] busylight %s", d->serial, d->busy ? "on" : "off");
            ack(d, &rq);
            return;
        }
        if (!rd) break;
        switch (rq.sub) {
        case 0: b[0] = 0; reply(d, &rq, b, 1); return;                         /* USB_STATE: not busy */
        case 2: b[0] = 0; b[1] = (uint8_t)d->battery; reply(d, &rq, b, 2); return; /* HS_BATTERY: flags (not charging), level */
        case 8: b[0] = (uint8_t)d->busy; reply(d, &rq, b, 1); return;          /* BUSY_STATE */
        }
        break;
    case CMD_VIDEO:
        if (rd && rq.sub == 0x1D) { b[0] = 0; reply(d, &rq, b, 1); return; } /* CAMERA_STATUS: off */
        break;
    case CMD_DEVICE:
        if (rq.sub == 0x11 && rd) { b[0] = 1; reply(d, &rq, b, 1); return; } /* GET_CONFIG_MODE_PERMISSION */
        if (rq.sub == 0x12 && !rd) {                                         /* END_CONFIG_MODE */
            ack(d, &rq);
            if (d->dfu_mode) { say("[%s] leaving DFU mode", d->serial); schedule_reboot(d, NULL); }
            else if (memchr(d->fwu, 11, (size_t)d->nfwu)) { say("[%s] camera leaving configuration mode; restarting", d->serial); schedule_reboot(d, NULL); } /* MxUvc (fwu=11) */
            return;
        }
        break;
    case CMD_DFU:
        if (rq.sub == 0x03 && !rd) { /* FIRMWARE_UPDATE_FROM_FILE */
            simfile_t *f = find_file(d, "upgrade.zip");
            if (!f) for (int i = 0; i < MAX_FILES && !f; i++) if (d->files[i].data) f = &d->files[i];
            if (!f) { nack(d, &rq, NACK_FILE_NOT_FOUND); return; }
            char v[32];
            build_vector_version(d, f->data, f->size, v, sizeof v);
            ack(d, &rq);
            say("[%s] firmware update from file %s started; will reboot with version %s", d->serial, f->name, v);
            schedule_reboot(d, v);
            return;
        }
        break;
    }
    nack(d, &rq, NACK_UNKNOWN_SUB_CMD);
}

/* ---------------------------------------------------------------- HID output */

static const char *LED_NAMES1[8] = {"off-hook LED", "ring", "mute LED", "microphone mute LED", "online LED", "hold LED", "message waiting LED", "pseudo off-hook"};

static void handle_output_report(client_t *c, device_t *d, const uint8_t *r, size_t len)
{
    if (len < 2) return;
    if (r[0] == 1) {
        size_t n = len - 1 < 63 ? len - 1 : 63;
        if (c->pktlen + n > sizeof c->pkt) c->pktlen = 0;
        memcpy(c->pkt + c->pktlen, r + 1, n);
        c->pktlen += n;
        if (c->pktlen < 4) return;
        size_t need = c->pkt[3] & 0x3F;
        if (need < 5) { c->pktlen = 0; return; }
        if (c->pktlen < need) return;
        uint8_t p[64];
        memcpy(p, c->pkt, need);
        c->pktlen = 0;
        handle_gnp(d, p, need);
    } else if (r[0] == 3) {
        uint8_t l1 = r[1], l2 = len > 2 ? r[2] : 0;
        for (int i = 0; i < 8; i++)
            if ((l1 ^ d->leds1) & (1 << i)) say("[%s] %s %s", d->serial, LED_NAMES1[i], (l1 & (1 << i)) ? "on" : "off");
        if ((l2 ^ d->leds2) & 1) say("[%s] ringer %s", d->serial, (l2 & 1) ? "on" : "off");
        d->leds1 = l1;
        d->leds2 = l2;
    } else {
        say("[%s] output report id %u ignored", d->serial, r[0]);
    }
}

/* ---------------------------------------------------------------- requests */

static void hex_of(const uint8_t *b, size_t n, char *out)
{
    for (size_t i = 0; i < n; i++) sprintf(out + 2 * i, "%02x", b[i]);
    out[2 * n] = 0;
}

static void handle_command_line(int ci, char *line)
{
    client_t *c = &clients[ci];
    char *f[6];
    int nf = 0;
    char *s = line;
    f[nf++] = s;
    while (nf < 6 && (s = strchr(s, '\t'))) { *s++ = 0; f[nf++] = s; }
    char out[512];
    if (strcmp(f[0], "LIST") == 0) {
        for (int i = 0; i < ndev; i++) {
            device_t *d = &devs[i];
            if (!d->present || carrier_of(d) != d) continue;
            int n = snprintf(out, sizeof out, "DEV\t%s\t0x%04X\t0x%04X\t0x%04X\t%s\t%s\t%s\t%s\n", d->name, d->vid, cur_pid(d), d->dfupid,
                             d->serial, d->fw, d->usb ? "usb" : "ble", d->gnp ? "yes" : "no");
            write_all(c->fd, out, (size_t)n);
        }
        write_all(c->fd, "END\n", 4);
        close_client(ci);
        return;
    }
    device_t *d = nf > 1 ? find_device(f[1], 1) : NULL;
    if (strcmp(f[0], "OPEN") == 0 || strcmp(f[0], "GNP") == 0) {
        int hid = f[0][0] == 'O';
        if (!d || (hid && !d->usb)) { write_all(c->fd, "ERR\n", 4); close_client(ci); return; }
        write_all(c->fd, "OK\n", 3);
        c->state = hid ? C_HID : C_GNP;
        c->dev = (int)(d - devs);
        c->pktlen = 0;
        if (verbose) say("[%s] %s opened", d->serial, hid ? "HID handle" : "GNP channel");
        return;
    }
    if (strcmp(f[0], "BULK") == 0) {
        if (!d || !d->usb || !d->gnp) { write_all(c->fd, "ERR\n", 4); close_client(ci); return; }
        write_all(c->fd, "OK\n", 3);
        c->state = C_BULK;
        c->dev = (int)(d - devs);
        if (verbose) say("[%s] bulk pipes opened", d->serial);
        return;
    }
    if (strcmp(f[0], "GETREPORT") == 0 && d && nf >= 4) {
        uint8_t r[REPORT_LEN] = {0};
        size_t n;
        unsigned id = (unsigned)atoi(f[3]);
        if (f[2][0] == 'F') {
            if (id != 4) { write_all(c->fd, "ERR\n", 4); close_client(ci); return; }
            r[0] = 4;
            r[1] = d->feature1;
            n = 2;
        } else {
            r[0] = (uint8_t)id;
            if (id == 2) { r[1] = d->buttons1; r[2] = d->buttons2; }
            n = REPORT_LEN;
        }
        char hex[2 * REPORT_LEN + 1];
        hex_of(r, n, hex);
        int m = snprintf(out, sizeof out, "OK\t%s\n", hex);
        write_all(c->fd, out, (size_t)m);
        close_client(ci);
        return;
    }
    if (strcmp(f[0], "SET") == 0 && d && nf >= 4) {
        if (strcmp(f[2], "fw") == 0) {
            say("[%s] firmware %s installed; restarting", d->serial, f[3]);
            schedule_reboot(d, f[3]);
        } else if (strcmp(f[2], "version") == 0) {
            snprintf(d->fw, sizeof d->fw, "%s", f[3]);
            say("[%s] firmware version %s", d->serial, d->fw);
        } else if (strcmp(f[2], "serial") == 0) {
            say("[%s] serial number set to %s", d->serial, f[3]);
            snprintf(d->serial, sizeof d->serial, "%s", f[3]);
        } else if (strcmp(f[2], "dfu") == 0) {
            close_device_clients(d);
            d->dfu_mode = atoi(f[3]) != 0;
            say("[%s] %s DFU mode (PID 0x%04X)", d->serial, d->dfu_mode ? "now in" : "left", cur_pid(d));
        } else {
            write_all(c->fd, "ERR\n", 4);
            close_client(ci);
            return;
        }
        write_all(c->fd, "OK\n", 3);
        close_client(ci);
        return;
    }
    if (strcmp(f[0], "SETFEATURE") == 0 && d && nf >= 3) {
        unsigned id = 0, v = 0;
        sscanf(f[2], "%2x%2x", &id, &v);
        if (id == 4) {
            d->feature1 = (uint8_t)v;
            say("[%s] feature report 4 set to %02x", d->serial, v);
        }
        write_all(c->fd, "OK\n", 3);
        close_client(ci);
        return;
    }
    write_all(c->fd, "ERR\n", 4);
    close_client(ci);
}

/* Returns 0 to keep the client, -1 when it was closed. */
static int client_data(int ci)
{
    client_t *c = &clients[ci];
    ssize_t n = recv(c->fd, c->in + c->inlen, sizeof c->in - c->inlen, 0);
    if (n <= 0) {
        if (n < 0 && errno == EINTR) return 0;
        close_client(ci);
        return -1;
    }
    c->inlen += (size_t)n;
    for (;;) {
        c = &clients[ci];
        if (c->state == C_CMD) {
            uint8_t *nl = memchr(c->in, '\n', c->inlen);
            if (!nl) {
                if (c->inlen == sizeof c->in) { close_client(ci); return -1; }
                return 0;
            }
            *nl = 0;
            char line[1024];
            snprintf(line, sizeof line, "%s", (char *)c->in);
            size_t used = (size_t)(nl - c->in) + 1;
            memmove(c->in, c->in + used, c->inlen - used);
            c->inlen -= used;
            int before = nclients;
            handle_command_line(ci, line);
            if (nclients < before) return -1;
            continue;
        }
        device_t *d = &devs[c->dev];
        if (c->state == C_HID) {
            if (c->inlen < 2) return 0;
            size_t fl = (size_t)c->in[0] | ((size_t)c->in[1] << 8);
            if (c->inlen < 2 + fl) return 0;
            uint8_t rep[4096];
            memcpy(rep, c->in + 2, fl);
            memmove(c->in, c->in + 2 + fl, c->inlen - 2 - fl);
            c->inlen -= 2 + fl;
            handle_output_report(c, d, rep, fl);
        } else if (c->state == C_BULK) {
            if (c->inlen < 2) return 0;
            size_t fl = (size_t)c->in[0] | ((size_t)c->in[1] << 8);
            if (c->inlen < 2 + fl) return 0;
            uint8_t m[4096];
            memcpy(m, c->in + 2, fl);
            memmove(c->in, c->in + 2 + fl, c->inlen - 2 - fl);
            c->inlen -= 2 + fl;
            handle_bulk(c, d, m, fl);
        } else {
            if (c->inlen < 1) return 0;
            size_t fl = c->in[0];
            if (c->inlen < 1 + fl) return 0;
            uint8_t p[256];
            memcpy(p, c->in + 1, fl);
            memmove(c->in, c->in + 1 + fl, c->inlen - 1 - fl);
            c->inlen -= 1 + fl;
            handle_gnp(d, p, fl);
        }
        if (ci >= nclients || clients[ci].fd != c->fd) return -1;
    }
}

/* ---------------------------------------------------------------- stdin commands */

static device_t *pick_device(const char *serial)
{
    if (serial && *serial) {
        device_t *d = find_device(serial, 0);
        if (!d) say("no device with serial %s", serial);
        return d;
    }
    for (int i = 0; i < ndev; i++)
        if (devs[i].present) return &devs[i];
    say("no device present");
    return NULL;
}

static int button_bit(const char *name, int *byte, int *absolute)
{
    static const struct { const char *n; int byte, bit, abs; } B[] = {
        {"hook", 1, 0, 1}, {"mute", 1, 1, 0}, {"flash", 1, 2, 0}, {"redial", 1, 3, 0},
        {"linebusy", 1, 4, 1}, {"reject", 1, 5, 0}, {"qd", 2, 0, 1}, {"jack", 2, 1, 1},
    };
    for (size_t i = 0; i < sizeof B / sizeof B[0]; i++)
        if (strcasecmp(name, B[i].n) == 0) { *byte = B[i].byte; *absolute = B[i].abs; return B[i].bit; }
    return -1;
}

static void print_devices(void)
{
    for (int i = 0; i < ndev; i++) {
        device_t *d = &devs[i];
        say("%s | %s | VID 0x%04X PID 0x%04X DFU PID 0x%04X | serial %s | fw %s | %s | GNP %s | %s%s | %s, jack %s",
            d->present ? "present" : "absent ", d->name, d->vid, cur_pid(d), d->dfupid, d->serial, d->fw, carrier_of(d) != d ? "dongle" : d->usb ? "usb" : "ble",
            d->gnp ? "yes" : "no", d->dfu_mode ? "DFU mode" : "normal", d->reboot_at > 0 ? ", rebooting" : "",
            (d->buttons1 & 1) ? "off-hook" : "on-hook", (d->buttons2 & 2) ? "in" : "out");
    }
}

static int running = 1;

static void stdin_command(char *line)
{
    trim(line);
    if (!*line) return;
    char *w[4] = {0};
    int nw = 0;
    for (char *t = strtok(line, " \t"); t && nw < 4; t = strtok(NULL, " \t")) w[nw++] = t;
    if (strcmp(w[0], "list") == 0) { print_devices(); return; }
    if (strcmp(w[0], "quit") == 0 || strcmp(w[0], "exit") == 0) { running = 0; return; }
    if (strcmp(w[0], "help") == 0) {
        say("commands: list | press <button> [serial] | release <button> [serial] | jack in|out [serial] | qd in|out [serial]");
        say("          unplug [serial] | plug [serial] | reboot [serial] | dfu [serial] | version <ver> [serial] | nack file|off [serial] | verbose | quit");
        say("buttons: hook mute flash redial linebusy reject");
        return;
    }
    if (strcmp(w[0], "verbose") == 0) { verbose = !verbose; say("verbose %s", verbose ? "on" : "off"); return; }
    if ((strcmp(w[0], "press") == 0 || strcmp(w[0], "release") == 0) && nw >= 2) {
        int byte, abs;
        int bit = button_bit(w[1], &byte, &abs);
        if (bit < 0) { say("unknown button %s", w[1]); return; }
        device_t *d = pick_device(w[2]);
        if (!d) return;
        uint8_t *b = byte == 1 ? &d->buttons1 : &d->buttons2;
        int press = w[0][0] == 'p';
        if (press) *b |= (uint8_t)(1 << bit);
        else *b &= (uint8_t)~(1 << bit);
        send_button_report(d);
        if (press && !abs) {
            /* a relative button reports one press; the next report clears it */
            *b &= (uint8_t)~(1 << bit);
            send_button_report(d);
        }
        say("[%s] %s %s", d->serial, press ? "pressed" : "released", w[1]);
        return;
    }
    if ((strcmp(w[0], "jack") == 0 || strcmp(w[0], "qd") == 0) && nw >= 2) {
        device_t *d = pick_device(w[2]);
        if (!d) return;
        int bit = w[0][0] == 'j' ? 1 : 0;
        int in = strcasecmp(w[1], "in") == 0;
        if (in) { d->buttons2 |= (uint8_t)(1 << bit); d->feature1 |= (uint8_t)(1 << bit); }
        else { d->buttons2 &= (uint8_t)~(1 << bit); d->feature1 &= (uint8_t)~(1 << bit); }
        send_button_report(d);
        say("[%s] %s %s", d->serial, w[0], in ? "in" : "out");
        return;
    }
    if (strcmp(w[0], "unplug") == 0 || strcmp(w[0], "plug") == 0) {
        device_t *d = pick_device(w[1]);
        if (!d) return;
        d->present = w[0][0] == 'p';
        if (!d->present) close_device_clients(d);
        say("[%s] %s", d->serial, d->present ? "plugged in" : "unplugged");
        return;
    }
    if (strcmp(w[0], "reboot") == 0) {
        device_t *d = pick_device(w[1]);
        if (d) { d->dfu_mode = 0; schedule_reboot(d, NULL); say("[%s] rebooting", d->serial); }
        return;
    }
    if (strcmp(w[0], "dfu") == 0) {
        device_t *d = pick_device(w[1]);
        if (!d) return;
        close_device_clients(d);
        d->dfu_mode = 1;
        say("[%s] now in DFU mode (PID 0x%04X)", d->serial, cur_pid(d));
        return;
    }
    if (strcmp(w[0], "nack") == 0 && nw >= 2) { nack_command(w[1], w[2]); return; }
    if (strcmp(w[0], "fail") == 0 && nw >= 2) {
        device_t *d = pick_device(w[2]);
        if (!d) return;
        if (strcmp(w[1], "bulk") == 0) ext_of(d)->fail_bulk = 1;
        else if (strcmp(w[1], "ota") == 0) ext_of(d)->fail_ota = 1;
        else if (strcmp(w[1], "fuota") == 0) refuse_fuota[d - devs] = 1;
        else { say("fail bulk|ota|fuota [serial]"); return; }
        say("[%s] the next %s transfer will fail", d->serial, w[1]);
        return;
    }
    if (strcmp(w[0], "version") == 0 && nw >= 2) {
        device_t *d = pick_device(w[2]);
        if (d) { snprintf(d->fw, sizeof d->fw, "%s", w[1]); say("[%s] firmware version %s", d->serial, d->fw); }
        return;
    }
    say("unknown command (try help)");
}

/* ---------------------------------------------------------------- main loop */

static void run_timers(void)
{
    double t = now_s();
    for (int i = 0; i < ndev; i++) {
        device_t *d = &devs[i];
        qualcomm_timers(d, t);
        if (d->reboot_at > 0 && t >= d->reboot_at) {
            d->reboot_at = 0;
            d->present = 0;
            close_device_clients(d);
            say("[%s] rebooting (gone)", d->serial);
        }
        if (d->return_at > 0 && d->reboot_at == 0 && t >= d->return_at) {
            d->return_at = 0;
            d->present = 1;
            d->dfu_mode = 0;
            snprintf(d->fw, sizeof d->fw, "%s", d->next_fw);
            say("[%s] back, firmware version %s", d->serial, d->fw);
        }
    }
}

static int next_timeout_ms(void)
{
    double t = now_s(), next = -1;
    for (int i = 0; i < ndev; i++) {
        double a = devs[i].reboot_at > 0 ? devs[i].reboot_at : devs[i].return_at;
        if (a > 0 && (next < 0 || a < next)) next = a;
    }
    if (next < 0) return -1;
    double ms = (next - t) * 1000.0;
    return ms < 0 ? 0 : (int)ms + 1;
}

static void on_signal(int sig) { (void)sig; running = 0; }

int main(int argc, char **argv)
{
    const char *devfile = getenv("HEADSET_SIM_DEVICES");
    sock_path = getenv("HEADSET_SIM_SOCKET");
    for (int i = 1; i < argc; i++) {
        if (strcmp(argv[i], "--devices") == 0 && i + 1 < argc) devfile = argv[++i];
        else if (strcmp(argv[i], "--socket") == 0 && i + 1 < argc) sock_path = argv[++i];
        else if (strcmp(argv[i], "--verbose") == 0 || strcmp(argv[i], "-v") == 0) verbose = 1;
        else if (argv[i][0] != '-') devfile = argv[i];
        else { fprintf(stderr, "usage: headset-sim --devices <file> [--socket <path>] [--verbose]\n"); return 2; }
    }
    if (!sock_path || !*sock_path) sock_path = "/tmp/headset-sim.sock";
    if (!devfile) { fprintf(stderr, "headset-sim: no device list (--devices <file> or HEADSET_SIM_DEVICES)\n"); return 2; }
    if (load_devices(devfile) < 0) return 1;

    listen_fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    struct sockaddr_un a;
    memset(&a, 0, sizeof a);
    a.sun_family = AF_UNIX;
    snprintf(a.sun_path, sizeof a.sun_path, "%s", sock_path);
    unlink(sock_path);
    if (bind(listen_fd, (struct sockaddr *)&a, sizeof a) < 0 || listen(listen_fd, 64) < 0) {
        fprintf(stderr, "headset-sim: cannot listen on %s: %s\n", sock_path, strerror(errno));
        return 1;
    }
    signal(SIGPIPE, SIG_IGN);
    signal(SIGINT, on_signal);
    signal(SIGTERM, on_signal);
    say("headset-sim listening on %s with %d device(s)", sock_path, ndev);
    print_devices();

    int stdin_open = 1;
    char sbuf[1024];
    size_t slen = 0;
    while (running) {
        struct pollfd pf[2 + MAX_CLIENTS];
        int np = 0;
        pf[np].fd = listen_fd; pf[np].events = POLLIN; np++;
        pf[np].fd = stdin_open ? 0 : -1; pf[np].events = POLLIN; np++;
        int base = np;
        for (int i = 0; i < nclients; i++) { pf[np].fd = clients[i].fd; pf[np].events = POLLIN; np++; }
        int r = poll(pf, (nfds_t)np, next_timeout_ms());
        if (r < 0 && errno != EINTR) break;
        run_timers();
        if (r <= 0) continue;
        if (pf[0].revents & POLLIN) {
            int fd = accept4(listen_fd, NULL, NULL, SOCK_CLOEXEC);
            if (fd >= 0) {
                if (nclients < MAX_CLIENTS) {
                    memset(&clients[nclients], 0, sizeof clients[nclients]);
                    clients[nclients].fd = fd;
                    clients[nclients].state = C_CMD;
                    nclients++;
                } else {
                    close(fd);
                }
            }
        }
        if (pf[1].revents & (POLLIN | POLLHUP)) {
            ssize_t n = read(0, sbuf + slen, sizeof sbuf - 1 - slen);
            if (n <= 0) {
                stdin_open = 0; /* keep serving without stdin */
            } else {
                slen += (size_t)n;
                char *nl;
                while ((nl = memchr(sbuf, '\n', slen))) {
                    *nl = 0;
                    char line[1024];
                    snprintf(line, sizeof line, "%s", sbuf);
                    size_t used = (size_t)(nl - sbuf) + 1;
                    memmove(sbuf, sbuf + used, slen - used);
                    slen -= used;
                    stdin_command(line);
                }
                if (slen == sizeof sbuf - 1) slen = 0;
            }
        }
        /* clients: match poll results by fd, since the array changes while serving */
        for (int k = base; k < np; k++) {
            if (!(pf[k].revents & (POLLIN | POLLHUP | POLLERR))) continue;
            for (int i = 0; i < nclients; i++)
                if (clients[i].fd == pf[k].fd) { client_data(i); break; }
        }
    }
    unlink(sock_path);
    return 0;
}
