/*
 * Stand-in for hid.dll (HidD_* and HidP_*) on Linux/Mono. Serves the HID capabilities of the one
 * fixed report descriptor of the simulated GN headset (layout in stubs/HeadsetSimulator/README
 * and /tmp/hid_layout.md of the build): one top-level collection, usage page 0xFF00 usage 0x0001,
 *   input  report 1: GN data value array (0xFF00/0x0001, 8 bits x 63)
 *   input  report 2: buttons 0xFF30 hook/mute/flash/redial/line busy/reject, 0xFF60 QD/jack
 *   output report 1: GN data value array
 *   output report 3: LEDs 0xFF40 off-hook/ring/mute/mic mute/online/hold/message/pseudo off-hook, 0xFF30 ringer
 *   feature report 4: 0xFF60 QD connection, jack connection
 * Feature reports and device strings come from stubs/HeadsetSimulator.
 */
#include "win32sim.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define HIDP_STATUS_SUCCESS ((NTSTATUS)0x00110000)
#define HIDP_STATUS_INVALID_PREPARSED_DATA ((NTSTATUS)0xC0110001)
#define HIDP_STATUS_INVALID_REPORT_TYPE ((NTSTATUS)0xC0110002)
#define HIDP_STATUS_INVALID_REPORT_LENGTH ((NTSTATUS)0xC0110003)
#define HIDP_STATUS_USAGE_NOT_FOUND ((NTSTATUS)0xC0110004)
#define HIDP_STATUS_BUFFER_TOO_SMALL ((NTSTATUS)0xC0110007)
#define HIDP_STATUS_INCOMPATIBLE_REPORT_ID ((NTSTATUS)0xC011000A)
#define HIDP_STATUS_NOT_VALUE_ARRAY ((NTSTATUS)0xC011000B)
#define HIDP_STATUS_IS_VALUE_ARRAY ((NTSTATUS)0xC011000C)
#define HIDP_STATUS_BUTTON_NOT_PRESSED ((NTSTATUS)0xC011000F)
#define HIDP_STATUS_REPORT_DOES_NOT_EXIST ((NTSTATUS)0xC0110010)

enum { HidP_Input = 0, HidP_Output = 1, HidP_Feature = 2 };

typedef struct {
    USAGE Usage, UsagePage;
    USHORT InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    USHORT Reserved[17];
    USHORT NumberLinkCollectionNodes;
    USHORT NumberInputButtonCaps, NumberInputValueCaps, NumberInputDataIndices;
    USHORT NumberOutputButtonCaps, NumberOutputValueCaps, NumberOutputDataIndices;
    USHORT NumberFeatureButtonCaps, NumberFeatureValueCaps, NumberFeatureDataIndices;
} HIDP_CAPS;

typedef struct {
    USAGE UsagePage; uint8_t ReportID; BOOLEAN IsAlias;
    USHORT BitField; USHORT LinkCollection; USAGE LinkUsage; USAGE LinkUsagePage;
    BOOLEAN IsRange, IsStringRange, IsDesignatorRange, IsAbsolute;
    USHORT ReportCount; USHORT Reserved2; ULONG Reserved[9];
    struct { USAGE Usage, Reserved1; USHORT StringIndex, Reserved2; USHORT DesignatorIndex, Reserved3; USHORT DataIndex, Reserved4; } NotRange;
} HIDP_BUTTON_CAPS;

typedef struct {
    USAGE UsagePage; uint8_t ReportID; BOOLEAN IsAlias;
    USHORT BitField; USHORT LinkCollection; USAGE LinkUsage; USAGE LinkUsagePage;
    BOOLEAN IsRange, IsStringRange, IsDesignatorRange, IsAbsolute;
    BOOLEAN HasNull; uint8_t Reserved; USHORT BitSize; USHORT ReportCount;
    USHORT Reserved2[5];
    ULONG UnitsExp, Units;
    int32_t LogicalMin, LogicalMax, PhysicalMin, PhysicalMax;
    struct { USAGE Usage, Reserved1; USHORT StringIndex, Reserved2; USHORT DesignatorIndex, Reserved3; USHORT DataIndex, Reserved4; } NotRange;
} HIDP_VALUE_CAPS;

typedef struct { USAGE Usage; USAGE UsagePage; } USAGE_AND_PAGE;

typedef struct {
    USAGE LinkUsage, LinkUsagePage;
    USHORT Parent, NumberOfChildren, NextSibling, FirstChild;
    ULONG CollectionType : 8, IsAlias : 1, Reserved : 23;
    void *UserContext;
} HIDP_LINK_COLLECTION_NODE;

typedef struct { ULONG Size; USHORT VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;

_Static_assert(sizeof(HIDP_CAPS) == 64, "HIDP_CAPS");
_Static_assert(sizeof(HIDP_BUTTON_CAPS) == 72, "HIDP_BUTTON_CAPS");
_Static_assert(sizeof(HIDP_VALUE_CAPS) == 72, "HIDP_VALUE_CAPS");
_Static_assert(sizeof(HIDP_LINK_COLLECTION_NODE) == 24, "HIDP_LINK_COLLECTION_NODE");

/* ---- the fixed layout ---- */
typedef struct { int type; uint8_t report; USAGE page, usage; int abs; int byte, bit; } button_t;
typedef struct { int type; uint8_t report; USAGE page, usage; int bytes; int byte; } valarr_t;

static const button_t BUTTONS[] = {
    {HidP_Input, 2, 0xFF30, 0x0020, 1, 1, 0}, /* hook switch */
    {HidP_Input, 2, 0xFF30, 0x002F, 0, 1, 1}, /* phone mute */
    {HidP_Input, 2, 0xFF30, 0x0021, 0, 1, 2}, /* flash */
    {HidP_Input, 2, 0xFF30, 0x0024, 0, 1, 3}, /* redial */
    {HidP_Input, 2, 0xFF30, 0x0097, 1, 1, 4}, /* line busy */
    {HidP_Input, 2, 0xFF30, 0xFFFD, 0, 1, 5}, /* reject call */
    {HidP_Input, 2, 0xFF60, 0x0001, 1, 2, 0}, /* QD connection */
    {HidP_Input, 2, 0xFF60, 0x0002, 1, 2, 1}, /* jack connection */
    {HidP_Output, 3, 0xFF40, 0x0017, 1, 1, 0}, /* off-hook LED */
    {HidP_Output, 3, 0xFF40, 0x0018, 1, 1, 1}, /* ring */
    {HidP_Output, 3, 0xFF40, 0x0009, 1, 1, 2}, /* mute */
    {HidP_Output, 3, 0xFF40, 0x0021, 1, 1, 3}, /* microphone mute */
    {HidP_Output, 3, 0xFF40, 0x002A, 1, 1, 4}, /* online */
    {HidP_Output, 3, 0xFF40, 0x0020, 1, 1, 5}, /* hold */
    {HidP_Output, 3, 0xFF40, 0x0019, 1, 1, 6}, /* message waiting */
    {HidP_Output, 3, 0xFF40, 0xFFFB, 1, 1, 7}, /* pseudo off-hook */
    {HidP_Output, 3, 0xFF30, 0x009E, 1, 2, 0}, /* ringer */
    {HidP_Feature, 4, 0xFF60, 0x0001, 1, 1, 0}, /* QD connection */
    {HidP_Feature, 4, 0xFF60, 0x0002, 1, 1, 1}, /* jack connection */
};
#define NBUTTONS ((int)(sizeof BUTTONS / sizeof BUTTONS[0]))

static const valarr_t VALUES[] = {
    {HidP_Input, 1, 0xFF00, 0x0001, 63, 1},
    {HidP_Output, 1, 0xFF00, 0x0001, 63, 1},
};
#define NVALUES ((int)(sizeof VALUES / sizeof VALUES[0]))

static const USHORT REPORT_LEN[3] = {64, 64, 2};

#define PP_MAGIC 0x48494450u
typedef struct { uint32_t magic; char serial[64]; } preparsed_t;

static int pp_ok(const void *pp) { return pp && ((const preparsed_t *)pp)->magic == PP_MAGIC; }

static int count_buttons(int type) { int n = 0; for (int i = 0; i < NBUTTONS; i++) n += BUTTONS[i].type == type; return n; }
static int count_values(int type) { int n = 0; for (int i = 0; i < NVALUES; i++) n += VALUES[i].type == type; return n; }

static int report_exists(int type, uint8_t id)
{
    for (int i = 0; i < NBUTTONS; i++) if (BUTTONS[i].type == type && BUTTONS[i].report == id) return 1;
    for (int i = 0; i < NVALUES; i++) if (VALUES[i].type == type && VALUES[i].report == id) return 1;
    return 0;
}

/* Data index: buttons of a type first (in table order), then its value arrays. */
static USHORT button_index(int i) { USHORT n = 0; for (int k = 0; k < i; k++) n += BUTTONS[k].type == BUTTONS[i].type; return n; }
static USHORT value_index(int i) { USHORT n = (USHORT)count_buttons(VALUES[i].type); for (int k = 0; k < i; k++) n += VALUES[k].type == VALUES[i].type; return n; }

EXPORT BOOL HidD_GetPreparsedData(HANDLE HidDeviceObject, void **PreparsedData)
{
    khandle_t *k = kh_file(HidDeviceObject);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!kh_is_hid(k) || !PreparsedData) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    preparsed_t *p = calloc(1, sizeof *p);
    p->magic = PP_MAGIC;
    snprintf(p->serial, sizeof p->serial, "%s", kh_serial(k));
    *PreparsedData = p;
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL HidD_FreePreparsedData(void *PreparsedData)
{
    if (!pp_ok(PreparsedData)) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    ((preparsed_t *)PreparsedData)->magic = 0;
    free(PreparsedData);
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT NTSTATUS HidP_GetCaps(void *PreparsedData, HIDP_CAPS *Capabilities)
{
    if (!pp_ok(PreparsedData)) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    memset(Capabilities, 0, sizeof *Capabilities);
    Capabilities->UsagePage = 0xFF00;
    Capabilities->Usage = 0x0001;
    Capabilities->InputReportByteLength = REPORT_LEN[HidP_Input];
    Capabilities->OutputReportByteLength = REPORT_LEN[HidP_Output];
    Capabilities->FeatureReportByteLength = REPORT_LEN[HidP_Feature];
    Capabilities->NumberLinkCollectionNodes = 1;
    Capabilities->NumberInputButtonCaps = (USHORT)count_buttons(HidP_Input);
    Capabilities->NumberInputValueCaps = (USHORT)count_values(HidP_Input);
    Capabilities->NumberInputDataIndices = (USHORT)(count_buttons(HidP_Input) + count_values(HidP_Input));
    Capabilities->NumberOutputButtonCaps = (USHORT)count_buttons(HidP_Output);
    Capabilities->NumberOutputValueCaps = (USHORT)count_values(HidP_Output);
    Capabilities->NumberOutputDataIndices = (USHORT)(count_buttons(HidP_Output) + count_values(HidP_Output));
    Capabilities->NumberFeatureButtonCaps = (USHORT)count_buttons(HidP_Feature);
    Capabilities->NumberFeatureValueCaps = (USHORT)count_values(HidP_Feature);
    Capabilities->NumberFeatureDataIndices = (USHORT)(count_buttons(HidP_Feature) + count_values(HidP_Feature));
    return HIDP_STATUS_SUCCESS;
}

static void fill_button_caps(HIDP_BUTTON_CAPS *c, int i)
{
    const button_t *b = &BUTTONS[i];
    memset(c, 0, sizeof *c);
    c->UsagePage = b->page;
    c->ReportID = b->report;
    c->BitField = b->abs ? 0x02 : 0x06;
    c->LinkCollection = 0;
    c->LinkUsage = 0x0001;
    c->LinkUsagePage = 0xFF00;
    c->IsAbsolute = (BOOLEAN)(b->abs ? 1 : 0);
    c->ReportCount = 1;
    c->NotRange.Usage = b->usage;
    c->NotRange.DataIndex = button_index(i);
}

static void fill_value_caps(HIDP_VALUE_CAPS *c, int i)
{
    const valarr_t *v = &VALUES[i];
    memset(c, 0, sizeof *c);
    c->UsagePage = v->page;
    c->ReportID = v->report;
    c->BitField = 0x02;
    c->LinkUsage = 0x0001;
    c->LinkUsagePage = 0xFF00;
    c->IsAbsolute = 1;
    c->BitSize = 8;
    c->ReportCount = (USHORT)v->bytes;
    c->LogicalMin = 0;
    c->LogicalMax = 255;
    c->NotRange.Usage = v->usage;
    c->NotRange.DataIndex = value_index(i);
}

static NTSTATUS button_caps(int type, USAGE page, USHORT link, USAGE usage, HIDP_BUTTON_CAPS *caps, USHORT *len, void *pp)
{
    if (!pp_ok(pp)) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    if (type < 0 || type > 2) return HIDP_STATUS_INVALID_REPORT_TYPE;
    USHORT cap = *len, n = 0;
    for (int i = 0; i < NBUTTONS; i++) {
        if (BUTTONS[i].type != type || (page && BUTTONS[i].page != page) || (usage && BUTTONS[i].usage != usage) || (link && link != 0xFFFF && link != 0)) continue;
        if (caps && n < cap) fill_button_caps(&caps[n], i);
        n++;
    }
    *len = n < cap ? n : cap;
    if (n == 0) return HIDP_STATUS_USAGE_NOT_FOUND;
    return n > cap ? HIDP_STATUS_BUFFER_TOO_SMALL : HIDP_STATUS_SUCCESS;
}

static NTSTATUS value_caps(int type, USAGE page, USHORT link, USAGE usage, HIDP_VALUE_CAPS *caps, USHORT *len, void *pp)
{
    if (!pp_ok(pp)) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    if (type < 0 || type > 2) return HIDP_STATUS_INVALID_REPORT_TYPE;
    USHORT cap = *len, n = 0;
    for (int i = 0; i < NVALUES; i++) {
        if (VALUES[i].type != type || (page && VALUES[i].page != page) || (usage && VALUES[i].usage != usage) || (link && link != 0xFFFF && link != 0)) continue;
        if (caps && n < cap) fill_value_caps(&caps[n], i);
        n++;
    }
    *len = n < cap ? n : cap;
    if (n == 0) return HIDP_STATUS_USAGE_NOT_FOUND;
    return n > cap ? HIDP_STATUS_BUFFER_TOO_SMALL : HIDP_STATUS_SUCCESS;
}

EXPORT NTSTATUS HidP_GetButtonCaps(int ReportType, HIDP_BUTTON_CAPS *ButtonCaps, USHORT *ButtonCapsLength, void *PreparsedData)
{
    return button_caps(ReportType, 0, 0, 0, ButtonCaps, ButtonCapsLength, PreparsedData);
}

EXPORT NTSTATUS HidP_GetSpecificButtonCaps(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE Usage,
                                           HIDP_BUTTON_CAPS *ButtonCaps, USHORT *ButtonCapsLength, void *PreparsedData)
{
    return button_caps(ReportType, UsagePage, LinkCollection, Usage, ButtonCaps, ButtonCapsLength, PreparsedData);
}

EXPORT NTSTATUS HidP_GetValueCaps(int ReportType, HIDP_VALUE_CAPS *ValueCaps, USHORT *ValueCapsLength, void *PreparsedData)
{
    return value_caps(ReportType, 0, 0, 0, ValueCaps, ValueCapsLength, PreparsedData);
}

EXPORT NTSTATUS HidP_GetSpecificValueCaps(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE Usage,
                                          HIDP_VALUE_CAPS *ValueCaps, USHORT *ValueCapsLength, void *PreparsedData)
{
    return value_caps(ReportType, UsagePage, LinkCollection, Usage, ValueCaps, ValueCapsLength, PreparsedData);
}

EXPORT NTSTATUS HidP_GetLinkCollectionNodes(HIDP_LINK_COLLECTION_NODE *Nodes, ULONG *Length, void *PreparsedData)
{
    if (!pp_ok(PreparsedData)) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    if (*Length < 1) { *Length = 1; return HIDP_STATUS_BUFFER_TOO_SMALL; }
    memset(Nodes, 0, sizeof *Nodes);
    Nodes[0].LinkUsage = 0x0001;
    Nodes[0].LinkUsagePage = 0xFF00;
    Nodes[0].CollectionType = 1; /* application */
    *Length = 1;
    return HIDP_STATUS_SUCCESS;
}

EXPORT ULONG HidP_MaxUsageListLength(int ReportType, USAGE UsagePage, void *PreparsedData)
{
    if (!pp_ok(PreparsedData)) return 0;
    ULONG n = 0;
    for (int i = 0; i < NBUTTONS; i++) n += BUTTONS[i].type == ReportType && (!UsagePage || BUTTONS[i].page == UsagePage);
    return n;
}

static NTSTATUS check_report(int type, void *pp, const uint8_t *report, ULONG len)
{
    if (!pp_ok(pp)) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    if (type < 0 || type > 2) return HIDP_STATUS_INVALID_REPORT_TYPE;
    if (!report || len < REPORT_LEN[type]) return HIDP_STATUS_INVALID_REPORT_LENGTH;
    return HIDP_STATUS_SUCCESS;
}

EXPORT NTSTATUS HidP_InitializeReportForID(int ReportType, uint8_t ReportID, void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    NTSTATUS st = check_report(ReportType, PreparsedData, Report, ReportLength);
    if (st != HIDP_STATUS_SUCCESS) return st;
    if (!report_exists(ReportType, ReportID)) return HIDP_STATUS_REPORT_DOES_NOT_EXIST;
    memset(Report, 0, ReportLength);
    Report[0] = ReportID;
    return HIDP_STATUS_SUCCESS;
}

static NTSTATUS get_usages(int type, USAGE page, USAGE_AND_PAGE *ex, USAGE *plain, ULONG *len, void *pp, uint8_t *report, ULONG rlen)
{
    NTSTATUS st = check_report(type, pp, report, rlen);
    if (st != HIDP_STATUS_SUCCESS) return st;
    if (!report_exists(type, report[0])) return HIDP_STATUS_INCOMPATIBLE_REPORT_ID;
    ULONG cap = *len, n = 0;
    for (int i = 0; i < NBUTTONS; i++) {
        const button_t *b = &BUTTONS[i];
        if (b->type != type || b->report != report[0] || (page && b->page != page)) continue;
        if (!(report[b->byte] & (1 << b->bit))) continue;
        if (n < cap) {
            if (ex) { ex[n].Usage = b->usage; ex[n].UsagePage = b->page; }
            if (plain) plain[n] = b->usage;
        }
        n++;
    }
    *len = n;
    return n > cap ? HIDP_STATUS_BUFFER_TOO_SMALL : HIDP_STATUS_SUCCESS;
}

EXPORT NTSTATUS HidP_GetUsagesEx(int ReportType, USHORT LinkCollection, USAGE_AND_PAGE *ButtonList, ULONG *UsageLength,
                                 void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)LinkCollection;
    return get_usages(ReportType, 0, ButtonList, NULL, UsageLength, PreparsedData, Report, ReportLength);
}

EXPORT NTSTATUS HidP_GetUsages(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE *UsageList, ULONG *UsageLength,
                               void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)LinkCollection;
    return get_usages(ReportType, UsagePage, NULL, UsageList, UsageLength, PreparsedData, Report, ReportLength);
}

static NTSTATUS set_usages(int type, USAGE page, USAGE *list, ULONG *len, void *pp, uint8_t *report, ULONG rlen, int set)
{
    NTSTATUS st = check_report(type, pp, report, rlen);
    if (st != HIDP_STATUS_SUCCESS) return st;
    for (ULONG u = 0; u < *len; u++) {
        int found = -1;
        for (int i = 0; i < NBUTTONS; i++)
            if (BUTTONS[i].type == type && BUTTONS[i].page == page && BUTTONS[i].usage == list[u]) { found = i; break; }
        if (found < 0) { *len = u; return HIDP_STATUS_USAGE_NOT_FOUND; }
        const button_t *b = &BUTTONS[found];
        if (report[0] == 0) report[0] = b->report;
        if (report[0] != b->report) { *len = u; return HIDP_STATUS_INCOMPATIBLE_REPORT_ID; }
        if (set) {
            report[b->byte] |= (uint8_t)(1 << b->bit);
        } else {
            if (!(report[b->byte] & (1 << b->bit))) { *len = u; return HIDP_STATUS_BUTTON_NOT_PRESSED; }
            report[b->byte] &= (uint8_t)~(1 << b->bit);
        }
    }
    return HIDP_STATUS_SUCCESS;
}

EXPORT NTSTATUS HidP_SetUsages(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE *UsageList, ULONG *UsageLength,
                               void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)LinkCollection;
    return set_usages(ReportType, UsagePage, UsageList, UsageLength, PreparsedData, Report, ReportLength, 1);
}

EXPORT NTSTATUS HidP_UnsetUsages(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE *UsageList, ULONG *UsageLength,
                                 void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)LinkCollection;
    return set_usages(ReportType, UsagePage, UsageList, UsageLength, PreparsedData, Report, ReportLength, 0);
}

static NTSTATUS value_array(int type, USAGE page, USAGE usage, uint8_t *value, USHORT vlen, void *pp, uint8_t *report, ULONG rlen, int set)
{
    NTSTATUS st = check_report(type, pp, report, rlen);
    if (st != HIDP_STATUS_SUCCESS) return st;
    for (int i = 0; i < NVALUES; i++) {
        const valarr_t *v = &VALUES[i];
        if (v->type != type || v->page != page || v->usage != usage) continue;
        if (set && report[0] == 0) report[0] = v->report;
        if (report[0] != v->report) return HIDP_STATUS_INCOMPATIBLE_REPORT_ID;
        if (vlen < v->bytes) return HIDP_STATUS_BUFFER_TOO_SMALL;
        if (set) memcpy(report + v->byte, value, (size_t)v->bytes);
        else memcpy(value, report + v->byte, (size_t)v->bytes);
        return HIDP_STATUS_SUCCESS;
    }
    return HIDP_STATUS_USAGE_NOT_FOUND;
}

EXPORT NTSTATUS HidP_GetUsageValueArray(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE Usage, uint8_t *UsageValue,
                                        USHORT UsageValueByteLength, void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)LinkCollection;
    return value_array(ReportType, UsagePage, Usage, UsageValue, UsageValueByteLength, PreparsedData, Report, ReportLength, 0);
}

EXPORT NTSTATUS HidP_SetUsageValueArray(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE Usage, uint8_t *UsageValue,
                                        USHORT UsageValueByteLength, void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)LinkCollection;
    return value_array(ReportType, UsagePage, Usage, UsageValue, UsageValueByteLength, PreparsedData, Report, ReportLength, 1);
}

/* The only values are arrays; single-value access reports that. */
EXPORT NTSTATUS HidP_GetUsageValue(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE Usage, ULONG *UsageValue,
                                   void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)LinkCollection; (void)UsageValue;
    NTSTATUS st = check_report(ReportType, PreparsedData, Report, ReportLength);
    if (st != HIDP_STATUS_SUCCESS) return st;
    for (int i = 0; i < NVALUES; i++)
        if (VALUES[i].type == ReportType && VALUES[i].page == UsagePage && VALUES[i].usage == Usage) return HIDP_STATUS_IS_VALUE_ARRAY;
    return HIDP_STATUS_USAGE_NOT_FOUND;
}

EXPORT NTSTATUS HidP_SetUsageValue(int ReportType, USAGE UsagePage, USHORT LinkCollection, USAGE Usage, ULONG UsageValue,
                                   void *PreparsedData, uint8_t *Report, ULONG ReportLength)
{
    (void)UsageValue;
    return HidP_GetUsageValue(ReportType, UsagePage, LinkCollection, Usage, NULL, PreparsedData, Report, ReportLength);
}

EXPORT void HidD_GetHidGuid(GUID *HidGuid)
{
    *HidGuid = GUID_DEVINTERFACE_HID_;
}

EXPORT BOOL HidD_GetAttributes(HANDLE HidDeviceObject, HIDD_ATTRIBUTES *Attributes)
{
    khandle_t *k = kh_file(HidDeviceObject);
    if (!k || !Attributes) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    simdev_t d;
    kh_devinfo(k, &d);
    unsigned a = 0, b = 0;
    sscanf(d.fw, "%u.%u", &a, &b);
    Attributes->Size = sizeof *Attributes;
    Attributes->VendorID = d.vid;
    Attributes->ProductID = d.pid;
    Attributes->VersionNumber = (USHORT)(((a & 0xFF) << 8) | (b & 0xFF));
    SET_LAST_ERROR(0);
    return 1;
}

static BOOL put_string(HANDLE h, void *buf, ULONG len, int which)
{
    khandle_t *k = kh_file(h);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    simdev_t d;
    kh_devinfo(k, &d);
    const char *s = which == 0 ? d.name : which == 1 ? d.serial : "Fenlario";
    size_t units = utf8_to_utf16(s, strlen(s), NULL, 0);
    if (!buf || len < (units + 1) * 2) { SET_LAST_ERROR(ERROR_INSUFFICIENT_BUFFER); return 0; }
    utf8_to_utf16(s, strlen(s), buf, units);
    ((WCHAR *)buf)[units] = 0;
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL HidD_GetProductString(HANDLE h, void *Buffer, ULONG BufferLength) { return put_string(h, Buffer, BufferLength, 0); }
EXPORT BOOL HidD_GetSerialNumberString(HANDLE h, void *Buffer, ULONG BufferLength) { return put_string(h, Buffer, BufferLength, 1); }
EXPORT BOOL HidD_GetManufacturerString(HANDLE h, void *Buffer, ULONG BufferLength) { return put_string(h, Buffer, BufferLength, 2); }

EXPORT BOOL HidD_GetIndexedString(HANDLE h, ULONG StringIndex, void *Buffer, ULONG BufferLength)
{
    switch (StringIndex) {
    case 1: return put_string(h, Buffer, BufferLength, 2);
    case 2: return put_string(h, Buffer, BufferLength, 0);
    case 3: return put_string(h, Buffer, BufferLength, 1);
    default: SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0;
    }
}

/* Feature and input reports on request: one short simulator connection per call,
 * "GETREPORT\t<serial>\t<F|I>\t<id>" -> "OK\t<hex>" ; "SETFEATURE\t<serial>\t<hex>" -> "OK". */
static BOOL report_request(HANDLE h, uint8_t *buf, ULONG len, int kind)
{
    khandle_t *k = kh_file(h);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (!buf || len < 1) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    char line[512];
    int n;
    if (kind == 'S') {
        n = snprintf(line, sizeof line, "SETFEATURE\t%s\t", kh_serial(k));
        for (ULONG i = 0; i < len && n < (int)sizeof line - 4; i++) n += snprintf(line + n, sizeof line - (size_t)n, "%02x", buf[i]);
        snprintf(line + n, sizeof line - (size_t)n, "\n");
    } else {
        snprintf(line, sizeof line, "GETREPORT\t%s\t%c\t%u\n", kh_serial(k), kind, buf[0]);
    }
    int fd = sim_connect_cmd(line);
    if (fd < 0) { SET_LAST_ERROR(ERROR_DEVICE_NOT_CONNECTED); return 0; }
    char reply[512];
    int r = sim_readline(fd, reply, sizeof reply);
    close(fd);
    if (r < 2 || strncmp(reply, "OK", 2) != 0) { SET_LAST_ERROR(ERROR_GEN_FAILURE); return 0; }
    if (kind != 'S') {
        const char *hex = reply[2] == '\t' ? reply + 3 : "";
        memset(buf + 1, 0, len - 1);
        for (ULONG i = 0; i < len && hex[0] && hex[1]; i++, hex += 2) {
            unsigned v;
            sscanf(hex, "%2x", &v);
            buf[i] = (uint8_t)v;
        }
    }
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL HidD_GetFeature(HANDLE h, void *ReportBuffer, ULONG ReportBufferLength) { return report_request(h, ReportBuffer, ReportBufferLength, 'F'); }
EXPORT BOOL HidD_SetFeature(HANDLE h, void *ReportBuffer, ULONG ReportBufferLength) { return report_request(h, ReportBuffer, ReportBufferLength, 'S'); }
EXPORT BOOL HidD_GetInputReport(HANDLE h, void *ReportBuffer, ULONG ReportBufferLength) { return report_request(h, ReportBuffer, ReportBufferLength, 'I'); }

int kh_send_report(khandle_t *k, const uint8_t *buf, size_t len);
void kh_flush(khandle_t *k);

EXPORT BOOL HidD_SetOutputReport(HANDLE h, void *ReportBuffer, ULONG ReportBufferLength)
{
    khandle_t *k = kh_file(h);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    if (kh_send_report(k, ReportBuffer, ReportBufferLength) < 0) { SET_LAST_ERROR(ERROR_DEVICE_NOT_CONNECTED); return 0; }
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL HidD_FlushQueue(HANDLE h)
{
    khandle_t *k = kh_file(h);
    if (!k) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    kh_flush(k);
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL HidD_GetNumInputBuffers(HANDLE h, ULONG *NumberBuffers)
{
    if (!kh_file(h) || !NumberBuffers) { SET_LAST_ERROR(ERROR_INVALID_HANDLE); return 0; }
    *NumberBuffers = 64;
    SET_LAST_ERROR(0);
    return 1;
}

EXPORT BOOL HidD_SetNumInputBuffers(HANDLE h, ULONG NumberBuffers)
{
    if (!kh_file(h) || NumberBuffers < 2) { SET_LAST_ERROR(ERROR_INVALID_PARAMETER); return 0; }
    SET_LAST_ERROR(0);
    return 1;
}
