/*
 * Stand-in for the kernel32.dll calls used for device I/O on Linux/Mono: CreateFileW/A on the
 * device paths of the simulated headsets, ReadFile/WriteFile of HID reports (synchronous or
 * OVERLAPPED), GetOverlappedResult(Ex), CancelIo/CancelIoEx, CloseHandle, events
 * (CreateEventW/A, SetEvent, ResetEvent, WaitForSingleObject), SetThreadExecutionState, and the
 * volume calls GetVolumeNameForVolumeMountPointW / GetVolumePathNamesForVolumeNameW for the update
 * drive of a device in DFU mode (devtree.c), mounted at the folder the simulator makes for it.
 * Report I/O goes to stubs/HeadsetSimulator over its Unix socket: after "OPEN\t<serial>" both
 * directions carry frames of a 2-byte little-endian length and one report (report id first).
 *
 * Handles are pointers to shim structs whose second 32-bit word is 0, so that Mono's own handle
 * table, if handed one by mistake (SafeFileHandle release), sees a dead handle and refuses it.
 */
#include "win32sim.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/socket.h>

#define FILE_FLAG_OVERLAPPED 0x40000000u
#define STATUS_PENDING 0x103
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define REPORT_MAX 64
#define QUEUE_MAX 64
#define MAX_OPS 16

typedef struct {
    uintptr_t Internal, InternalHigh;
    uint32_t Offset, OffsetHigh;
    HANDLE hEvent;
} OVERLAPPED;

typedef struct kevent_s {
    uint32_t magic;
    uint32_t mono_ref; /* always 0, see above */
    pthread_mutex_t mu;
    pthread_cond_t cv;
    int manual, signaled;
} kevent_t;

typedef struct {
    int used, is_read, done;
    OVERLAPPED *ovl;
    uint8_t *buf;
    DWORD len, status, bytes;
    HANDLE event;
    unsigned long seq;
} op_t;

struct khandle {
    uint32_t magic;
    uint32_t mono_ref; /* always 0 */
    pthread_mutex_t mu;
    pthread_cond_t cv;
    pthread_mutex_t wmu;
    int is_hid, fd, closed, disconnected, overlapped;
    unsigned long cancel_gen, seq;
    simdev_t dev;
    uint8_t q[QUEUE_MAX][REPORT_MAX];
    int qlen[QUEUE_MAX], qhead, qcount;
    op_t ops[MAX_OPS];
};

/* ---- registry of live handles ---- */
static pthread_mutex_t reg_mu = PTHREAD_MUTEX_INITIALIZER;
static void *reg[4096];
static int reg_n;

static void reg_add(void *p)
{
    pthread_mutex_lock(&reg_mu);
    if (reg_n < 4096) reg[reg_n++] = p;
    pthread_mutex_unlock(&reg_mu);
}

static void reg_remove(void *p)
{
    pthread_mutex_lock(&reg_mu);
    for (int i = 0; i < reg_n; i++)
        if (reg[i] == p) { reg[i] = reg[--reg_n]; break; }
    pthread_mutex_unlock(&reg_mu);
}

static int reg_has(void *p, uint32_t magic)
{
    int found = 0;
    pthread_mutex_lock(&reg_mu);
    for (int i = 0; i < reg_n; i++)
        if (reg[i] == p) { found = *(uint32_t *)p == magic; break; }
    pthread_mutex_unlock(&reg_mu);
    return found;
}

khandle_t *kh_file(HANDLE h) { return reg_has(h, KH_MAGIC_FILE) ? (khandle_t *)h : NULL; }
static kevent_t *kh_event(HANDLE h) { return reg_has(h, KH_MAGIC_EVENT) ? (kevent_t *)h : NULL; }
const char *kh_serial(khandle_t *k) { return k->dev.serial; }
int kh_is_hid(khandle_t *k) { return k->is_hid; }
uint16_t kh_pid(khandle_t *k) { return k->dev.pid; }
void kh_devinfo(khandle_t *k, simdev_t *out) { *out = k->dev; }

/* ---- events ---- */
static void event_set(HANDLE h, int on)
{
    kevent_t *e = kh_event(h);
    if (!e) return;
    pthread_mutex_lock(&e->mu);
    e->signaled = on;
    if (on) pthread_cond_broadcast(&e->cv);
    pthread_mutex_unlock(&e->mu);
}

static HANDLE create_event(int manual, int initial)
{
    kevent_t *e = calloc(1, sizeof *e);
    e->magic = KH_MAGIC_EVENT;
    pthread_mutex_init(&e->mu, NULL);
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&e->cv, &ca);
    e->manual = manual;
    e->signaled = initial;
    reg_add(e);
    return e;
}

EXPORT HANDLE CreateEventW(void *sa, BOOL bManualReset, BOOL bInitialState, const WCHAR *lpName)
{
    (void)sa; (void)lpName;
    HANDLE h = create_event(bManualReset, bInitialState);
    SET_LAST_ERROR(0);
    return h;
}

EXPORT HANDLE CreateEventA(void *sa, BOOL bManualReset, BOOL bInitialState, const char *lpName)
{
    (void)sa; (void)lpName;
    HANDLE h = create_event(bManualReset, bInitialState);
    SET_LAST_ERROR(0);
    return h;
}

EXPORT BOOL SetEvent(HANDLE h)
{
    if (!kh_event(h)) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    event_set(h, 1);
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL ResetEvent(HANDLE h)
{
    if (!kh_event(h)) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    event_set(h, 0);
    SET_LAST_ERROR(0);
    return 1;
}

static void deadline_after(struct timespec *ts, DWORD ms)
{
    clock_gettime(CLOCK_MONOTONIC, ts);
    ts->tv_sec += ms / 1000;
    ts->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (ts->tv_nsec >= 1000000000L) { ts->tv_sec++; ts->tv_nsec -= 1000000000L; }
}

EXPORT DWORD WaitForSingleObject(HANDLE h, DWORD ms)
{
    kevent_t *e = kh_event(h);
    if (!e) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return WAIT_FAILED; }
    struct timespec ts;
    deadline_after(&ts, ms);
    pthread_mutex_lock(&e->mu);
    int timed_out = 0;
    while (!e->signaled && !timed_out) {
        if (ms == INFINITE) pthread_cond_wait(&e->cv, &e->mu);
        else if (pthread_cond_timedwait(&e->cv, &e->mu, &ts) != 0) timed_out = !e->signaled;
    }
    if (!timed_out && !e->manual) e->signaled = 0;
    pthread_mutex_unlock(&e->mu);
    SET_LAST_ERROR(0);
    return timed_out ? WAIT_TIMEOUT : WAIT_OBJECT_0;
}

EXPORT DWORD WaitForSingleObjectEx(HANDLE h, DWORD ms, BOOL alertable)
{
    (void)alertable;
    return WaitForSingleObject(h, ms);
}

/* ---- device files ---- */
static void complete_op(op_t *op, DWORD status, DWORD bytes)
{
    op->done = 1;
    op->status = status;
    op->bytes = bytes;
    if (op->event) event_set(op->event, 1);
}

static op_t *new_op(khandle_t *k)
{
    op_t *free_slot = NULL, *oldest_done = NULL;
    for (int i = 0; i < MAX_OPS; i++) {
        op_t *o = &k->ops[i];
        if (!o->used) { if (!free_slot) free_slot = o; }
        else if (o->done && (!oldest_done || o->seq < oldest_done->seq)) oldest_done = o;
    }
    op_t *o = free_slot ? free_slot : oldest_done;
    if (!o) return NULL;
    memset(o, 0, sizeof *o);
    o->used = 1;
    o->seq = ++k->seq;
    return o;
}

/* Sets the request's OVERLAPPED up the way Windows does when the I/O begins. */
static op_t *begin_op(khandle_t *k, OVERLAPPED *ovl, int is_read, uint8_t *buf, DWORD len)
{
    /* an OVERLAPPED reused while an old completion was never collected replaces it */
    for (int i = 0; i < MAX_OPS; i++)
        if (k->ops[i].used && k->ops[i].done && k->ops[i].ovl == ovl) k->ops[i].used = 0;
    op_t *o = new_op(k);
    if (!o) return NULL;
    o->is_read = is_read;
    o->ovl = ovl;
    o->buf = buf;
    o->len = len;
    o->event = ovl->hEvent;
    ovl->Internal = STATUS_PENDING;
    ovl->InternalHigh = 0;
    if (o->event) event_set(o->event, 0);
    return o;
}

static void fail_pending(khandle_t *k, OVERLAPPED *only, DWORD status, int *count)
{
    for (int i = 0; i < MAX_OPS; i++) {
        op_t *o = &k->ops[i];
        if (o->used && !o->done && (!only || o->ovl == only)) {
            complete_op(o, status, 0);
            if (count) (*count)++;
        }
    }
}

static void *reader_main(void *arg)
{
    khandle_t *k = arg;
    uint8_t buf[REPORT_MAX];
    for (;;) {
        uint8_t hdr[2];
        if (sim_read_all(k->fd, hdr, 2) < 0) break;
        size_t n = (size_t)hdr[0] | ((size_t)hdr[1] << 8);
        uint8_t big[4096];
        if (n > sizeof big || sim_read_all(k->fd, big, n) < 0) break;
        memset(buf, 0, sizeof buf);
        memcpy(buf, big, n < REPORT_MAX ? n : REPORT_MAX);
        pthread_mutex_lock(&k->mu);
        op_t *target = NULL;
        for (int i = 0; i < MAX_OPS; i++) {
            op_t *o = &k->ops[i];
            if (o->used && !o->done && o->is_read && (!target || o->seq < target->seq)) target = o;
        }
        if (target) {
            DWORD c = target->len < REPORT_MAX ? target->len : REPORT_MAX;
            memcpy(target->buf, buf, c);
            complete_op(target, 0, c);
        } else {
            if (k->qcount == QUEUE_MAX) { k->qhead = (k->qhead + 1) % QUEUE_MAX; k->qcount--; }
            int slot = (k->qhead + k->qcount) % QUEUE_MAX;
            memcpy(k->q[slot], buf, REPORT_MAX);
            k->qlen[slot] = REPORT_MAX;
            k->qcount++;
        }
        pthread_cond_broadcast(&k->cv);
        pthread_mutex_unlock(&k->mu);
    }
    pthread_mutex_lock(&k->mu);
    k->disconnected = 1;
    fail_pending(k, NULL, ERROR_DEVICE_NOT_CONNECTED, NULL);
    pthread_cond_broadcast(&k->cv);
    int fd = k->fd;
    k->fd = -1;
    pthread_mutex_unlock(&k->mu);
    close(fd);
    return NULL;
}

static HANDLE create_file(const char *path, DWORD flags)
{
    simlist_t l;
    DEVINST di;
    sim_list(&l, 1);
    if (!node_from_path(&l, path, &di)) { SET_LAST_ERROR(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE_VALUE; }
    const simdev_t *d = sim_find_hash(&l, DI_HASH(di));
    khandle_t *k = calloc(1, sizeof *k);
    k->magic = KH_MAGIC_FILE;
    pthread_mutex_init(&k->mu, NULL);
    pthread_mutex_init(&k->wmu, NULL);
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&k->cv, &ca);
    k->dev = *d;
    k->fd = -1;
    k->overlapped = (flags & FILE_FLAG_OVERLAPPED) != 0;
    k->is_hid = DI_NODE(di) == NODE_HID;
    if (k->is_hid) {
        char line[128];
        snprintf(line, sizeof line, "OPEN\t%s\n", d->serial);
        int fd = sim_connect_cmd(line);
        char reply[64];
        if (fd < 0 || sim_readline(fd, reply, sizeof reply) < 0 || strcmp(reply, "OK") != 0) {
            if (fd >= 0) close(fd);
            free(k);
            SET_LAST_ERROR(ERROR_FILE_NOT_FOUND);
            return INVALID_HANDLE_VALUE;
        }
        k->fd = fd;
        pthread_t t;
        pthread_attr_t at;
        pthread_attr_init(&at);
        pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
        pthread_create(&t, &at, reader_main, k);
        pthread_attr_destroy(&at);
    }
    reg_add(k);
    SET_LAST_ERROR(0);
    return k;
}

EXPORT HANDLE CreateFileW(const WCHAR *lpFileName, DWORD dwDesiredAccess, DWORD dwShareMode, void *sa,
                          DWORD dwCreationDisposition, DWORD dwFlagsAndAttributes, HANDLE hTemplateFile)
{
    (void)dwDesiredAccess; (void)dwShareMode; (void)sa; (void)dwCreationDisposition; (void)hTemplateFile;
    char path[512];
    if (!lpFileName) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return INVALID_HANDLE_VALUE; }
    utf16_to_utf8(lpFileName, path, sizeof path);
    return create_file(path, dwFlagsAndAttributes);
}

EXPORT HANDLE CreateFileA(const char *lpFileName, DWORD dwDesiredAccess, DWORD dwShareMode, void *sa,
                          DWORD dwCreationDisposition, DWORD dwFlagsAndAttributes, HANDLE hTemplateFile)
{
    (void)dwDesiredAccess; (void)dwShareMode; (void)sa; (void)dwCreationDisposition; (void)hTemplateFile;
    if (!lpFileName) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return INVALID_HANDLE_VALUE; }
    return create_file(lpFileName, dwFlagsAndAttributes);
}

int kh_send_report(khandle_t *k, const uint8_t *buf, size_t len)
{
    if (!k->is_hid || k->fd < 0 || k->disconnected || len > 4096) return -1;
    uint8_t frame[2 + 4096];
    frame[0] = (uint8_t)(len & 0xFF);
    frame[1] = (uint8_t)(len >> 8);
    memcpy(frame + 2, buf, len);
    pthread_mutex_lock(&k->wmu);
    int r = k->fd >= 0 ? sim_write_all(k->fd, frame, len + 2) : -1;
    pthread_mutex_unlock(&k->wmu);
    return r;
}

void kh_flush(khandle_t *k)
{
    pthread_mutex_lock(&k->mu);
    k->qcount = 0;
    pthread_mutex_unlock(&k->mu);
}

static DWORD pop_report(khandle_t *k, uint8_t *buf, DWORD len)
{
    int slot = k->qhead;
    DWORD c = (DWORD)k->qlen[slot] < len ? (DWORD)k->qlen[slot] : len;
    memcpy(buf, k->q[slot], c);
    k->qhead = (k->qhead + 1) % QUEUE_MAX;
    k->qcount--;
    return c;
}

EXPORT BOOL ReadFile(HANDLE hFile, void *lpBuffer, DWORD nNumberOfBytesToRead, DWORD *lpNumberOfBytesRead, OVERLAPPED *lpOverlapped)
{
    khandle_t *k = kh_file(hFile);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!k->is_hid) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    if (nNumberOfBytesToRead < REPORT_MAX || !lpBuffer) { SET_LAST_ERROR(ERROR_INVALID_USER_BUFFER); return 0; }
    if (lpNumberOfBytesRead) *lpNumberOfBytesRead = 0;
    pthread_mutex_lock(&k->mu);
    if (k->qcount > 0) {
        DWORD c = pop_report(k, lpBuffer, nNumberOfBytesToRead);
        if (lpOverlapped) {
            op_t *o = begin_op(k, lpOverlapped, 1, lpBuffer, nNumberOfBytesToRead);
            if (o) complete_op(o, 0, c);
            lpOverlapped->Internal = 0;
            lpOverlapped->InternalHigh = c;
        }
        pthread_mutex_unlock(&k->mu);
        if (lpNumberOfBytesRead) *lpNumberOfBytesRead = c;
        SET_LAST_ERROR(0);
        return 1;
    }
    if (k->disconnected || k->closed) {
        pthread_mutex_unlock(&k->mu);
        SET_LAST_ERROR(ERROR_DEVICE_NOT_CONNECTED);
        return 0;
    }
    if (lpOverlapped && k->overlapped) {
        op_t *o = begin_op(k, lpOverlapped, 1, lpBuffer, nNumberOfBytesToRead);
        pthread_mutex_unlock(&k->mu);
        SET_LAST_ERROR(o ? ERROR_IO_PENDING : ERROR_NOT_ENOUGH_MEMORY);
        return 0;
    }
    unsigned long gen = k->cancel_gen;
    while (k->qcount == 0 && !k->disconnected && !k->closed && k->cancel_gen == gen)
        pthread_cond_wait(&k->cv, &k->mu);
    if (k->qcount == 0) {
        DWORD err = (k->disconnected || k->closed) && k->cancel_gen == gen ? ERROR_DEVICE_NOT_CONNECTED : ERROR_OPERATION_ABORTED;
        pthread_mutex_unlock(&k->mu);
        SET_LAST_ERROR(err);
        return 0;
    }
    DWORD c = pop_report(k, lpBuffer, nNumberOfBytesToRead);
    pthread_mutex_unlock(&k->mu);
    if (lpNumberOfBytesRead) *lpNumberOfBytesRead = c;
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL WriteFile(HANDLE hFile, const void *lpBuffer, DWORD nNumberOfBytesToWrite, DWORD *lpNumberOfBytesWritten, OVERLAPPED *lpOverlapped)
{
    khandle_t *k = kh_file(hFile);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (lpNumberOfBytesWritten) *lpNumberOfBytesWritten = 0;
    if (!k->is_hid) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    if (!lpBuffer || nNumberOfBytesToWrite < REPORT_MAX) { SET_LAST_ERROR(ERROR_INVALID_USER_BUFFER); return 0; }
    int r = kh_send_report(k, lpBuffer, REPORT_MAX);
    DWORD status = r < 0 ? ERROR_DEVICE_NOT_CONNECTED : 0;
    DWORD bytes = r < 0 ? 0 : REPORT_MAX;
    if (lpOverlapped) {
        pthread_mutex_lock(&k->mu);
        op_t *o = begin_op(k, lpOverlapped, 0, NULL, 0);
        if (o) complete_op(o, status, bytes);
        lpOverlapped->Internal = status ? 0xC000009D /* STATUS_DEVICE_NOT_CONNECTED */ : 0;
        lpOverlapped->InternalHigh = bytes;
        pthread_mutex_unlock(&k->mu);
    }
    if (status) { SET_LAST_ERROR(status); return 0; }
    if (lpNumberOfBytesWritten) *lpNumberOfBytesWritten = bytes;
    SET_LAST_ERROR(0);
    return 1;
}

static op_t *find_op(khandle_t *k, OVERLAPPED *ovl)
{
    for (int i = 0; i < MAX_OPS; i++)
        if (k->ops[i].used && k->ops[i].ovl == ovl) return &k->ops[i];
    return NULL;
}

static BOOL overlapped_result(HANDLE hFile, OVERLAPPED *ovl, DWORD *bytes, DWORD ms)
{
    khandle_t *k = kh_file(hFile);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!ovl) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    struct timespec ts;
    deadline_after(&ts, ms);
    pthread_mutex_lock(&k->mu);
    op_t *o = find_op(k, ovl);
    if (!o) {
        pthread_mutex_unlock(&k->mu);
        BOOL wr;
        if (winusb_overlapped_result(hFile, ovl, bytes, ms, &wr)) return wr; /* a WinUSB pipe read (winusb.c) */
        /* an operation that completed at once and was already collected */
        if (ovl->Internal != STATUS_PENDING) {
            if (bytes) *bytes = (DWORD)ovl->InternalHigh;
            SET_LAST_ERROR(0);
            return 1;
        }
        SET_LAST_ERROR(ERROR_INVALID_PARAMETER);
        return 0;
    }
    int timed_out = 0;
    while (!o->done && !timed_out) {
        if (ms == 0) timed_out = 1;
        else if (ms == INFINITE) pthread_cond_wait(&k->cv, &k->mu);
        else if (pthread_cond_timedwait(&k->cv, &k->mu, &ts) != 0) timed_out = !o->done;
        if (!o->done && !timed_out) {
            /* completions signal the event and broadcast k->cv */
        }
    }
    if (!o->done) {
        pthread_mutex_unlock(&k->mu);
        SET_LAST_ERROR(ms == 0 ? ERROR_IO_INCOMPLETE : WAIT_TIMEOUT);
        return 0;
    }
    DWORD status = o->status, n = o->bytes;
    o->used = 0;
    pthread_mutex_unlock(&k->mu);
    ovl->Internal = status == 0 ? 0 : status == ERROR_OPERATION_ABORTED ? 0xC0000120 /* STATUS_CANCELLED */ : 0xC000009D;
    ovl->InternalHigh = n;
    if (bytes) *bytes = n;
    if (status) { SET_LAST_ERROR(status); return 0; }
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL GetOverlappedResult(HANDLE hFile, OVERLAPPED *lpOverlapped, DWORD *lpNumberOfBytesTransferred, BOOL bWait)
{
    return overlapped_result(hFile, lpOverlapped, lpNumberOfBytesTransferred, bWait ? INFINITE : 0);
}

EXPORT BOOL GetOverlappedResultEx(HANDLE hFile, OVERLAPPED *lpOverlapped, DWORD *lpNumberOfBytesTransferred, DWORD dwMilliseconds, BOOL bAlertable)
{
    (void)bAlertable;
    return overlapped_result(hFile, lpOverlapped, lpNumberOfBytesTransferred, dwMilliseconds);
}

static BOOL cancel(HANDLE hFile, OVERLAPPED *only, int any_is_ok)
{
    khandle_t *k = kh_file(hFile);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    int n = 0;
    pthread_mutex_lock(&k->mu);
    fail_pending(k, only, ERROR_OPERATION_ABORTED, &n);
    k->cancel_gen++;
    pthread_cond_broadcast(&k->cv);
    pthread_mutex_unlock(&k->mu);
    if (!n && !any_is_ok) { SET_LAST_ERROR(ERROR_NOT_FOUND); return 0; }
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL CancelIo(HANDLE hFile) { return cancel(hFile, NULL, 1); }
EXPORT BOOL CancelIoEx(HANDLE hFile, OVERLAPPED *lpOverlapped) { return cancel(hFile, lpOverlapped, 0); }

EXPORT BOOL CloseHandle(HANDLE h)
{
    kevent_t *e = kh_event(h);
    if (e) {
        reg_remove(e);
        pthread_mutex_lock(&e->mu);
        e->magic = 0;
        pthread_mutex_unlock(&e->mu);
        SET_LAST_ERROR(0);
        return 1;
    }
    khandle_t *k = kh_file(h);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    reg_remove(k);
    pthread_mutex_lock(&k->mu);
    k->closed = 1;
    k->magic = 0;
    fail_pending(k, NULL, ERROR_OPERATION_ABORTED, NULL);
    k->cancel_gen++;
    pthread_cond_broadcast(&k->cv);
    if (k->fd >= 0) shutdown(k->fd, SHUT_RDWR); /* the reader thread closes it */
    pthread_mutex_unlock(&k->mu);
    /* the struct is kept: threads still inside ReadFile may touch it */
    SET_LAST_ERROR(0);
    return 1;
}

/* Nothing to keep awake here; returns the previous state as Windows does. */
EXPORT DWORD SetThreadExecutionState(DWORD esFlags)
{
    static DWORD state = 0x80000000u;
    DWORD prev = state;
    if (esFlags & 0x80000000u) state = esFlags;
    SET_LAST_ERROR(0);
    return prev;
}

#define ERROR_MORE_DATA 234

/* The volume node whose interface path ("\\?\STORAGE#Volume#...\"), volume name
 * ("\\?\Volume{...}\") or mount folder is given; 0 when none. */
static DEVINST volume_of(const simlist_t *l, const WCHAR *name)
{
    char want[1024], have[1024];
    utf16_to_utf8(name, want, sizeof want);
    size_t n = strlen(want);
    while (n > 0 && (want[n - 1] == '\\' || want[n - 1] == '/')) want[--n] = 0;
    for (int i = 0; i < l->count; i++) {
        DEVINST di = MKDEVINST(l->dev[i].hash, NODE_VOLUME);
        if (!node_exists(l, di)) continue;
        for (int f = 0; f < 3; f++) {
            if (f == 0) node_interface_path(l, di, have, sizeof have);
            else if (f == 1) node_volume_name(l, di, have, sizeof have);
            else node_drive_folder(&l->dev[i], have, sizeof have);
            size_t m = strlen(have);
            while (m > 0 && (have[m - 1] == '\\' || have[m - 1] == '/')) have[--m] = 0;
            if (strcasecmp(have, want) == 0) return di;
        }
    }
    return 0;
}

EXPORT BOOL GetVolumeNameForVolumeMountPointW(const WCHAR *lpszVolumeMountPoint, WCHAR *lpszVolumeName, DWORD cchBufferLength)
{
    simlist_t l;
    char name[128];
    sim_list(&l, 1);
    DEVINST di = lpszVolumeMountPoint ? volume_of(&l, lpszVolumeMountPoint) : 0;
    if (!di || !node_volume_name(&l, di, name, sizeof name)) { SET_LAST_ERROR(ERROR_FILE_NOT_FOUND); return 0; }
    if (!lpszVolumeName || cchBufferLength < strlen(name) + 1) { SET_LAST_ERROR(ERROR_INSUFFICIENT_BUFFER); return 0; }
    size_t u = utf8_to_utf16(name, strlen(name), lpszVolumeName, cchBufferLength - 1);
    lpszVolumeName[u] = 0;
    SET_LAST_ERROR(0);
    return 1;
}

/* The one mount point of the volume (its folder, with a trailing '/'), as a MULTI_SZ. */
EXPORT BOOL GetVolumePathNamesForVolumeNameW(const WCHAR *lpszVolumeName, WCHAR *lpszVolumePathNames, DWORD cchBufferLength,
                                             DWORD *lpcchReturnLength)
{
    simlist_t l;
    char name[128], folder[1024];
    sim_list(&l, 1);
    DEVINST di = lpszVolumeName ? volume_of(&l, lpszVolumeName) : 0;
    WCHAR given[128];
    if (di && node_volume_name(&l, di, name, sizeof name)) {
        size_t u = utf8_to_utf16(name, strlen(name), given, 127);
        given[u] = 0;
        if (utf16_len(lpszVolumeName) != u || memcmp(given, lpszVolumeName, u * 2) != 0) di = 0; /* only by volume name */
    }
    if (!di) { SET_LAST_ERROR(ERROR_FILE_NOT_FOUND); return 0; }
    node_drive_folder(sim_find_hash(&l, DI_HASH(di)), folder, sizeof folder - 1);
    strcat(folder, "/");
    size_t need = strlen(folder) + 2;
    if (lpcchReturnLength) *lpcchReturnLength = (DWORD)need;
    if (!lpszVolumePathNames || cchBufferLength < need) { SET_LAST_ERROR(ERROR_MORE_DATA); return 0; }
    size_t u = utf8_to_utf16(folder, strlen(folder), lpszVolumePathNames, cchBufferLength - 2);
    lpszVolumePathNames[u] = 0;
    lpszVolumePathNames[u + 1] = 0;
    SET_LAST_ERROR(0);
    return 1;
}
