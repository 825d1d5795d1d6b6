/*
 * Stand-in for setupapi.dll (SetupDi* device enumeration) on Linux/Mono, serving the simulated
 * headsets of stubs/HeadsetSimulator. W functions take UTF-16, A functions UTF-8.
 */
#include "win32sim.h"
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdio.h>

#define DIGCF_DEFAULT 0x1
#define DIGCF_PRESENT 0x2
#define DIGCF_ALLCLASSES 0x4
#define DIGCF_PROFILE 0x8
#define DIGCF_DEVICEINTERFACE 0x10
#define DEVSET_MAGIC 0x44534554u

typedef struct {
    DWORD cbSize;
    GUID ClassGuid;
    DWORD DevInst;
    uintptr_t Reserved;
} SP_DEVINFO_DATA;

typedef struct {
    DWORD cbSize;
    GUID InterfaceClassGuid;
    DWORD Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct {
    uint32_t magic;
    simlist_t list;           /* snapshot taken when the set was made */
    int count;
    DEVINST nodes[NODE_MAX];
} devset_t;

static devset_t *set_of(HANDLE h)
{
    devset_t *s = (devset_t *)h;
    if (!s || h == INVALID_HANDLE_VALUE || s->magic != DEVSET_MAGIC) return NULL;
    return s;
}

static HANDLE make_set(const GUID *cls, const char *enumerator, DWORD flags)
{
    devset_t *s = calloc(1, sizeof *s);
    if (!s) { SET_LAST_ERROR(ERROR_NOT_ENOUGH_MEMORY); return INVALID_HANDLE_VALUE; }
    s->magic = DEVSET_MAGIC;
    sim_list(&s->list, 1);
    DEVINST all[NODE_MAX];
    int n = node_all(&s->list, all, (int)(sizeof all / sizeof all[0]));
    int single = enumerator && strchr(enumerator, '\\') != NULL;
    char id[512];
    for (int i = 0; i < n; i++) {
        DEVINST di = all[i];
        if (enumerator && *enumerator) {
            node_instance_id(&s->list, di, id, sizeof id);
            if (single) {
                if (strcasecmp(id, enumerator) != 0) continue;
            } else {
                size_t el = strlen(enumerator);
                if (strncasecmp(id, enumerator, el) != 0 || id[el] != '\\') continue;
            }
        }
        if (!(flags & DIGCF_ALLCLASSES) && cls) {
            if (flags & DIGCF_DEVICEINTERFACE) {
                const GUID *ic = node_interface_class(di);
                if (!ic || !guid_eq(ic, cls)) continue;
            } else if (!guid_eq(node_setup_class(di), cls)) {
                continue;
            }
        }
        s->nodes[s->count++] = di;
    }
    if (single && s->count == 0) {
        /* an instance id that is not present */
        free(s);
        SET_LAST_ERROR(ERROR_NO_SUCH_DEVINST);
        return INVALID_HANDLE_VALUE;
    }
    SET_LAST_ERROR(0);
    return s;
}

EXPORT HANDLE SetupDiGetClassDevsW(const GUID *ClassGuid, const WCHAR *Enumerator, void *hwndParent, DWORD Flags)
{
    (void)hwndParent;
    char en[512];
    if (Enumerator) utf16_to_utf8(Enumerator, en, sizeof en);
    if (!ClassGuid && !(Flags & DIGCF_ALLCLASSES) && !(Enumerator && *Enumerator)) {
        SET_LAST_ERROR(ERROR_INVALID_PARAMETER);
        return INVALID_HANDLE_VALUE;
    }
    return make_set(ClassGuid, Enumerator ? en : NULL, Flags);
}

EXPORT HANDLE SetupDiGetClassDevsA(const GUID *ClassGuid, const char *Enumerator, void *hwndParent, DWORD Flags)
{
    (void)hwndParent;
    if (!ClassGuid && !(Flags & DIGCF_ALLCLASSES) && !(Enumerator && *Enumerator)) {
        SET_LAST_ERROR(ERROR_INVALID_PARAMETER);
        return INVALID_HANDLE_VALUE;
    }
    return make_set(ClassGuid, Enumerator, Flags);
}

EXPORT HANDLE SetupDiCreateDeviceInfoList(const GUID *ClassGuid, void *hwndParent)
{
    (void)ClassGuid; (void)hwndParent;
    devset_t *s = calloc(1, sizeof *s);
    if (!s) { SET_LAST_ERROR(ERROR_NOT_ENOUGH_MEMORY); return INVALID_HANDLE_VALUE; }
    s->magic = DEVSET_MAGIC;
    SET_LAST_ERROR(0);
    return s;
}

EXPORT BOOL SetupDiDestroyDeviceInfoList(HANDLE DeviceInfoSet)
{
    devset_t *s = set_of(DeviceInfoSet);
    if (!s) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    s->magic = 0;
    free(s);
    SET_LAST_ERROR(0);
    return 1;
}

static void fill_devinfo(SP_DEVINFO_DATA *d, DEVINST di)
{
    d->ClassGuid = *node_setup_class(di);
    d->DevInst = di;
    d->Reserved = 0;
}

EXPORT BOOL SetupDiEnumDeviceInfo(HANDLE DeviceInfoSet, DWORD MemberIndex, SP_DEVINFO_DATA *DeviceInfoData)
{
    devset_t *s = set_of(DeviceInfoSet);
    if (!s) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!DeviceInfoData || DeviceInfoData->cbSize != sizeof(SP_DEVINFO_DATA)) { SET_LAST_ERROR(ERROR_INVALID_USER_BUFFER); return 0; }
    if (MemberIndex >= (DWORD)s->count) { SET_LAST_ERROR(ERROR_NO_MORE_ITEMS); return 0; }
    fill_devinfo(DeviceInfoData, s->nodes[MemberIndex]);
    SET_LAST_ERROR(0);
    return 1;
}

static int member_of(devset_t *s, DEVINST di)
{
    for (int i = 0; i < s->count; i++)
        if (s->nodes[i] == di) return 1;
    return 0;
}

static BOOL get_instance_id(HANDLE set, SP_DEVINFO_DATA *dd, void *buf, DWORD size, DWORD *req, int wide)
{
    devset_t *s = set_of(set);
    if (!s) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!dd || !member_of(s, dd->DevInst)) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    char id[512];
    node_instance_id(&s->list, dd->DevInst, id, sizeof id);
    DWORD need = wide ? (DWORD)utf8_to_utf16(id, strlen(id), NULL, 0) + 1 : (DWORD)strlen(id) + 1;
    if (req) *req = need;
    if (!buf || size < need) { SET_LAST_ERROR(ERROR_INSUFFICIENT_BUFFER); return 0; }
    if (wide) {
        size_t n = utf8_to_utf16(id, strlen(id), buf, size);
        ((WCHAR *)buf)[n] = 0;
    } else {
        memcpy(buf, id, need);
    }
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL SetupDiGetDeviceInstanceIdW(HANDLE set, SP_DEVINFO_DATA *dd, WCHAR *buf, DWORD size, DWORD *req)
{
    return get_instance_id(set, dd, buf, size, req, 1);
}

EXPORT BOOL SetupDiGetDeviceInstanceIdA(HANDLE set, SP_DEVINFO_DATA *dd, char *buf, DWORD size, DWORD *req)
{
    return get_instance_id(set, dd, buf, size, req, 0);
}

EXPORT BOOL SetupDiEnumDeviceInterfaces(HANDLE DeviceInfoSet, SP_DEVINFO_DATA *DeviceInfoData,
                                        const GUID *InterfaceClassGuid, DWORD MemberIndex,
                                        SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData)
{
    devset_t *s = set_of(DeviceInfoSet);
    if (!s) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!InterfaceClassGuid || !DeviceInterfaceData) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    if (DeviceInterfaceData->cbSize != sizeof(SP_DEVICE_INTERFACE_DATA)) { SET_LAST_ERROR(ERROR_INVALID_USER_BUFFER); return 0; }
    DWORD k = 0;
    for (int i = 0; i < s->count; i++) {
        DEVINST di = s->nodes[i];
        if (DeviceInfoData && DeviceInfoData->DevInst != di) continue;
        const GUID *ic = node_interface_class(di);
        if (!ic || !guid_eq(ic, InterfaceClassGuid)) continue;
        if (k++ == MemberIndex) {
            DeviceInterfaceData->InterfaceClassGuid = *ic;
            DeviceInterfaceData->Flags = 1; /* SPINT_ACTIVE */
            DeviceInterfaceData->Reserved = (uintptr_t)di;
            SET_LAST_ERROR(0);
            return 1;
        }
    }
    SET_LAST_ERROR(ERROR_NO_MORE_ITEMS);
    return 0;
}

static BOOL get_detail(HANDLE set, SP_DEVICE_INTERFACE_DATA *ifd, void *detail, DWORD size, DWORD *req,
                       SP_DEVINFO_DATA *dd, int wide)
{
    devset_t *s = set_of(set);
    if (!s) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!ifd || !member_of(s, (DEVINST)ifd->Reserved)) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    DEVINST di = (DEVINST)ifd->Reserved;
    char path[512];
    if (!node_interface_path(&s->list, di, path, sizeof path)) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    size_t units = wide ? utf8_to_utf16(path, strlen(path), NULL, 0) : strlen(path);
    DWORD need = 4 + (DWORD)((units + 1) * (wide ? 2 : 1));
    if (req) *req = need;
    if (!detail) {
        if (size != 0) { SET_LAST_ERROR(ERROR_INVALID_USER_BUFFER); return 0; }
        SET_LAST_ERROR(ERROR_INSUFFICIENT_BUFFER);
        return 0;
    }
    DWORD cb = *(DWORD *)detail;
    if (cb != 8 && cb != (wide ? 6u : 5u)) { SET_LAST_ERROR(ERROR_INVALID_USER_BUFFER); return 0; }
    if (size < need) { SET_LAST_ERROR(ERROR_INSUFFICIENT_BUFFER); return 0; }
    if (wide) {
        WCHAR *p = (WCHAR *)((char *)detail + 4);
        size_t n = utf8_to_utf16(path, strlen(path), p, units + 1);
        p[n] = 0;
    } else {
        memcpy((char *)detail + 4, path, units + 1);
    }
    if (dd) {
        if (dd->cbSize != sizeof(SP_DEVINFO_DATA)) { SET_LAST_ERROR(ERROR_INVALID_USER_BUFFER); return 0; }
        fill_devinfo(dd, di);
    }
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL SetupDiGetDeviceInterfaceDetailW(HANDLE set, SP_DEVICE_INTERFACE_DATA *ifd, void *detail, DWORD size,
                                             DWORD *req, SP_DEVINFO_DATA *dd)
{
    return get_detail(set, ifd, detail, size, req, dd, 1);
}

EXPORT BOOL SetupDiGetDeviceInterfaceDetailA(HANDLE set, SP_DEVICE_INTERFACE_DATA *ifd, void *detail, DWORD size,
                                             DWORD *req, SP_DEVINFO_DATA *dd)
{
    return get_detail(set, ifd, detail, size, req, dd, 0);
}

static BOOL get_reg_prop(HANDLE set, SP_DEVINFO_DATA *dd, DWORD spdrp, DWORD *type, uint8_t *buf, DWORD size, DWORD *req, int wide)
{
    devset_t *s = set_of(set);
    if (!s) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!dd || !member_of(s, dd->DevInst)) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    char val[1024];
    size_t len = 0;
    int t = node_registry_property(&s->list, dd->DevInst, spdrp + 1, val, sizeof val, &len);
    if (!t) { SET_LAST_ERROR(13 /* ERROR_INVALID_DATA */); return 0; }
    DWORD need;
    if (t == 4 || !wide) need = (DWORD)len;
    else need = (DWORD)utf8_to_utf16(val, len, NULL, 0) * 2;
    if (type) *type = (DWORD)t;
    if (req) *req = need;
    if (!buf || size < need) { SET_LAST_ERROR(ERROR_INSUFFICIENT_BUFFER); return 0; }
    if (t == 4 || !wide) memcpy(buf, val, need);
    else utf8_to_utf16(val, len, (WCHAR *)buf, need / 2);
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL SetupDiGetDeviceRegistryPropertyW(HANDLE set, SP_DEVINFO_DATA *dd, DWORD prop, DWORD *type, uint8_t *buf,
                                              DWORD size, DWORD *req)
{
    return get_reg_prop(set, dd, prop, type, buf, size, req, 1);
}

EXPORT BOOL SetupDiGetDeviceRegistryPropertyA(HANDLE set, SP_DEVINFO_DATA *dd, DWORD prop, DWORD *type, uint8_t *buf,
                                              DWORD size, DWORD *req)
{
    return get_reg_prop(set, dd, prop, type, buf, size, req, 0);
}
