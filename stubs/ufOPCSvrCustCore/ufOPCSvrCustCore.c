/*
 * Stand-in for the native Windows OPC toolkit ufOPCSvrCustCore.dll (P/Invoked by
 * 031_opcsvrcustcs CoreDll.cs). Only the entry points that OPCDAService reaches through
 * ufOpcSvrCustCore are exported. There are no COM servers and no OPC network endpoint: the OPC DA
 * items (value as VARIANT, quality, OLE DATE timestamp) live in memory, and a client write
 * is simulated with OpcClientWrite, which calls the write callback as the toolkit would.
 * Strings are UTF-16 (LPWStr); BSTRs are laid out as Mono allocates and frees them on
 * Linux (4-byte byte-length prefix, malloc'ed block).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <sys/time.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t HRESULT;
#define S_OK 0
#define S_FALSE 1
#define E_UNEXPECTED ((HRESULT)0x8000FFFF)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define OPC_E_BADRIGHTS ((HRESULT)0xC0040006)
#define OPC_E_UNKNOWNITEMID ((HRESULT)0xC0040007)
#define OPC_E_DUPLICATENAME ((HRESULT)0xC004000C)

enum { VT_EMPTY = 0, VT_NULL = 1, VT_I2 = 2, VT_I4 = 3, VT_R4 = 4, VT_R8 = 5, VT_CY = 6, VT_DATE = 7,
       VT_BSTR = 8, VT_BOOL = 11, VT_I1 = 16, VT_UI1 = 17, VT_UI2 = 18, VT_UI4 = 19, VT_I8 = 20,
       VT_UI8 = 21, VT_INT = 22, VT_UINT = 23 };

typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct {
    uint16_t vt, r1, r2, r3;
    union { int64_t llVal; double dblVal; WCHAR *bstrVal; void *rec[2]; } u;
} VARIANT;

typedef int32_t (*OpcItemWriteFunc)(const WCHAR *itemId, VARIANT value);
typedef int32_t (*OpcConditionAckedFunc)(const WCHAR *ackId, const WCHAR *comment,
                                         const WCHAR *source, const WCHAR *condition, double activeTime);

typedef struct {
    WCHAR *id;
    size_t idLen;
    uint16_t canonicalType, quality;
    int readable, writeable;
    uint32_t scanRate;
    int archive;
    VARIANT value;
    double time;
} OpcItem;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static OpcItem *items;
static size_t itemCount, itemCap;
static OpcItemWriteFunc writeFunc;
static OpcConditionAckedFunc ackedFunc;
static int initialized, registered, running;

static size_t wlen(const WCHAR *s) { size_t n = 0; while (s && s[n]) n++; return n; }

/* OLE automation date (days since 1899-12-30, local time) for now */
static double now_oadate(void)
{
    struct timeval tv;
    struct tm tm;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    return (tv.tv_sec + tm.tm_gmtoff + tv.tv_usec / 1e6) / 86400.0 + 25569.0;
}

static WCHAR *bstr_alloc(const WCHAR *s, uint32_t chars)
{
    uint32_t *block = malloc(4 + chars * 2 + 2);
    if (!block) return NULL;
    block[0] = chars * 2;
    WCHAR *b = (WCHAR *)(block + 1);
    memcpy(b, s, chars * 2);
    b[chars] = 0;
    return b;
}

static void variant_clear(VARIANT *v)
{
    if (v->vt == VT_BSTR && v->u.bstrVal) free((uint32_t *)v->u.bstrVal - 1);
    memset(v, 0, sizeof *v);
}

/* Copies plain values and strings; anything else (objects, arrays) is held as VT_EMPTY. */
static HRESULT variant_copy(VARIANT *dst, const VARIANT *src)
{
    memset(dst, 0, sizeof *dst);
    switch (src->vt) {
    case VT_BSTR:
        if (src->u.bstrVal) {
            dst->u.bstrVal = bstr_alloc(src->u.bstrVal, ((const uint32_t *)src->u.bstrVal)[-1] / 2);
            if (!dst->u.bstrVal) return E_OUTOFMEMORY;
        }
        dst->vt = VT_BSTR;
        return S_OK;
    case VT_EMPTY: case VT_NULL: case VT_I2: case VT_I4: case VT_R4: case VT_R8: case VT_CY: case VT_DATE:
    case VT_BOOL: case VT_I1: case VT_UI1: case VT_UI2: case VT_UI4: case VT_I8: case VT_UI8: case VT_INT: case VT_UINT:
        *dst = *src;
        return S_OK;
    default:
        return S_OK;
    }
}

static OpcItem *find_item(const WCHAR *id)
{
    size_t n = wlen(id);
    for (size_t i = 0; i < itemCount; i++)
        if (items[i].idLen == n && memcmp(items[i].id, id, n * 2) == 0)
            return &items[i];
    return NULL;
}

EXPORT int32_t InitServer(GUID clsidHDAServer, const WCHAR *descHDAServer, const WCHAR *progIdHDAServer, const WCHAR *verProgIdHDAServer,
                          GUID clsidDAServer, const WCHAR *descDAServer, const WCHAR *progIdDAServer, const WCHAR *verProgIdDAServer,
                          GUID clsidAEServer, const WCHAR *descAEServer, const WCHAR *progIdAEServer, const WCHAR *verProgIdAEServer,
                          const WCHAR *serviceName, const WCHAR *customADOConnection, int32_t startEmpty, int32_t mapItemsToFiles,
                          int32_t xmlDaPort, int32_t uaPort, int32_t traceLevel, int32_t dbLastValuesKeep, int32_t dbLastMinutesKeep,
                          int32_t dbSlashPercent, const WCHAR *uaServerName)
{
    pthread_mutex_lock(&lock);
    initialized = 1;
    pthread_mutex_unlock(&lock);
    return S_OK;
}

EXPORT int32_t RegisterServer(const WCHAR *serverPath)
{
    if (!serverPath || !serverPath[0]) return E_INVALIDARG;
    registered = 1;
    return S_OK;
}

EXPORT int32_t UnregisterServer(void)
{
    registered = 0;
    return S_OK;
}

/* Starts only after InitServer, as the toolkit requires */
EXPORT int32_t StartServer(void)
{
    if (!initialized) return E_UNEXPECTED;
    running = 1;
    return S_OK;
}

EXPORT int32_t StopServer(void)
{
    running = 0;
    return S_OK;
}

EXPORT int32_t OpcSetWriteRequest(OpcItemWriteFunc f)
{
    writeFunc = f;
    return S_OK;
}

EXPORT int32_t OpcSetConditionAckedFunc(OpcConditionAckedFunc f)
{
    ackedFunc = f;
    return S_OK;
}

EXPORT int32_t OpcAddItem(const WCHAR *itemId, uint16_t vtCanonicalType, VARIANT vVal, uint16_t wQuality,
                          int32_t bReadable, int32_t bWriteable, uint32_t dwScanRate, int32_t bArchive)
{
    HRESULT hr = S_OK;
    size_t n = wlen(itemId);
    if (n == 0) return E_INVALIDARG;
    pthread_mutex_lock(&lock);
    if (find_item(itemId)) {
        hr = OPC_E_DUPLICATENAME;
    } else if (itemCount == itemCap && !(items = realloc(items, (itemCap = itemCap ? itemCap * 2 : 64) * sizeof *items))) {
        itemCap = itemCount = 0;
        hr = E_OUTOFMEMORY;
    } else {
        OpcItem *it = &items[itemCount];
        memset(it, 0, sizeof *it);
        it->id = malloc(n * 2);
        if (!it->id || (hr = variant_copy(&it->value, &vVal)) != S_OK) {
            free(it->id);
            hr = E_OUTOFMEMORY;
        } else {
            memcpy(it->id, itemId, n * 2);
            it->idLen = n;
            it->canonicalType = vtCanonicalType;
            it->quality = wQuality;
            it->readable = bReadable;
            it->writeable = bWriteable;
            it->scanRate = dwScanRate;
            it->archive = bArchive;
            it->time = now_oadate();
            itemCount++;
        }
    }
    pthread_mutex_unlock(&lock);
    return hr;
}

EXPORT int32_t OpcRemoveItem(const WCHAR *itemId)
{
    HRESULT hr = S_FALSE;
    pthread_mutex_lock(&lock);
    OpcItem *it = find_item(itemId);
    if (it) {
        free(it->id);
        variant_clear(&it->value);
        *it = items[--itemCount];
        hr = S_OK;
    }
    pthread_mutex_unlock(&lock);
    return hr;
}

static int32_t set_value(const WCHAR *itemId, const VARIANT *v, uint16_t quality, double time)
{
    HRESULT hr = OPC_E_UNKNOWNITEMID;
    pthread_mutex_lock(&lock);
    OpcItem *it = find_item(itemId);
    if (it) {
        VARIANT copy;
        hr = variant_copy(&copy, v);
        if (hr == S_OK) {
            variant_clear(&it->value);
            it->value = copy;
            it->quality = quality;
            it->time = time;
        }
    }
    pthread_mutex_unlock(&lock);
    return hr;
}

EXPORT int32_t OpcSetValue(const WCHAR *bstrItemID, VARIANT vValue, uint16_t wQuality)
{
    return set_value(bstrItemID, &vValue, wQuality, now_oadate());
}

EXPORT int32_t OpcReadValue(const WCHAR *szItemID, VARIANT *pvValue, uint16_t *pwQuality, double *pdTime)
{
    HRESULT hr = OPC_E_UNKNOWNITEMID;
    memset(pvValue, 0, sizeof *pvValue);
    *pwQuality = 0;
    *pdTime = 0;
    pthread_mutex_lock(&lock);
    OpcItem *it = find_item(szItemID);
    if (it && !it->readable) {
        hr = OPC_E_BADRIGHTS;
    } else if (it && (hr = variant_copy(pvValue, &it->value)) == S_OK) {
        *pwQuality = it->quality;
        *pdTime = it->time;
    }
    pthread_mutex_unlock(&lock);
    return hr;
}

/*
 * What an OPC client write does inside the toolkit: the item must exist and be writeable,
 * the managed write callback decides (a negative HRESULT rejects it), then the accepted value
 * becomes the item's value with good quality.
 */
EXPORT int32_t OpcClientWrite(const WCHAR *itemId, VARIANT value)
{
    pthread_mutex_lock(&lock);
    OpcItem *it = find_item(itemId);
    HRESULT hr = !it ? OPC_E_UNKNOWNITEMID : !it->writeable ? OPC_E_BADRIGHTS : S_OK;
    OpcItemWriteFunc f = writeFunc;
    pthread_mutex_unlock(&lock);
    if (hr != S_OK) return hr;
    if (f && (hr = f(itemId, value)) < 0) return hr;
    return set_value(itemId, &value, 0xC0, now_oadate());
}
