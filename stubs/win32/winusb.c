/*
 * Stand-in for winusb.dll on Linux/Mono: WinUsb_Initialize on a file handle that kernel32's
 * CreateFile opened on the USB device interface path (\\?\usb#vid_..&pid_..#<serial>#{a5dcbf10-...})
 * of a simulated headset, WinUsb_Free, WinUsb_QueryInterfaceSettings and WinUsb_QueryPipe (one
 * interface with a bulk OUT pipe 0x01 and a bulk IN pipe 0x81), WinUsb_SetPipePolicy
 * (PIPE_TRANSFER_TIMEOUT), and WinUsb_ReadPipe/WinUsb_WritePipe, synchronous or OVERLAPPED (a read
 * with no data yet is pending and completes through kernel32's GetOverlappedResult on the file
 * handle). The pipes go to stubs/HeadsetSimulator over its Unix socket: after "BULK\t<serial>"
 * both directions carry frames of a 2-byte little-endian length and one transfer.
 */
#include "win32sim.h"
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <time.h>
#include <unistd.h>
#include <sys/socket.h>

#define WUSB_MAGIC 0x57555342u
#define PIPE_OUT 0x01
#define PIPE_IN 0x81
#define PIPE_MAX_PACKET 512
#define PIPE_TRANSFER_TIMEOUT 0x03
#define STATUS_PENDING 0x103
#define ERROR_SEM_TIMEOUT 121
#define INFINITE_WAIT 0xFFFFFFFFu
#define FRAME_MAX 4096
#define QUEUE_MAX 32

typedef struct {
    uintptr_t Internal, InternalHigh;
    uint32_t Offset, OffsetHigh;
    HANDLE hEvent;
} OVERLAPPED;

typedef struct {
    uint8_t bLength, bDescriptorType, bInterfaceNumber, bAlternateSetting, bNumEndpoints;
    uint8_t bInterfaceClass, bInterfaceSubClass, bInterfaceProtocol, iInterface;
} USB_INTERFACE_DESCRIPTOR;

typedef struct {
    int32_t PipeType; /* USBD_PIPE_TYPE: 2 = bulk */
    uint8_t PipeId;
    uint16_t MaximumPacketSize;
    uint8_t Interval;
} WINUSB_PIPE_INFORMATION;

typedef struct wusb {
    uint32_t magic;
    uint32_t mono_ref; /* always 0, as kernel32.c's handles */
    pthread_mutex_t mu, wmu;
    pthread_cond_t cv;
    HANDLE file;
    int fd, disconnected, freed;
    uint32_t timeout_in, timeout_out;
    uint8_t q[QUEUE_MAX][FRAME_MAX];
    DWORD qlen[QUEUE_MAX];
    int qhead, qcount;
    /* the one pending overlapped read */
    int pending, done;
    OVERLAPPED *ovl;
    uint8_t *buf;
    DWORD len, status, bytes;
    struct timespec deadline;
    struct wusb *next;
} wusb_t;

static pthread_mutex_t list_mu = PTHREAD_MUTEX_INITIALIZER;
static wusb_t *handles;

static wusb_t *wusb_of(HANDLE h)
{
    pthread_mutex_lock(&list_mu);
    wusb_t *w = handles;
    while (w && (w != (wusb_t *)h || w->freed)) w = w->next;
    pthread_mutex_unlock(&list_mu);
    return w;
}

static void deadline_in(struct timespec *ts, DWORD ms)
{
    clock_gettime(CLOCK_MONOTONIC, ts);
    ts->tv_sec += ms / 1000;
    ts->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (ts->tv_nsec >= 1000000000L) { ts->tv_sec++; ts->tv_nsec -= 1000000000L; }
}

static DWORD pop_frame(wusb_t *w, uint8_t *buf, DWORD len)
{
    int slot = w->qhead;
    DWORD c = w->qlen[slot] < len ? w->qlen[slot] : len;
    memcpy(buf, w->q[slot], c);
    w->qhead = (w->qhead + 1) % QUEUE_MAX;
    w->qcount--;
    return c;
}

/* With w->mu held. */
static void complete_pending(wusb_t *w, DWORD status, DWORD bytes)
{
    w->done = 1;
    w->status = status;
    w->bytes = bytes;
    w->ovl->Internal = status ? 0xC0000001u : 0;
    w->ovl->InternalHigh = bytes;
    if (w->ovl->hEvent) SetEvent(w->ovl->hEvent);
    pthread_cond_broadcast(&w->cv);
}

static void *reader_main(void *arg)
{
    wusb_t *w = arg;
    static uint8_t sink[FRAME_MAX];
    for (;;) {
        uint8_t hdr[2];
        if (sim_read_all(w->fd, hdr, 2) < 0) break;
        DWORD n = (DWORD)hdr[0] | ((DWORD)hdr[1] << 8);
        if (n > FRAME_MAX) break;
        pthread_mutex_lock(&w->mu);
        int slot = (w->qhead + w->qcount) % QUEUE_MAX;
        uint8_t *dst = w->qcount < QUEUE_MAX ? w->q[slot] : sink;
        pthread_mutex_unlock(&w->mu);
        if (sim_read_all(w->fd, dst, n) < 0) break;
        pthread_mutex_lock(&w->mu);
        if (dst != sink) {
            w->qlen[slot] = n;
            w->qcount++;
        }
        if (w->pending && !w->done && w->qcount > 0) complete_pending(w, 0, pop_frame(w, w->buf, w->len));
        pthread_cond_broadcast(&w->cv);
        pthread_mutex_unlock(&w->mu);
    }
    pthread_mutex_lock(&w->mu);
    w->disconnected = 1;
    if (w->pending && !w->done) complete_pending(w, ERROR_DEVICE_NOT_CONNECTED, 0);
    pthread_cond_broadcast(&w->cv);
    int fd = w->fd;
    w->fd = -1;
    pthread_mutex_unlock(&w->mu);
    close(fd);
    return NULL;
}

EXPORT BOOL WinUsb_Initialize(HANDLE DeviceHandle, HANDLE *InterfaceHandle)
{
    khandle_t *k = kh_file(DeviceHandle);
    if (!k || !InterfaceHandle) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (kh_is_hid(k)) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; } /* a HID node has no WinUSB driver */
    char line[128];
    snprintf(line, sizeof line, "BULK\t%s\n", kh_serial(k));
    int fd = sim_connect_cmd(line);
    char reply[64];
    if (fd < 0 || sim_readline(fd, reply, sizeof reply) < 0 || strcmp(reply, "OK") != 0) {
        if (fd >= 0) close(fd);
        SET_LAST_ERROR(ERROR_DEVICE_NOT_CONNECTED);
        return 0;
    }
    wusb_t *w = calloc(1, sizeof *w);
    w->magic = WUSB_MAGIC;
    pthread_mutex_init(&w->mu, NULL);
    pthread_mutex_init(&w->wmu, NULL);
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&w->cv, &ca);
    w->file = DeviceHandle;
    w->fd = fd;
    pthread_mutex_lock(&list_mu);
    w->next = handles;
    handles = w;
    pthread_mutex_unlock(&list_mu);
    pthread_t t;
    pthread_attr_t at;
    pthread_attr_init(&at);
    pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
    pthread_create(&t, &at, reader_main, w);
    pthread_attr_destroy(&at);
    *InterfaceHandle = w;
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL WinUsb_Free(HANDLE InterfaceHandle)
{
    wusb_t *w = wusb_of(InterfaceHandle);
    if (!w) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    pthread_mutex_lock(&w->mu);
    w->freed = 1;
    if (w->pending && !w->done) complete_pending(w, ERROR_OPERATION_ABORTED, 0);
    if (w->fd >= 0) shutdown(w->fd, SHUT_RDWR); /* the reader thread closes it */
    pthread_mutex_unlock(&w->mu);
    /* the struct stays listed (freed): a late GetOverlappedResult must not touch freed memory */
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL WinUsb_QueryInterfaceSettings(HANDLE InterfaceHandle, uint8_t AlternateSettingNumber, USB_INTERFACE_DESCRIPTOR *d)
{
    if (!wusb_of(InterfaceHandle) || !d) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (AlternateSettingNumber != 0) { SET_LAST_ERROR(ERROR_NO_MORE_ITEMS); return 0; }
    memset(d, 0, sizeof *d);
    d->bLength = 9;
    d->bDescriptorType = 4;
    d->bNumEndpoints = 2;
    d->bInterfaceClass = 0xFF; /* vendor specific */
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL WinUsb_QueryPipe(HANDLE InterfaceHandle, uint8_t AlternateInterfaceNumber, uint8_t PipeIndex, WINUSB_PIPE_INFORMATION *p)
{
    if (!wusb_of(InterfaceHandle) || !p) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (AlternateInterfaceNumber != 0 || PipeIndex > 1) { SET_LAST_ERROR(ERROR_NO_MORE_ITEMS); return 0; }
    p->PipeType = 2;
    p->PipeId = PipeIndex == 0 ? PIPE_OUT : PIPE_IN;
    p->MaximumPacketSize = PIPE_MAX_PACKET;
    p->Interval = 0;
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL WinUsb_SetPipePolicy(HANDLE InterfaceHandle, uint8_t PipeID, ULONG PolicyType, ULONG ValueLength, void *Value)
{
    wusb_t *w = wusb_of(InterfaceHandle);
    if (!w) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (PipeID != PIPE_IN && PipeID != PIPE_OUT) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    if (PolicyType == PIPE_TRANSFER_TIMEOUT) {
        if (ValueLength != 4 || !Value) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
        uint32_t ms;
        memcpy(&ms, Value, 4);
        if (PipeID == PIPE_IN) w->timeout_in = ms;
        else w->timeout_out = ms;
    }
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL WinUsb_WritePipe(HANDLE InterfaceHandle, uint8_t PipeID, const uint8_t *Buffer, ULONG BufferLength,
                             ULONG *LengthTransferred, OVERLAPPED *Overlapped)
{
    wusb_t *w = wusb_of(InterfaceHandle);
    if (!w) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (LengthTransferred) *LengthTransferred = 0;
    if (PipeID != PIPE_OUT || (!Buffer && BufferLength) || BufferLength > FRAME_MAX) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    uint8_t frame[2 + FRAME_MAX];
    frame[0] = (uint8_t)BufferLength;
    frame[1] = (uint8_t)(BufferLength >> 8);
    if (BufferLength) memcpy(frame + 2, Buffer, BufferLength);
    pthread_mutex_lock(&w->wmu);
    int r = w->fd >= 0 && !w->disconnected ? sim_write_all(w->fd, frame, BufferLength + 2) : -1;
    pthread_mutex_unlock(&w->wmu);
    if (r < 0) { SET_LAST_ERROR(ERROR_DEVICE_NOT_CONNECTED); return 0; }
    if (Overlapped) {
        Overlapped->Internal = 0;
        Overlapped->InternalHigh = BufferLength;
        if (Overlapped->hEvent) SetEvent(Overlapped->hEvent);
    }
    if (LengthTransferred) *LengthTransferred = BufferLength;
    SET_LAST_ERROR(0);
    return 1;
}

/* Waits, with w->mu held, until the pending read is done or its deadline passes. */
static void wait_pending(wusb_t *w, DWORD ms)
{
    struct timespec until;
    if (ms != INFINITE_WAIT) deadline_in(&until, ms);
    while (!w->done) {
        int has_deadline = w->timeout_in != 0;
        struct timespec limit = w->deadline;
        if (ms != INFINITE_WAIT && (!has_deadline || until.tv_sec < limit.tv_sec ||
                                    (until.tv_sec == limit.tv_sec && until.tv_nsec < limit.tv_nsec))) {
            limit = until;
            has_deadline = 1;
        }
        int rc = has_deadline ? pthread_cond_timedwait(&w->cv, &w->mu, &limit) : pthread_cond_wait(&w->cv, &w->mu);
        if (rc != 0 && !w->done) {
            struct timespec now;
            clock_gettime(CLOCK_MONOTONIC, &now);
            if (w->timeout_in && (now.tv_sec > w->deadline.tv_sec ||
                                  (now.tv_sec == w->deadline.tv_sec && now.tv_nsec >= w->deadline.tv_nsec))) {
                complete_pending(w, ERROR_SEM_TIMEOUT, 0); /* the pipe's transfer timeout */
            } else {
                return; /* the caller's own wait ran out */
            }
        }
    }
}

EXPORT BOOL WinUsb_ReadPipe(HANDLE InterfaceHandle, uint8_t PipeID, uint8_t *Buffer, ULONG BufferLength,
                            ULONG *LengthTransferred, OVERLAPPED *Overlapped)
{
    wusb_t *w = wusb_of(InterfaceHandle);
    if (!w) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (LengthTransferred) *LengthTransferred = 0;
    if (PipeID != PIPE_IN || !Buffer) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    pthread_mutex_lock(&w->mu);
    if (w->pending && !w->done) { pthread_mutex_unlock(&w->mu); SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    if (w->qcount > 0) {
        DWORD c = pop_frame(w, Buffer, BufferLength);
        pthread_mutex_unlock(&w->mu);
        if (Overlapped) {
            Overlapped->Internal = 0;
            Overlapped->InternalHigh = c;
            if (Overlapped->hEvent) SetEvent(Overlapped->hEvent);
        }
        if (LengthTransferred) *LengthTransferred = c;
        SET_LAST_ERROR(0);
        return 1;
    }
    if (w->disconnected) { pthread_mutex_unlock(&w->mu); SET_LAST_ERROR(ERROR_DEVICE_NOT_CONNECTED); return 0; }
    OVERLAPPED local;
    w->pending = 1;
    w->done = 0;
    w->ovl = Overlapped ? Overlapped : &local;
    w->buf = Buffer;
    w->len = BufferLength;
    if (w->timeout_in) deadline_in(&w->deadline, w->timeout_in);
    w->ovl->Internal = STATUS_PENDING;
    w->ovl->InternalHigh = 0;
    if (Overlapped) {
        if (Overlapped->hEvent) ResetEvent(Overlapped->hEvent);
        pthread_mutex_unlock(&w->mu);
        SET_LAST_ERROR(ERROR_IO_PENDING);
        return 0;
    }
    wait_pending(w, INFINITE_WAIT);
    DWORD status = w->status, n = w->bytes;
    w->pending = 0;
    pthread_mutex_unlock(&w->mu);
    if (status) { SET_LAST_ERROR(status); return 0; }
    if (LengthTransferred) *LengthTransferred = n;
    SET_LAST_ERROR(0);
    return 1;
}

/* kernel32's GetOverlappedResult(Ex) on the file handle of a WinUSB interface: returns 1 and sets
 * *result when the OVERLAPPED is that of a pending (or completed, not yet collected) pipe read. */
int winusb_overlapped_result(HANDLE hFile, void *ovl, DWORD *bytes, DWORD ms, BOOL *result)
{
    pthread_mutex_lock(&list_mu);
    wusb_t *w = handles;
    while (w && !(w->file == hFile && w->pending && (void *)w->ovl == ovl)) w = w->next;
    pthread_mutex_unlock(&list_mu);
    if (!w) return 0;
    pthread_mutex_lock(&w->mu);
    if (!w->done && ms != 0) wait_pending(w, ms);
    if (!w->done) {
        pthread_mutex_unlock(&w->mu);
        *result = 0;
        SET_LAST_ERROR(ms == 0 ? ERROR_IO_INCOMPLETE : 258 /* WAIT_TIMEOUT */);
        return 1;
    }
    DWORD status = w->status, n = w->bytes;
    w->pending = 0;
    pthread_mutex_unlock(&w->mu);
    if (bytes) *bytes = n;
    *result = status == 0;
    SET_LAST_ERROR(status);
    return 1;
}
