/*
 * Stand-in for the Windows device DLLs (setupapi.dll, cfgmgr32.dll, hid.dll, kernel32.dll,
 * winusb.dll) on Linux/Mono: shared declarations of the native shim. The shim serves the
 * simulated headsets of stubs/HeadsetSimulator, reached over the Unix socket named by the
 * environment variable HEADSET_SIM_SOCKET.
 *
 * Windows conventions kept: WCHAR strings are UTF-16LE (2 bytes), BOOL is a 32-bit int, struct
 * layouts are the x64 ones, and the "last error" is handed to Mono through errno (Mono's
 * SetLastError=true reads errno right after the call).
 */
#ifndef WIN32SIM_H
#define WIN32SIM_H

#include <stdint.h>
#include <stddef.h>
#include <errno.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL;
typedef uint8_t BOOLEAN;
typedef uint16_t WCHAR;
typedef uint32_t DWORD;
typedef uint32_t ULONG;
typedef uint16_t USHORT;
typedef uint16_t USAGE;
typedef int32_t NTSTATUS;
typedef uint32_t CONFIGRET;
typedef uint32_t DEVINST;
typedef void *HANDLE;

typedef struct { uint32_t Data1; uint16_t Data2; uint16_t Data3; uint8_t Data4[8]; } GUID;

#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)

/* Win32 error codes */
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_OPERATION_ABORTED 995
#define ERROR_IO_INCOMPLETE 996
#define ERROR_IO_PENDING 997
#define ERROR_NOT_FOUND 1168
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define ERROR_INVALID_USER_BUFFER 1784
#define ERROR_NO_SUCH_DEVINST 0xE000020B

/* Mono reads errno as the Win32 last error; set it as the very last action. */
#define SET_LAST_ERROR(e) (errno = (int)(e))

/* ---- simulated devices (simclient.c) ---- */
#define SIM_MAX_DEVICES 32

typedef struct {
    char name[128];
    uint16_t vid, pid, dfupid;
    char serial[64];
    char fw[32];
    int usb;      /* transport usb (1) or ble (0) */
    int gnp;      /* GN protocol support */
    uint32_t hash;/* 24-bit id derived from the serial, used in DEVINST values and instance ids */
} simdev_t;

typedef struct {
    int count;
    simdev_t dev[SIM_MAX_DEVICES];
} simlist_t;

/* Fetches the present devices (USB transport only when usb_only). Returns 0 on success; on any
 * failure (simulator not running) the list is empty. */
int sim_list(simlist_t *out, int usb_only);
const simdev_t *sim_find_hash(const simlist_t *l, uint32_t hash);
uint32_t sim_hash(const char *serial);
/* Connects to the simulator and sends one command line; returns the socket or -1. */
int sim_connect_cmd(const char *line);
/* Reads one '\n'-terminated line from a socket (without the '\n'); returns length or -1. */
int sim_readline(int fd, char *buf, int cap);
int sim_write_all(int fd, const void *buf, size_t len);
const char *sim_socket_path(void);
int sim_read_all(int fd, void *buf, size_t len);

/* ---- device nodes (devtree.c) ---- */
/* DEVINST = (hash << 8) | node; hash 0 is the machine part of the tree. */
enum {
    NODE_ROOT = 1, NODE_PCI = 2, NODE_HUB = 3,     /* with hash 0 */
    NODE_USBDEV = 1, NODE_USBIF = 2, NODE_HID = 3, /* with a device hash */
    NODE_DISK = 4, NODE_VOLUME = 5                 /* the update drive, while the device presents one */
};
#define NODE_MAX (8 + 5 * SIM_MAX_DEVICES)
#define MKDEVINST(h, n) (((uint32_t)(h) << 8) | (uint32_t)(n))
#define DI_HASH(d) ((d) >> 8)
#define DI_NODE(d) ((d) & 0xFF)

extern const GUID GUID_DEVINTERFACE_HID_;
extern const GUID GUID_DEVINTERFACE_USB_DEVICE_;
extern const GUID GUID_DEVCLASS_USB_;
extern const GUID GUID_DEVCLASS_HIDCLASS_;
extern const GUID GUID_DEVCLASS_SYSTEM_;

int guid_eq(const GUID *a, const GUID *b);
void guid_str(const GUID *g, char *out, int upper);  /* "{xxxxxxxx-...}" */

/* Instance id / description of a node; returns 0 when the node does not exist in the list. */
int node_exists(const simlist_t *l, DEVINST di);
int node_instance_id(const simlist_t *l, DEVINST di, char *out, size_t cap);
const GUID *node_setup_class(DEVINST di);
const GUID *node_interface_class(DEVINST di); /* NULL when the node exposes no interface */
int node_interface_path(const simlist_t *l, DEVINST di, char *out, size_t cap);
DEVINST node_parent(const simlist_t *l, DEVINST di);
DEVINST node_child(const simlist_t *l, DEVINST di);
DEVINST node_sibling(const simlist_t *l, DEVINST di);
/* All present nodes in tree order; returns the count. */
int node_all(const simlist_t *l, DEVINST *out, int cap);
DEVINST node_from_instance_id(const simlist_t *l, const char *id);
/* Parses a HID/USB device interface path into (hash, pid, node); 0 if not one of ours. */
int node_from_path(const simlist_t *l, const char *path, DEVINST *di);
/* Registry-style string property (CM_DRP_*); returns type (1 REG_SZ, 7 REG_MULTI_SZ, 4 REG_DWORD)
 * and fills out (UTF-8; MULTI_SZ as '\0'-separated with a final extra '\0', len in *outlen), or 0
 * when the property is absent. */
int node_registry_property(const simlist_t *l, DEVINST di, uint32_t cm_drp, char *out, size_t cap, size_t *outlen);
void node_container_id(const simlist_t *l, DEVINST di, GUID *out);
/* The update drive of a device in DFU mode: the folder <socket path>.drives/<serial> that the
 * simulator makes; its volume node exists while that folder does. */
void node_drive_folder(const simdev_t *d, char *out, size_t cap);
/* "\\?\Volume{guid}\" of a volume node; 0 when di is none. */
int node_volume_name(const simlist_t *l, DEVINST di, char *out, size_t cap);

/* ---- strings ---- */
size_t utf8_to_utf16(const char *s, size_t slen, WCHAR *out, size_t cap); /* returns units written (no NUL) */
size_t utf16_to_utf8(const WCHAR *s, char *out, size_t cap);              /* NUL-terminated input */
size_t utf16_len(const WCHAR *s);

/* ---- kernel32 handle registry (kernel32.c) ---- */
#define KH_MAGIC_FILE 0x46494C45u
#define KH_MAGIC_EVENT 0x45564E54u
typedef struct khandle khandle_t;
khandle_t *kh_file(HANDLE h);  /* NULL if h is not an open file handle of the shim */
/* Serial/pid of the device behind a file handle. */
const char *kh_serial(khandle_t *k);
int kh_is_hid(khandle_t *k);
uint16_t kh_pid(khandle_t *k);
void kh_devinfo(khandle_t *k, simdev_t *out);

/* ---- WinUSB (winusb.c) ---- */
/* GetOverlappedResult on a file handle whose OVERLAPPED belongs to a WinUSB pipe read: returns 1
 * with *result set (and the last error), 0 when the OVERLAPPED is not one of winusb.c's. */
int winusb_overlapped_result(HANDLE hFile, void *ovl, DWORD *bytes, DWORD ms, BOOL *result);
BOOL SetEvent(HANDLE h);
BOOL ResetEvent(HANDLE h);

#endif
