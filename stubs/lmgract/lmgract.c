/*
 * Stand-in for the native FlexNet licensing client library (lmgract.dll), built here as
 * liblmgract.so. Only the functions that the FlexNet wrapper (LicenseManagementUtility) calls are here.
 * It does the client's own work: it keeps what is set on its handle and request objects, builds
 * the request XML from those values and gives its version and its last error. All that needs a
 * licence server is refused, as a licence server refuses it: sending an activation, return or
 * repair, processing a response and feature checkout. Trusted storage is empty; nothing seeds it.
 * Functions returning uint32_t give non-zero on success and zero on failure.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint32_t u32;
typedef struct { u32 major, minor, sys; } ActError;
typedef u32 (*StatusCallback)(const void *user, u32 oldStatus, u32 newStatus);

/* Major error codes; the wrapper's ActivationErrors enum gives their texts. */
enum { E_NONE = 0, E_BAD_PARAM = 50001, E_NOT_IN_TS = 50003, E_NO_RESPONSE = 50004,
       E_RESPONSE_REFUSED = 50005, E_CANCELLED = 50006, E_OPERATIONS = 50040 };

typedef struct {
    char *server;
    u32 comm;
    StatusCallback callback;
    const void *user;
    ActError error;
    char opsError[512];
} Handle;

/* A fulfillment record of trusted storage. */
typedef struct { char *productId, *entitlementId, *fulfillmentId, *expDate; u32 trust, type, disabled; } ProdLicSpc;

/* The records read from trusted storage: there are none. */
typedef struct { Handle *handle; u32 count; ProdLicSpc **records; } LicSpc;

enum { ACTIVATION, RETURN, REPAIR };
static const char *kindNames[] = { "activation", "return", "repair" };
#define MAX_VENDOR 16

/* An activation, return or repair request. */
typedef struct {
    Handle *handle;
    int kind;
    char *productId, *entitlementId, *expDate, *fulfillmentId, *xml;
    uint64_t duration;
    int vendorCount;
    char *vendorKeys[MAX_VENDOR], *vendorValues[MAX_VENDOR];
} Request;

static void setString(char **target, const char *value)
{
    free(*target);
    *target = value ? strdup(value) : NULL;
}

static u32 fail(Handle *h, u32 major, const char *text)
{
    h->error.major = major;
    h->error.minor = 0;
    h->error.sys = 0;
    snprintf(h->opsError, sizeof h->opsError, "%s", text ? text : "");
    return 0;
}

/* ---- library handle ---- */

u32 flxActCommonHandleOpen(Handle **handle, u32 mode, ActError *error)
{
    (void)mode;
    *handle = calloc(1, sizeof(Handle));
    memset(error, 0, sizeof *error);
    return 1;
}

u32 flxActCommonHandleClose(Handle *h)
{
    if (!h) return 0;
    free(h->server);
    free(h);
    return 1;
}

void flxActCommonHandleGetError(Handle *h, ActError *error) { *error = h->error; }
const char *flxActCommonHandleGetLastOpsErrorString(Handle *h) { return h->opsError; }

u32 flxActCommonHandleSetRemoteServer(Handle *h, const char *server)
{
    if (!server || !*server) return fail(h, E_BAD_PARAM, "No server given.");
    setString(&h->server, server);
    return 1;
}

const char *flxActCommonHandleGetRemoteServer(Handle *h) { return h->server; }

u32 flxActCommonHandleSetCommType(Handle *h, u32 type)
{
    if (type != 0 && type != 1 && type != 4) return fail(h, E_BAD_PARAM, "Unknown communication type.");
    h->comm = type;
    return 1;
}

u32 flxActCommonHandleGetCommType(Handle *h) { return h->comm; }

u32 flxActCommonHandleSetStatusCallback(Handle *h, StatusCallback callback, const void *user)
{
    h->callback = callback;
    h->user = user;
    return 1;
}

/* ---- trusted storage ---- */

u32 flxActCommonLicSpcCreate(Handle *h, LicSpc **spc)
{
    *spc = calloc(1, sizeof(LicSpc));
    (*spc)->handle = h;
    return 1;
}

void flxActCommonLicSpcDelete(LicSpc *spc) { free(spc); }

/* Trusted storage holds no record, so both readings find none. */
u32 flxActCommonLicSpcPopulateFromTS(LicSpc *spc) { spc->count = 0; return 1; }
u32 flxActCommonLicSpcPopulateAllFromTS(LicSpc *spc) { spc->count = 0; return 1; }
u32 flxActCommonLicSpcGetNumberProducts(LicSpc *spc) { return spc->count; }

ProdLicSpc *flxActCommonLicSpcGet(LicSpc *spc, u32 index)
{
    if (index >= spc->count) { fail(spc->handle, E_BAD_PARAM, "No record at that index."); return NULL; }
    return spc->records[index];
}

static ProdLicSpc *findRecord(const char *fulfillmentId) { (void)fulfillmentId; return NULL; }

const char *flxActCommonProdLicSpcProductIdGet(ProdLicSpc *p) { return p->productId; }
const char *flxActCommonProdLicSpcEntitlementIdGet(ProdLicSpc *p) { return p->entitlementId; }
const char *flxActCommonProdLicSpcFulfillmentIdGet(ProdLicSpc *p) { return p->fulfillmentId; }
const char *flxActCommonProdLicSpcExpDateGet(ProdLicSpc *p) { return p->expDate; }
u32 flxActCommonProdLicSpcTrustFlagsGet(ProdLicSpc *p) { return p->trust; }
u32 flxActCommonProdLicSpcFulfillmentTypeGet(ProdLicSpc *p) { return p->type; }
u32 flxActCommonProdLicSpcIsDisabled(ProdLicSpc *p) { return p->disabled; }

/* No response has ever been processed, so there is no response record. */
u32 flxActCommonRespProdLicSpcGet(Handle *h, ProdLicSpc **p)
{
    *p = NULL;
    return fail(h, E_NO_RESPONSE, "");
}

/* ---- requests ---- */

static u32 create(Handle *h, Request **request, int kind)
{
    if (!h) return 0;
    *request = calloc(1, sizeof(Request));
    (*request)->handle = h;
    (*request)->kind = kind;
    return 1;
}

static void destroy(Request *r)
{
    if (!r) return;
    free(r->productId); free(r->entitlementId); free(r->expDate); free(r->fulfillmentId); free(r->xml);
    for (int i = 0; i < r->vendorCount; i++) { free(r->vendorKeys[i]); free(r->vendorValues[i]); }
    free(r);
}

static u32 setFulfillment(Request *r, const char *fulfillmentId)
{
    if (!findRecord(fulfillmentId))
        return fail(r->handle, E_NOT_IN_TS, "");
    setString(&r->fulfillmentId, fulfillmentId);
    return 1;
}

static void writeEscaped(FILE *out, const char *text)
{
    for (; text && *text; text++) {
        switch (*text) {
        case '&': fputs("&amp;", out); break;
        case '<': fputs("&lt;", out); break;
        case '>': fputs("&gt;", out); break;
        case '"': fputs("&quot;", out); break;
        default: fputc(*text, out);
        }
    }
}

static void writeElement(FILE *out, const char *name, const char *value)
{
    if (!value) return;
    fprintf(out, "  <%s>", name);
    writeEscaped(out, value);
    fprintf(out, "</%s>\n", name);
}

/* Builds the request XML from the values set on the request. */
static u32 buildRequest(Request *r, char **xml)
{
    if (r->kind == ACTIVATION ? !r->entitlementId : !r->fulfillmentId)
        return fail(r->handle, E_BAD_PARAM, "The request has no activation ID or fulfillment record.");
    size_t size;
    char *text = NULL;
    FILE *out = open_memstream(&text, &size);
    fprintf(out, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Request type=\"%s\">\n", kindNames[r->kind]);
    writeElement(out, "ProductId", r->productId);
    writeElement(out, "EntitlementId", r->entitlementId);
    writeElement(out, "FulfillmentId", r->fulfillmentId);
    writeElement(out, "ExpirationDate", r->expDate);
    if (r->duration) fprintf(out, "  <Duration>%llu</Duration>\n", (unsigned long long)r->duration);
    for (int i = 0; i < r->vendorCount; i++) {
        fputs("  <VendorData name=\"", out);
        writeEscaped(out, r->vendorKeys[i]);
        fputs("\">", out);
        writeEscaped(out, r->vendorValues[i]);
        fputs("</VendorData>\n", out);
    }
    fputs("</Request>\n", out);
    fclose(out);
    free(r->xml);
    r->xml = text;
    *xml = text;
    return 1;
}

/* Sending needs the licence server; it refuses what this client asks. */
static u32 send(Request *r, ActError *error)
{
    Handle *h = r->handle;
    char text[512];
    if (!h->server || h->comm == 0)
        fail(h, E_BAD_PARAM, "No server or communication type set.");
    else if (h->callback && h->callback(h->user, 0, 1) != 0)
        fail(h, E_CANCELLED, "");
    else {
        snprintf(text, sizeof text, "The licence server %s refused the %s request: it grants no licence to this client.",
                 h->server, kindNames[r->kind]);
        fail(h, E_OPERATIONS, text);
    }
    *error = h->error;
    return 0;
}

/* A response must come from the licence server for this client; none can, so it is refused. */
static u32 processResponse(Request *r, const char *xml, u32 *isConfig)
{
    *isConfig = 0;
    return fail(r->handle, xml && *xml ? E_RESPONSE_REFUSED : E_BAD_PARAM,
                "The response was not issued by a licence server for this client.");
}

u32 flxActAppActivationCreate(Handle *h, Request **r) { return create(h, r, ACTIVATION); }
void flxActAppActivationDelete(Request *r) { destroy(r); }
u32 flxActAppActivationDurationGet(Request *r) { return (u32)r->duration; }
void flxActAppActivationDurationSet(Request *r, uint64_t duration) { r->duration = duration; }
const char *flxActAppActivationEntitlementIdGet(Request *r) { return r->entitlementId; }
void flxActAppActivationEntitlementIdSet(Request *r, const char *id) { setString(&r->entitlementId, id); }
const char *flxActAppActivationExpDateGet(Request *r) { return r->expDate; }
void flxActAppActivationExpDateSet(Request *r, const char *date) { setString(&r->expDate, date); }
const char *flxActAppActivationProductIdGet(Request *r) { return r->productId; }
void flxActAppActivationProductIdSet(Request *r, const char *id) { setString(&r->productId, id); }

void flxActAppActivationVendorDataSet(Request *r, const char *key, const char *value)
{
    int i = 0;
    while (i < r->vendorCount && strcmp(r->vendorKeys[i], key) != 0) i++;
    if (i == MAX_VENDOR) return;
    if (i == r->vendorCount) { r->vendorKeys[i] = strdup(key); r->vendorValues[i] = NULL; r->vendorCount++; }
    setString(&r->vendorValues[i], value);
}

const char *flxActAppActivationVendorDataGet(Request *r, const char *key)
{
    for (int i = 0; i < r->vendorCount; i++)
        if (strcmp(r->vendorKeys[i], key) == 0) return r->vendorValues[i];
    return NULL;
}

u32 flxActAppActivationReqSet(Request *r, char **xml) { return buildRequest(r, xml); }
u32 flxActAppActivationSend(Request *r, ActError *error) { return send(r, error); }
u32 flxActAppActivationRespProcess(Request *r, const char *xml, u32 *isConfig) { return processResponse(r, xml, isConfig); }

u32 flxActAppReturnCreate(Handle *h, Request **r) { return create(h, r, RETURN); }
void flxActAppReturnDelete(Request *r) { destroy(r); }
u32 flxActAppReturnFRIdSet(Request *r, const char *fulfillmentId) { return setFulfillment(r, fulfillmentId); }
u32 flxActAppReturnReqSet(Request *r, char **xml) { return buildRequest(r, xml); }
u32 flxActAppReturnSend(Request *r, ActError *error) { return send(r, error); }
u32 flxActAppReturnRespProcess(Request *r, const char *xml, u32 *isConfig) { return processResponse(r, xml, isConfig); }

u32 flxActAppRepairCreate(Handle *h, Request **r) { return create(h, r, REPAIR); }
void flxActAppRepairDelete(Request *r) { destroy(r); }
u32 flxActAppRepairFRIdSet(Request *r, const char *fulfillmentId) { return setFulfillment(r, fulfillmentId); }
u32 flxActAppRepairSend(Request *r, ActError *error) { return send(r, error); }

/* ---- feature checkout: one job, as the wrapper uses it ---- */

enum { FNP_SUCCESS = 0, FNP_FAILED = 1, FNP_JOB_NULL = 2, FNP_POINTER_NULL = 3 };
static int handleReady, jobReady;
static char licencePath[1024];
static char fnpError[512] = "";

static int fnpFail(int code, const char *format, const char *argument)
{
    snprintf(fnpError, sizeof fnpError, format, argument ? argument : "");
    return code;
}

int FNP_InitHandle(void) { handleReady = 1; return FNP_SUCCESS; }

int FNP_CreateJob(void)
{
    if (!handleReady) return fnpFail(FNP_JOB_NULL, "No handle has been initialised.%s", NULL);
    jobReady = 1;
    return FNP_SUCCESS;
}

int FNP_SetAttr(const char *path)
{
    if (!jobReady) return fnpFail(FNP_JOB_NULL, "No job has been created.%s", NULL);
    if (!path) return fnpFail(FNP_POINTER_NULL, "No licence path given.%s", NULL);
    snprintf(licencePath, sizeof licencePath, "%s", path);
    return FNP_SUCCESS;
}

int FNP_checkout(const char *feature, const char *version, int count)
{
    (void)version; (void)count;
    if (!jobReady) return fnpFail(FNP_JOB_NULL, "No job has been created.%s", NULL);
    if (!feature) return fnpFail(FNP_POINTER_NULL, "No feature name given.%s", NULL);
    return fnpFail(FNP_FAILED, "Checkout of feature %s refused: no licence server grants it to this client.", feature);
}

/* Nothing is ever checked out, so there is nothing to check in. */
int FNP_checkin(const char *feature)
{
    if (!jobReady) return fnpFail(FNP_JOB_NULL, "No job has been created.%s", NULL);
    return fnpFail(FNP_FAILED, "Feature %s is not checked out.", feature);
}

const char *FNP_errstring(void) { return fnpError; }

int FNP_FreeJob(void) { jobReady = 0; return FNP_SUCCESS; }
int FNP_CleanupHandle(void) { handleReady = 0; return FNP_SUCCESS; }
const char *FNP_GetVersion(void) { return "lmgract stand-in 1.0"; }
