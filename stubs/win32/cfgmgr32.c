/*
 * Stand-in for cfgmgr32.dll (CM_* device tree and property calls) on Linux/Mono, serving the
 * simulated headsets of stubs/HeadsetSimulator. CM_* calls return CONFIGRET codes; W functions
 * take UTF-16, A functions UTF-8.
 */
#include "win32sim.h"
#include <string.h>
#include <stdio.h>

#define CR_SUCCESS 0x00
#define CR_INVALID_POINTER 0x03
#define CR_INVALID_DEVNODE 0x05
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_BUFFER_SMALL 0x1A
#define CR_NO_SUCH_VALUE 0x25

typedef struct { GUID fmtid; uint32_t pid; } DEVPROPKEY;

#define DEVPROP_TYPE_UINT32 0x07
#define DEVPROP_TYPE_GUID 0x0D
#define DEVPROP_TYPE_BOOLEAN 0x11
#define DEVPROP_TYPE_STRING 0x12
#define DEVPROP_TYPE_STRING_LIST 0x2012

static CONFIGRET relative(DEVINST *out, DEVINST di, int which)
{
    if (!out) return CR_INVALID_POINTER;
    simlist_t l;
    sim_list(&l, 1);
    if (!node_exists(&l, di)) { *out = 0; return CR_INVALID_DEVNODE; }
    DEVINST r = which == 0 ? node_parent(&l, di) : which == 1 ? node_child(&l, di) : node_sibling(&l, di);
    *out = r;
    return r ? CR_SUCCESS : CR_NO_SUCH_DEVNODE;
}

EXPORT CONFIGRET CM_Get_Parent(DEVINST *pdnDevInst, DEVINST dnDevInst, ULONG ulFlags) { (void)ulFlags; return relative(pdnDevInst, dnDevInst, 0); }
EXPORT CONFIGRET CM_Get_Child(DEVINST *pdnDevInst, DEVINST dnDevInst, ULONG ulFlags) { (void)ulFlags; return relative(pdnDevInst, dnDevInst, 1); }
EXPORT CONFIGRET CM_Get_Sibling(DEVINST *pdnDevInst, DEVINST dnDevInst, ULONG ulFlags) { (void)ulFlags; return relative(pdnDevInst, dnDevInst, 2); }

static CONFIGRET device_id(DEVINST di, void *buf, ULONG len, int wide)
{
    simlist_t l;
    sim_list(&l, 1);
    char id[512];
    if (!node_instance_id(&l, di, id, sizeof id)) return CR_INVALID_DEVNODE;
    if (!buf) return CR_INVALID_POINTER;
    size_t units = wide ? utf8_to_utf16(id, strlen(id), NULL, 0) : strlen(id);
    if (len < units) return CR_BUFFER_SMALL;
    if (wide) {
        utf8_to_utf16(id, strlen(id), buf, len);
        if (units < len) ((WCHAR *)buf)[units] = 0;
    } else {
        memcpy(buf, id, units);
        if (units < len) ((char *)buf)[units] = 0;
    }
    return CR_SUCCESS;
}

EXPORT CONFIGRET CM_Get_Device_IDW(DEVINST dnDevInst, WCHAR *Buffer, ULONG BufferLen, ULONG ulFlags) { (void)ulFlags; return device_id(dnDevInst, Buffer, BufferLen, 1); }
EXPORT CONFIGRET CM_Get_Device_IDA(DEVINST dnDevInst, char *Buffer, ULONG BufferLen, ULONG ulFlags) { (void)ulFlags; return device_id(dnDevInst, Buffer, BufferLen, 0); }

EXPORT CONFIGRET CM_Get_Device_ID_Size(ULONG *pulLen, DEVINST dnDevInst, ULONG ulFlags)
{
    (void)ulFlags;
    if (!pulLen) return CR_INVALID_POINTER;
    simlist_t l;
    sim_list(&l, 1);
    char id[512];
    if (!node_instance_id(&l, dnDevInst, id, sizeof id)) return CR_INVALID_DEVNODE;
    *pulLen = (ULONG)strlen(id);
    return CR_SUCCESS;
}

static CONFIGRET locate(DEVINST *out, const char *id)
{
    if (!out) return CR_INVALID_POINTER;
    simlist_t l;
    sim_list(&l, 1);
    DEVINST di = (id && *id) ? node_from_instance_id(&l, id) : MKDEVINST(0, NODE_ROOT);
    *out = di;
    return di ? CR_SUCCESS : CR_NO_SUCH_DEVNODE;
}

EXPORT CONFIGRET CM_Locate_DevNodeW(DEVINST *pdnDevInst, const WCHAR *pDeviceID, ULONG ulFlags)
{
    (void)ulFlags;
    char id[512] = "";
    if (pDeviceID) utf16_to_utf8(pDeviceID, id, sizeof id);
    return locate(pdnDevInst, id);
}

EXPORT CONFIGRET CM_Locate_DevNodeA(DEVINST *pdnDevInst, const char *pDeviceID, ULONG ulFlags)
{
    (void)ulFlags;
    return locate(pdnDevInst, pDeviceID);
}

static CONFIGRET registry_property(DEVINST di, ULONG prop, ULONG *type, void *buf, ULONG *len, int wide)
{
    if (!len) return CR_INVALID_POINTER;
    simlist_t l;
    sim_list(&l, 1);
    if (!node_exists(&l, di)) return CR_INVALID_DEVNODE;
    char val[1024];
    size_t vlen = 0;
    int t = node_registry_property(&l, di, prop, val, sizeof val, &vlen);
    if (!t) return CR_NO_SUCH_VALUE;
    ULONG need = (t == 4 || !wide) ? (ULONG)vlen : (ULONG)utf8_to_utf16(val, vlen, NULL, 0) * 2;
    if (type) *type = (ULONG)t;
    if (!buf || *len < need) { *len = need; return CR_BUFFER_SMALL; }
    if (t == 4 || !wide) memcpy(buf, val, need);
    else utf8_to_utf16(val, vlen, buf, need / 2);
    *len = need;
    return CR_SUCCESS;
}

EXPORT CONFIGRET CM_Get_DevNode_Registry_PropertyW(DEVINST dnDevInst, ULONG ulProperty, ULONG *pulRegDataType,
                                                   void *Buffer, ULONG *pulLength, ULONG ulFlags)
{
    (void)ulFlags;
    return registry_property(dnDevInst, ulProperty, pulRegDataType, Buffer, pulLength, 1);
}

EXPORT CONFIGRET CM_Get_DevNode_Registry_PropertyA(DEVINST dnDevInst, ULONG ulProperty, ULONG *pulRegDataType,
                                                   void *Buffer, ULONG *pulLength, ULONG ulFlags)
{
    (void)ulFlags;
    return registry_property(dnDevInst, ulProperty, pulRegDataType, Buffer, pulLength, 0);
}

EXPORT CONFIGRET CM_Get_DevNode_Status(ULONG *pulStatus, ULONG *pulProblemNumber, DEVINST dnDevInst, ULONG ulFlags)
{
    (void)ulFlags;
    if (!pulStatus || !pulProblemNumber) return CR_INVALID_POINTER;
    simlist_t l;
    sim_list(&l, 1);
    if (!node_exists(&l, dnDevInst)) return CR_NO_SUCH_DEVNODE;
    *pulStatus = 0x0180200A; /* DN_DRIVER_LOADED | DN_STARTED | DN_DISABLEABLE | DN_NT_ENUMERATOR | DN_NT_DRIVER */
    *pulProblemNumber = 0;
    return CR_SUCCESS;
}

/* ---- unified device properties (DEVPROPKEY) ---- */
static const GUID CAT_DEVICE = {0xA45C254E, 0xDF1C, 0x4EFD, {0x80, 0x20, 0x67, 0xD1, 0x46, 0xA8, 0x50, 0xE0}};
static const GUID CAT_INSTANCE = {0x78C34FC8, 0x104A, 0x4ACA, {0x9E, 0xA4, 0x52, 0x4D, 0x52, 0x99, 0x6E, 0x57}};
static const GUID CAT_RELATIONS = {0x4340A6C5, 0x93FA, 0x4706, {0x97, 0x2C, 0x7B, 0x64, 0x80, 0x08, 0xA5, 0xA7}};
static const GUID CAT_CONTAINER = {0x8C7ED206, 0x3F8A, 0x4827, {0xB3, 0xAB, 0xAE, 0x9E, 0x1F, 0xAE, 0xFC, 0x6C}};
static const GUID CAT_STATUS = {0x540B947E, 0x8B40, 0x45BC, {0xA8, 0xA2, 0x6A, 0x0B, 0x89, 0x4C, 0xBD, 0xA2}};

typedef struct { const GUID *cat; uint32_t pid; } keydef_t;
static const keydef_t KEYS[] = {
    {&CAT_DEVICE, 2},     /* DeviceDesc */
    {&CAT_DEVICE, 3},     /* HardwareIds */
    {&CAT_DEVICE, 4},     /* CompatibleIds */
    {&CAT_DEVICE, 9},     /* Class */
    {&CAT_DEVICE, 10},    /* ClassGuid */
    {&CAT_DEVICE, 13},    /* Manufacturer */
    {&CAT_DEVICE, 14},    /* FriendlyName */
    {&CAT_DEVICE, 15},    /* LocationInfo */
    {&CAT_DEVICE, 24},    /* EnumeratorName */
    {&CAT_INSTANCE, 256}, /* InstanceId */
    {&CAT_RELATIONS, 8},  /* Parent */
    {&CAT_RELATIONS, 9},  /* Children */
    {&CAT_CONTAINER, 2},  /* ContainerId */
    {&CAT_STATUS, 4},     /* BusReportedDeviceDesc */
    {&CAT_STATUS, 5},     /* IsPresent */
};
#define NKEYS ((int)(sizeof KEYS / sizeof KEYS[0]))

/* Value of key k for node di as (type, bytes); returns 0 if the node has no such value. */
static int prop_value(const simlist_t *l, DEVINST di, int k, uint32_t *type, uint8_t *out, size_t cap, size_t *len)
{
    char s[1024];
    size_t slen = 0;
    int t;
    const keydef_t *kd = &KEYS[k];
    if (kd->cat == &CAT_CONTAINER || (kd->cat == &CAT_DEVICE && kd->pid == 10)) {
        GUID g;
        if (kd->cat == &CAT_CONTAINER) node_container_id(l, di, &g);
        else g = *node_setup_class(di);
        memcpy(out, &g, sizeof g);
        *len = sizeof g;
        *type = DEVPROP_TYPE_GUID;
        return 1;
    }
    if (kd->cat == &CAT_STATUS && kd->pid == 5) {
        out[0] = 0xFF;
        *len = 1;
        *type = DEVPROP_TYPE_BOOLEAN;
        return 1;
    }
    if (kd->cat == &CAT_INSTANCE) {
        node_instance_id(l, di, s, sizeof s);
        slen = strlen(s) + 1;
        t = 1;
    } else if (kd->cat == &CAT_RELATIONS) {
        if (kd->pid == 8) {
            DEVINST p = node_parent(l, di);
            if (!p) return 0;
            node_instance_id(l, p, s, sizeof s);
            slen = strlen(s) + 1;
            t = 1;
        } else {
            DEVINST c = node_child(l, di);
            if (!c) return 0;
            size_t pos = 0;
            for (; c; c = node_sibling(l, c)) {
                char id[512];
                node_instance_id(l, c, id, sizeof id);
                size_t n = strlen(id) + 1;
                if (pos + n + 1 < sizeof s) { memcpy(s + pos, id, n); pos += n; }
            }
            s[pos++] = 0;
            slen = pos;
            t = 7;
        }
    } else if (kd->cat == &CAT_STATUS) { /* BusReportedDeviceDesc */
        const simdev_t *d = DI_HASH(di) ? sim_find_hash(l, DI_HASH(di)) : NULL;
        if (!d || DI_NODE(di) != NODE_USBDEV) return 0;
        snprintf(s, sizeof s, "%s", d->name);
        slen = strlen(s) + 1;
        t = 1;
    } else {
        static const uint32_t drp[] = {0, 0, 1, 2, 3, 0, 0, 0, 0, 8, 0, 0, 0, 12, 13, 14};
        uint32_t prop = kd->pid == 24 ? 23 : (kd->pid < 16 ? drp[kd->pid] : 0);
        if (!prop) return 0;
        t = node_registry_property(l, di, prop, s, sizeof s, &slen);
        if (!t) return 0;
    }
    size_t units = utf8_to_utf16(s, slen, NULL, 0);
    if (units * 2 > cap) return 0;
    utf8_to_utf16(s, slen, (WCHAR *)out, cap / 2);
    *len = units * 2;
    *type = t == 7 ? DEVPROP_TYPE_STRING_LIST : DEVPROP_TYPE_STRING;
    return 1;
}

EXPORT CONFIGRET CM_Get_DevNode_Property_Keys(DEVINST dnDevInst, DEVPROPKEY *PropertyKeyArray, ULONG *PropertyKeyCount, ULONG ulFlags)
{
    (void)ulFlags;
    if (!PropertyKeyCount) return CR_INVALID_POINTER;
    simlist_t l;
    sim_list(&l, 1);
    if (!node_exists(&l, dnDevInst)) return CR_NO_SUCH_DEVNODE;
    DEVPROPKEY keys[NKEYS];
    ULONG n = 0;
    uint8_t tmp[2048];
    for (int k = 0; k < NKEYS; k++) {
        uint32_t t; size_t len;
        if (prop_value(&l, dnDevInst, k, &t, tmp, sizeof tmp, &len)) {
            keys[n].fmtid = *KEYS[k].cat;
            keys[n].pid = KEYS[k].pid;
            n++;
        }
    }
    if (!PropertyKeyArray || *PropertyKeyCount < n) { *PropertyKeyCount = n; return CR_BUFFER_SMALL; }
    memcpy(PropertyKeyArray, keys, n * sizeof(DEVPROPKEY));
    *PropertyKeyCount = n;
    return CR_SUCCESS;
}

static CONFIGRET get_property(DEVINST di, const DEVPROPKEY *key, uint32_t *type, uint8_t *buf, ULONG *size)
{
    if (!key || !type || !size) return CR_INVALID_POINTER;
    simlist_t l;
    sim_list(&l, 1);
    if (!node_exists(&l, di)) return CR_NO_SUCH_DEVNODE;
    for (int k = 0; k < NKEYS; k++) {
        if (KEYS[k].pid != key->pid || !guid_eq(KEYS[k].cat, &key->fmtid)) continue;
        uint8_t tmp[2048];
        size_t len;
        uint32_t t;
        if (!prop_value(&l, di, k, &t, tmp, sizeof tmp, &len)) break;
        *type = t;
        if (!buf || *size < len) { *size = (ULONG)len; return CR_BUFFER_SMALL; }
        memcpy(buf, tmp, len);
        *size = (ULONG)len;
        return CR_SUCCESS;
    }
    *type = 0;
    return CR_NO_SUCH_VALUE;
}

EXPORT CONFIGRET CM_Get_DevNode_PropertyW(DEVINST dnDevInst, const DEVPROPKEY *PropertyKey, uint32_t *PropertyType,
                                          uint8_t *PropertyBuffer, ULONG *PropertyBufferSize, ULONG ulFlags)
{
    (void)ulFlags;
    return get_property(dnDevInst, PropertyKey, PropertyType, PropertyBuffer, PropertyBufferSize);
}

/* No installs are ever pending here: WAIT_OBJECT_0. */
EXPORT DWORD CMP_WaitNoPendingInstallEvents(DWORD dwTimeout)
{
    (void)dwTimeout;
    return 0;
}
