/*
 * Stand-in for the Windows Plug and Play device tree (as setupapi.dll/cfgmgr32.dll show it):
 * builds the device nodes, instance ids, interface paths and properties of the simulated
 * headsets. Per USB headset the tree has the Windows shape
 *   USB\VID_vvvv&PID_pppp\<serial>                 (setup class USB, GUID_DEVINTERFACE_USB_DEVICE)
 *    └ USB\VID_vvvv&PID_pppp&MI_03\7&<h>&0&0003     (setup class HIDClass)
 *       └ HID\VID_vvvv&PID_pppp&MI_03\8&<h>&0&0000  (setup class HIDClass, GUID_DEVINTERFACE_HID)
 * below a root hub, a PCI host controller and the tree root. A device in DFU mode whose simulator
 * folder <socket path>.drives/<serial> exists also presents its update drive as USB mass storage:
 *    └ USBSTOR\DISK&VEN_FENLARIO&PROD_UPDATE_DRIVE&REV_1.00\<serial>&0   (DiskDrive, GUID_DEVINTERFACE_DISK)
 *       └ STORAGE\VOLUME\_??_USBSTOR#DISK&...#<serial>&0#{disk}     (Volume, GUID_DEVINTERFACE_VOLUME)
 * whose volume kernel32 mounts at that folder.
 */
#include "win32sim.h"
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <stdlib.h>
#include <ctype.h>
#include <sys/stat.h>

const GUID GUID_DEVINTERFACE_HID_ = {0x4D1E55B2, 0xF16F, 0x11CF, {0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30}};
const GUID GUID_DEVINTERFACE_USB_DEVICE_ = {0xA5DCBF10, 0x6530, 0x11D2, {0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED}};
const GUID GUID_DEVCLASS_USB_ = {0x36FC9E60, 0xC465, 0x11CF, {0x80, 0x56, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00}};
const GUID GUID_DEVCLASS_HIDCLASS_ = {0x745A17A0, 0x74D3, 0x11D0, {0xB6, 0xFE, 0x00, 0xA0, 0xC9, 0x0F, 0x57, 0xDA}};
const GUID GUID_DEVCLASS_SYSTEM_ = {0x4D36E97D, 0xE325, 0x11CE, {0xBF, 0xC1, 0x08, 0x00, 0x2B, 0xE1, 0x03, 0x18}};
static const GUID GUID_DEVINTERFACE_DISK_ = {0x53F56307, 0xB6BF, 0x11D0, {0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B}};
static const GUID GUID_DEVINTERFACE_VOLUME_ = {0x53F5630D, 0xB6BF, 0x11D0, {0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B}};
static const GUID GUID_DEVCLASS_DISKDRIVE_ = {0x4D36E967, 0xE325, 0x11CE, {0xBF, 0xC1, 0x08, 0x00, 0x2B, 0xE1, 0x03, 0x18}};
static const GUID GUID_DEVCLASS_VOLUME_ = {0x71A27CDD, 0x812A, 0x11D0, {0xBE, 0xC7, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B}};
#define USBSTOR_DISK "DISK&VEN_FENLARIO&PROD_UPDATE_DRIVE&REV_1.00"
static const GUID GUID_CONTAINER_SYSTEM = {0x00000000, 0x0000, 0x0000, {0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF}};

int guid_eq(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

void guid_str(const GUID *g, char *out, int upper)
{
    sprintf(out, upper ? "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}"
                       : "{%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x}",
            g->Data1, g->Data2, g->Data3, g->Data4[0], g->Data4[1], g->Data4[2], g->Data4[3],
            g->Data4[4], g->Data4[5], g->Data4[6], g->Data4[7]);
}

static const simdev_t *dev_of(const simlist_t *l, DEVINST di)
{
    return DI_HASH(di) ? sim_find_hash(l, DI_HASH(di)) : NULL;
}

static int dev_index(const simlist_t *l, const simdev_t *d) { return (int)(d - l->dev); }

void node_drive_folder(const simdev_t *d, char *out, size_t cap)
{
    snprintf(out, cap, "%s.drives/%s", sim_socket_path(), d->serial);
}

static int has_drive(const simdev_t *d)
{
    char dir[512];
    struct stat st;
    if (!d->dfupid || d->pid != d->dfupid) return 0;
    node_drive_folder(d, dir, sizeof dir);
    return stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}

int node_exists(const simlist_t *l, DEVINST di)
{
    if (DI_HASH(di) == 0) return DI_NODE(di) >= NODE_ROOT && DI_NODE(di) <= NODE_HUB;
    const simdev_t *d = dev_of(l, di);
    if (d && (DI_NODE(di) == NODE_DISK || DI_NODE(di) == NODE_VOLUME)) return has_drive(d);
    return d && DI_NODE(di) >= NODE_USBDEV && DI_NODE(di) <= NODE_HID;
}

int node_volume_name(const simlist_t *l, DEVINST di, char *out, size_t cap)
{
    if (DI_NODE(di) != NODE_VOLUME || !node_exists(l, di)) return 0;
    snprintf(out, cap, "\\\\?\\Volume{%08x-0000-11f0-8000-%012x}\\", 0x5E1D0000u | (DI_HASH(di) >> 8), (unsigned)DI_HASH(di));
    return 1;
}

int node_instance_id(const simlist_t *l, DEVINST di, char *out, size_t cap)
{
    if (!node_exists(l, di)) return 0;
    if (DI_HASH(di) == 0) {
        static const char *ids[] = {"", "HTREE\\ROOT\\0", "PCI\\VEN_8086&DEV_A36D&SUBSYS_00000000&REV_10\\3&11583659&0&A0",
                                    "USB\\ROOT_HUB30\\4&2F1D3C5&0&0"};
        snprintf(out, cap, "%s", ids[DI_NODE(di)]);
        return 1;
    }
    const simdev_t *d = dev_of(l, di);
    switch (DI_NODE(di)) {
    case NODE_USBDEV: snprintf(out, cap, "USB\\VID_%04X&PID_%04X\\%s", d->vid, d->pid, d->serial); break;
    case NODE_USBIF: snprintf(out, cap, "USB\\VID_%04X&PID_%04X&MI_03\\7&%06X&0&0003", d->vid, d->pid, d->hash); break;
    case NODE_DISK: snprintf(out, cap, "USBSTOR\\" USBSTOR_DISK "\\%s&0", d->serial); break;
    case NODE_VOLUME: snprintf(out, cap, "STORAGE\\VOLUME\\_??_USBSTOR#" USBSTOR_DISK "#%s&0#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}", d->serial); break;
    default: snprintf(out, cap, "HID\\VID_%04X&PID_%04X&MI_03\\8&%06X&0&0000", d->vid, d->pid, d->hash); break;
    }
    return 1;
}

const GUID *node_setup_class(DEVINST di)
{
    if (DI_HASH(di) == 0) return DI_NODE(di) == NODE_HUB ? &GUID_DEVCLASS_USB_ : &GUID_DEVCLASS_SYSTEM_;
    if (DI_NODE(di) == NODE_DISK) return &GUID_DEVCLASS_DISKDRIVE_;
    if (DI_NODE(di) == NODE_VOLUME) return &GUID_DEVCLASS_VOLUME_;
    return DI_NODE(di) == NODE_USBDEV ? &GUID_DEVCLASS_USB_ : &GUID_DEVCLASS_HIDCLASS_;
}

const GUID *node_interface_class(DEVINST di)
{
    if (DI_HASH(di) == 0) return NULL;
    if (DI_NODE(di) == NODE_USBDEV) return &GUID_DEVINTERFACE_USB_DEVICE_;
    if (DI_NODE(di) == NODE_HID) return &GUID_DEVINTERFACE_HID_;
    if (DI_NODE(di) == NODE_DISK) return &GUID_DEVINTERFACE_DISK_;
    if (DI_NODE(di) == NODE_VOLUME) return &GUID_DEVINTERFACE_VOLUME_;
    return NULL;
}

int node_interface_path(const simlist_t *l, DEVINST di, char *out, size_t cap)
{
    const simdev_t *d = dev_of(l, di);
    if (!d) return 0;
    if (DI_NODE(di) == NODE_HID) {
        snprintf(out, cap, "\\\\?\\hid#vid_%04x&pid_%04x&mi_03#8&%06x&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
                 d->vid, d->pid, d->hash);
        return 1;
    }
    if (DI_NODE(di) == NODE_USBDEV) {
        snprintf(out, cap, "\\\\?\\usb#vid_%04x&pid_%04x#%s#{a5dcbf10-6530-11d2-901f-00c04fb951ed}", d->vid, d->pid, d->serial);
        return 1;
    }
    if (DI_NODE(di) == NODE_DISK || DI_NODE(di) == NODE_VOLUME) {
        snprintf(out, cap, "\\\\?\\%susbstor#disk&ven_fenlario&prod_update_drive&rev_1.00#%s&0#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}%s",
                 DI_NODE(di) == NODE_VOLUME ? "storage#volume#_??_" : "", d->serial,
                 DI_NODE(di) == NODE_VOLUME ? "#{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}" : "");
        return 1;
    }
    return 0;
}

DEVINST node_parent(const simlist_t *l, DEVINST di)
{
    if (!node_exists(l, di)) return 0;
    if (DI_HASH(di) == 0) return DI_NODE(di) == NODE_ROOT ? 0 : di - 1;
    if (DI_NODE(di) == NODE_USBDEV) return MKDEVINST(0, NODE_HUB);
    if (DI_NODE(di) == NODE_DISK) return MKDEVINST(DI_HASH(di), NODE_USBDEV);
    return di - 1;
}

DEVINST node_child(const simlist_t *l, DEVINST di)
{
    if (!node_exists(l, di)) return 0;
    if (DI_HASH(di) == 0) {
        if (DI_NODE(di) != NODE_HUB) return di + 1;
        return l->count > 0 ? MKDEVINST(l->dev[0].hash, NODE_USBDEV) : 0;
    }
    return DI_NODE(di) == NODE_HID || DI_NODE(di) == NODE_VOLUME ? 0 : di + 1;
}

DEVINST node_sibling(const simlist_t *l, DEVINST di)
{
    if (node_exists(l, di) && DI_HASH(di) != 0 && DI_NODE(di) == NODE_USBIF)
        return node_exists(l, MKDEVINST(DI_HASH(di), NODE_DISK)) ? MKDEVINST(DI_HASH(di), NODE_DISK) : 0;
    if (!node_exists(l, di) || DI_HASH(di) == 0 || DI_NODE(di) != NODE_USBDEV) return 0;
    int i = dev_index(l, dev_of(l, di));
    return i + 1 < l->count ? MKDEVINST(l->dev[i + 1].hash, NODE_USBDEV) : 0;
}

int node_all(const simlist_t *l, DEVINST *out, int cap)
{
    int n = 0;
    for (int k = NODE_ROOT; k <= NODE_HUB && n < cap; k++) out[n++] = MKDEVINST(0, k);
    for (int i = 0; i < l->count; i++)
        for (int k = NODE_USBDEV; k <= NODE_VOLUME && n < cap; k++)
            if (node_exists(l, MKDEVINST(l->dev[i].hash, k))) out[n++] = MKDEVINST(l->dev[i].hash, k);
    return n;
}

DEVINST node_from_instance_id(const simlist_t *l, const char *id)
{
    DEVINST all[NODE_MAX];
    int n = node_all(l, all, (int)(sizeof all / sizeof all[0]));
    char buf[512];
    for (int i = 0; i < n; i++)
        if (node_instance_id(l, all[i], buf, sizeof buf) && strcasecmp(buf, id) == 0) return all[i];
    return 0;
}

int node_from_path(const simlist_t *l, const char *path, DEVINST *di)
{
    char p[512];
    size_t i;
    for (i = 0; path[i] && i < sizeof p - 1; i++) p[i] = (char)tolower((unsigned char)path[i]);
    p[i] = 0;
    const char *pp = strstr(p, "pid_");
    if (!pp) return 0;
    unsigned pid = (unsigned)strtoul(pp + 4, NULL, 16);
    if (strncmp(p, "\\\\?\\hid#", 8) == 0) {
        const char *h = strstr(p, "#8&");
        if (!h) return 0;
        uint32_t hash = (uint32_t)strtoul(h + 3, NULL, 16);
        const simdev_t *d = sim_find_hash(l, hash);
        if (!d || d->pid != pid) return 0;
        *di = MKDEVINST(hash, NODE_HID);
        return 1;
    }
    if (strncmp(p, "\\\\?\\usb#", 8) == 0) {
        const char *s = strchr(p + 8, '#');
        if (!s) return 0;
        s++;
        const char *e = strchr(s, '#');
        size_t len = e ? (size_t)(e - s) : strlen(s);
        for (int k = 0; k < l->count; k++)
            if (strlen(l->dev[k].serial) == len && strncasecmp(l->dev[k].serial, s, len) == 0 && l->dev[k].pid == pid) {
                *di = MKDEVINST(l->dev[k].hash, NODE_USBDEV);
                return 1;
            }
    }
    return 0;
}

void node_container_id(const simlist_t *l, DEVINST di, GUID *out)
{
    const simdev_t *d = dev_of(l, di);
    if (!d) { *out = GUID_CONTAINER_SYSTEM; return; }
    uint32_t h2 = sim_hash(d->name) ^ 0x5A5A5A;
    GUID g = {0x5E1D0000u | (d->hash >> 8), (uint16_t)(d->hash & 0xFF), 0x4000, {0x80, 0x00, 0, 0, 0, 0, 0, 0}};
    g.Data4[2] = (uint8_t)(h2 >> 16); g.Data4[3] = (uint8_t)(h2 >> 8); g.Data4[4] = (uint8_t)h2;
    g.Data4[5] = (uint8_t)(d->hash >> 16); g.Data4[6] = (uint8_t)(d->hash >> 8); g.Data4[7] = (uint8_t)d->hash;
    *out = g;
}

static unsigned rev_of(const simdev_t *d)
{
    unsigned a = 0, b = 0;
    sscanf(d->fw, "%u.%u", &a, &b);
    return ((a % 100) / 10) << 12 | (a % 10) << 8 | ((b % 100) / 10) << 4 | (b % 10);
}

/* MULTI_SZ helper: appends s plus '\0'. */
static size_t msz_add(char *out, size_t cap, size_t pos, const char *s)
{
    size_t n = strlen(s) + 1;
    if (pos + n < cap) memcpy(out + pos, s, n);
    return pos + n;
}

int node_registry_property(const simlist_t *l, DEVINST di, uint32_t prop, char *out, size_t cap, size_t *outlen)
{
    if (!node_exists(l, di) || cap < 2) return 0;
    const simdev_t *d = dev_of(l, di);
    int node = DI_NODE(di), machine = DI_HASH(di) == 0;
    char tmp[256];
    out[0] = 0;
    if (!machine && (node == NODE_DISK || node == NODE_VOLUME)) {
        int disk = node == NODE_DISK;
        switch (prop) {
        case 1: snprintf(out, cap, "%s", disk ? "Disk drive" : "Generic volume"); break;         /* DEVICEDESC */
        case 5: snprintf(out, cap, "%s", disk ? "disk" : "volume"); break;                       /* SERVICE */
        case 8: snprintf(out, cap, "%s", disk ? "DiskDrive" : "Volume"); break;                  /* CLASS */
        case 9: guid_str(node_setup_class(di), out, 0); break;                                   /* CLASSGUID */
        case 13: if (!disk) return 0; snprintf(out, cap, "Fenlario Update Drive USB Device"); break; /* FRIENDLYNAME */
        case 23: snprintf(out, cap, "%s", disk ? "USBSTOR" : "STORAGE"); break;                  /* ENUMERATOR_NAME */
        case 37: { GUID g; node_container_id(l, di, &g); guid_str(&g, out, 0); break; }          /* BASE_CONTAINERID */
        default: return 0;
        }
        *outlen = strlen(out) + 1;
        return 1;
    }
    switch (prop) {
    case 1: /* CM_DRP_DEVICEDESC */
        if (machine) snprintf(out, cap, "%s", node == NODE_ROOT ? "Root" : node == NODE_PCI ? "USB xHCI Compliant Host Controller" : "USB Root Hub (USB 3.0)");
        else snprintf(out, cap, "%s", node == NODE_USBDEV ? "USB Composite Device" : node == NODE_USBIF ? "USB Input Device" : "HID-compliant vendor-defined device");
        break;
    case 2: /* CM_DRP_HARDWAREID */
    case 3: { /* CM_DRP_COMPATIBLEIDS */
        size_t pos = 0;
        if (machine) {
            if (prop == 3 || node == NODE_ROOT) return 0;
            pos = msz_add(out, cap, pos, node == NODE_PCI ? "PCI\\VEN_8086&DEV_A36D&SUBSYS_00000000&REV_10" : "USB\\ROOT_HUB30&VID8086&PIDA36D&REV0010");
        } else if (prop == 2) {
            const char *mi = node == NODE_USBDEV ? "" : "&MI_03";
            const char *en = node == NODE_HID ? "HID" : "USB";
            snprintf(tmp, sizeof tmp, "%s\\VID_%04X&PID_%04X&REV_%04X%s", en, d->vid, d->pid, rev_of(d), mi); pos = msz_add(out, cap, pos, tmp);
            snprintf(tmp, sizeof tmp, "%s\\VID_%04X&PID_%04X%s", en, d->vid, d->pid, mi); pos = msz_add(out, cap, pos, tmp);
            if (node == NODE_HID) pos = msz_add(out, cap, pos, "HID\\VID_0B0E&UP:FF00_U:0001");
        } else {
            if (node == NODE_USBDEV) {
                pos = msz_add(out, cap, pos, "USB\\DevClass_00&SubClass_00&Prot_00");
                pos = msz_add(out, cap, pos, "USB\\DevClass_00&SubClass_00");
                pos = msz_add(out, cap, pos, "USB\\DevClass_00");
                pos = msz_add(out, cap, pos, "USB\\COMPOSITE");
            } else if (node == NODE_USBIF) {
                pos = msz_add(out, cap, pos, "USB\\Class_03&SubClass_00&Prot_00");
                pos = msz_add(out, cap, pos, "USB\\Class_03");
            } else {
                pos = msz_add(out, cap, pos, "HID_DEVICE_UP:FF00_U:0001");
                pos = msz_add(out, cap, pos, "HID_DEVICE");
            }
        }
        if (pos + 1 < cap) out[pos] = 0;
        *outlen = pos + 1;
        return 7;
    }
    case 5: /* CM_DRP_SERVICE */
        if (machine) return 0;
        snprintf(out, cap, "%s", node == NODE_USBDEV ? "usbccgp" : node == NODE_USBIF ? "HidUsb" : "");
        if (!out[0]) return 0;
        break;
    case 8: /* CM_DRP_CLASS */
        snprintf(out, cap, "%s", machine ? (node == NODE_HUB ? "USB" : "System") : node == NODE_USBDEV ? "USB" : "HIDClass");
        break;
    case 9: /* CM_DRP_CLASSGUID */
    case 37: { /* CM_DRP_BASE_CONTAINERID */
        if (prop == 9) guid_str(node_setup_class(di), out, 0);
        else { GUID g; node_container_id(l, di, &g); guid_str(&g, out, 0); }
        break;
    }
    case 12: /* CM_DRP_MFG */
        snprintf(out, cap, "%s", machine ? "(Standard system devices)" : node == NODE_USBDEV ? "(Standard USB Host Controller)" : "(Standard system devices)");
        break;
    case 13: /* CM_DRP_FRIENDLYNAME */
        if (machine || node != NODE_USBDEV) return 0;
        snprintf(out, cap, "%s", d->name);
        break;
    case 14: /* CM_DRP_LOCATION_INFORMATION */
        if (machine || node != NODE_USBDEV) return 0;
        snprintf(out, cap, "Port_#%04d.Hub_#0001", dev_index(l, d) + 1);
        break;
    case 23: /* CM_DRP_ENUMERATOR_NAME */
        snprintf(out, cap, "%s", machine ? (node == NODE_ROOT ? "HTREE" : node == NODE_PCI ? "PCI" : "USB") : node == NODE_HID ? "HID" : "USB");
        break;
    case 29: { /* CM_DRP_ADDRESS (REG_DWORD) */
        if (machine || node != NODE_USBDEV || cap < 4) return 0;
        uint32_t a = (uint32_t)dev_index(l, d) + 1;
        memcpy(out, &a, 4);
        *outlen = 4;
        return 4;
    }
    default:
        return 0;
    }
    *outlen = strlen(out) + 1;
    return 1;
}
