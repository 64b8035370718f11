/*
 * Stand-in for WinSNMP (wsnmp32.dll) and the kernel32 event functions that the SNMP library
 * (DorteTia, SNMPBridge.dll) calls: Linux has neither, so Mono maps those DLL names to this
 * library (SNMPBridge.dll.config). It holds only the functions the library calls. It does the real
 * work: sessions, entities, contexts, variable binding lists and PDUs are handles it owns; requests
 * go out as SNMPv1 messages over UDP and answers come back through one receiver thread that calls
 * the session's callback, as WinSNMP does. The message encoding and the UDP transport are handed on
 * to Debian's net-snmp library. Events are a mutex and a condition variable.
 */
#include <net-snmp/net-snmp-config.h>
#include <net-snmp/net-snmp-includes.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/select.h>
#include <sys/time.h>
#include <time.h>

#define SNMPAPI_FAILURE 0
#define SNMPAPI_SUCCESS 1
#define SNMP_PDU_RESPONSE 0xA2

#define SNMP_SYNTAX_INT 0x02
#define SNMP_SYNTAX_OCTETS 0x04
#define SNMP_SYNTAX_NULL 0x05
#define SNMP_SYNTAX_OID 0x06
#define SNMP_SYNTAX_IPADDR 0x40
#define SNMP_SYNTAX_CNTR32 0x41
#define SNMP_SYNTAX_GAUGE32 0x42
#define SNMP_SYNTAX_TIMETICKS 0x43
#define SNMP_SYNTAX_OPAQUE 0x44
#define SNMP_SYNTAX_NSAPADDR 0x45
#define SNMP_SYNTAX_CNTR64 0x46
#define SNMP_SYNTAX_UINT32 0x47

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define MAXIMUM_WAIT_OBJECTS 64

typedef uint32_t smiUINT32;
typedef struct { smiUINT32 len; smiUINT32 *ptr; } smiOID;
typedef struct { smiUINT32 len; unsigned char *ptr; } smiOCTETS;
typedef struct { smiUINT32 hipart; smiUINT32 lopart; } smiCNTR64;
typedef struct {
    smiUINT32 syntax;
    union {
        int32_t sNumber;
        smiUINT32 uNumber;
        smiCNTR64 hNumber;
        smiOCTETS string;
        smiOID oid;
        unsigned char empty;
    } value;
} smiVALUE;

typedef uint32_t (*session_callback)(void *session, void *hWnd, uint32_t wMsg, uint32_t wParam, int32_t lParam, void *clientData);

/* Every handle starts with its kind, and is valid while it is in the handle list. */
enum kind { SESSION = 1, ENTITY, CONTEXT, VBL, PDU, EVENT };
typedef struct handle { enum kind kind; struct handle *next; } handle;

typedef struct { handle h; char *address; unsigned port; } entity;
typedef struct { handle h; unsigned char *community; size_t length; } context;
typedef struct { smiOID name; smiVALUE value; } varbind;
typedef struct { handle h; size_t count; varbind *items; } vbl;
typedef struct { handle h; int type; int32_t request_id; int error_status; int error_index; vbl *list; } pdu;
typedef struct { handle h; int manual; int signaled; } event;

struct session;
/* One net-snmp session for each agent address and community a session sends to. */
typedef struct peer {
    struct session *session;
    char *address;
    unsigned port;
    unsigned char *community;
    size_t length;
    void *sessp;
    struct peer *next;
} peer;
typedef struct message { pdu *answer; peer *from; struct message *next; } message;
/* A request sent and not answered or cancelled yet: its WinSNMP id and net-snmp's. */
typedef struct outstanding { int32_t request_id; long netsnmp_id; struct outstanding *next; } outstanding;

typedef struct session {
    handle h;
    session_callback callback;
    void *client_data;
    peer *peers;
    message *first, *last;
    outstanding *sent;
    int undelivered;
    int in_callback;
    struct session *next_session;
} session;

/* One lock for handles, sessions and net-snmp, which keeps global state; events have their own. */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t callbacks_done = PTHREAD_COND_INITIALIZER;
static pthread_mutex_t event_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t event_changed = PTHREAD_COND_INITIALIZER;
static handle *handles;
static session *sessions;
static int32_t last_request_id;
static pthread_once_t started = PTHREAD_ONCE_INIT;
/* Set on the thread that calls the callbacks. */
static __thread int delivering;

static void *add_handle(void *object, enum kind kind)
{
    handle *h = object;
    h->kind = kind;
    h->next = handles;
    handles = h;
    return h;
}

static int is_handle(void *object, enum kind kind)
{
    handle *h;
    for (h = handles; h != NULL; h = h->next) {
        if (h == object) {
            return h->kind == kind;
        }
    }
    return 0;
}

static void remove_handle(void *object)
{
    handle **h;
    for (h = &handles; *h != NULL; h = &(*h)->next) {
        if (*h == object) {
            *h = (*h)->next;
            return;
        }
    }
}

/* Unlinks a valid handle of the kind, which the caller then frees; 0 when it is none. */
static int take_handle(void *object, enum kind kind)
{
    int valid;
    pthread_mutex_lock(&lock);
    valid = is_handle(object, kind);
    if (valid) {
        remove_handle(object);
    }
    pthread_mutex_unlock(&lock);
    return valid;
}

/* Values and OIDs are deep copies, so every list owns its memory. */
static void copy_oid(smiOID *to, const smiOID *from)
{
    to->len = from->len;
    to->ptr = malloc((from->len ? from->len : 1) * sizeof(smiUINT32));
    memcpy(to->ptr, from->ptr, from->len * sizeof(smiUINT32));
}

static void copy_value(smiVALUE *to, const smiVALUE *from)
{
    *to = *from;
    switch (from->syntax) {
    case SNMP_SYNTAX_OID:
        copy_oid(&to->value.oid, &from->value.oid);
        break;
    case SNMP_SYNTAX_OCTETS:
    case SNMP_SYNTAX_IPADDR:
    case SNMP_SYNTAX_OPAQUE:
    case SNMP_SYNTAX_NSAPADDR:
        to->value.string.ptr = malloc(from->value.string.len ? from->value.string.len : 1);
        memcpy(to->value.string.ptr, from->value.string.ptr, from->value.string.len);
        break;
    }
}

static void free_value(smiVALUE *value)
{
    switch (value->syntax) {
    case SNMP_SYNTAX_OID:
        free(value->value.oid.ptr);
        break;
    case SNMP_SYNTAX_OCTETS:
    case SNMP_SYNTAX_IPADDR:
    case SNMP_SYNTAX_OPAQUE:
    case SNMP_SYNTAX_NSAPADDR:
        free(value->value.string.ptr);
        break;
    }
}

static void append_varbind(vbl *list, const smiOID *name, const smiVALUE *value)
{
    varbind *item;
    list->items = realloc(list->items, (list->count + 1) * sizeof(varbind));
    item = &list->items[list->count++];
    copy_oid(&item->name, name);
    if (value != NULL) {
        copy_value(&item->value, value);
    } else {
        memset(&item->value, 0, sizeof(smiVALUE));
        item->value.syntax = SNMP_SYNTAX_NULL;
    }
}

static vbl *copy_vbl(const vbl *from)
{
    size_t i;
    vbl *to = calloc(1, sizeof(vbl));
    for (i = 0; i < from->count; i++) {
        append_varbind(to, &from->items[i].name, &from->items[i].value);
    }
    return to;
}

static void free_vbl(vbl *list)
{
    size_t i;
    for (i = 0; i < list->count; i++) {
        free(list->items[i].name.ptr);
        free_value(&list->items[i].value);
    }
    free(list->items);
    free(list);
}

static void free_pdu(pdu *p)
{
    free_vbl(p->list);
    free(p);
}

/* net-snmp's answer in WinSNMP's terms. */
static pdu *from_netsnmp(netsnmp_pdu *response, int32_t request_id)
{
    netsnmp_variable_list *var;
    pdu *p = calloc(1, sizeof(pdu));
    p->type = SNMP_PDU_RESPONSE;
    p->request_id = request_id;
    p->error_status = (int)response->errstat;
    p->error_index = (int)response->errindex;
    p->list = calloc(1, sizeof(vbl));
    for (var = response->variables; var != NULL; var = var->next_variable) {
        smiUINT32 ids[MAX_OID_LEN];
        smiOID name;
        smiVALUE value;
        size_t i;
        name.len = (smiUINT32)var->name_length;
        name.ptr = ids;
        for (i = 0; i < var->name_length && i < MAX_OID_LEN; i++) {
            ids[i] = (smiUINT32)var->name[i];
        }
        memset(&value, 0, sizeof(value));
        value.syntax = var->type;
        switch (var->type) {
        case ASN_INTEGER:
            value.value.sNumber = (int32_t)*var->val.integer;
            break;
        case ASN_COUNTER:
        case ASN_GAUGE:
        case ASN_TIMETICKS:
        case ASN_UINTEGER:
            value.value.uNumber = (smiUINT32)*var->val.integer;
            break;
        case ASN_COUNTER64:
            value.value.hNumber.hipart = (smiUINT32)var->val.counter64->high;
            value.value.hNumber.lopart = (smiUINT32)var->val.counter64->low;
            break;
        case ASN_OCTET_STR:
        case ASN_IPADDRESS:
        case ASN_OPAQUE:
        case ASN_NSAP:
            value.value.string.len = (smiUINT32)var->val_len;
            value.value.string.ptr = var->val.string;
            break;
        case ASN_OBJECT_ID: {
            smiUINT32 values[MAX_OID_LEN];
            size_t count = var->val_len / sizeof(oid);
            for (i = 0; i < count && i < MAX_OID_LEN; i++) {
                values[i] = (smiUINT32)var->val.objid[i];
            }
            value.value.oid.len = (smiUINT32)count;
            value.value.oid.ptr = values;
            append_varbind(p->list, &name, &value);
            continue;
        }
        }
        append_varbind(p->list, &name, &value);
    }
    return p;
}

/* A WinSNMP PDU as a net-snmp one; NULL when a value does not fit its syntax. */
static netsnmp_pdu *to_netsnmp(const pdu *p)
{
    size_t i, j;
    netsnmp_pdu *request = snmp_pdu_create(p->type);
    for (i = 0; i < p->list->count; i++) {
        const varbind *item = &p->list->items[i];
        oid name[MAX_OID_LEN];
        size_t length = item->name.len < MAX_OID_LEN ? item->name.len : MAX_OID_LEN;
        const smiVALUE *v = &item->value;
        long number;
        u_long unsigned_number;
        struct counter64 counter;
        oid values[MAX_OID_LEN];
        for (j = 0; j < length; j++) {
            name[j] = item->name.ptr[j];
        }
        switch (v->syntax) {
        case SNMP_SYNTAX_INT:
            number = v->value.sNumber;
            snmp_pdu_add_variable(request, name, length, ASN_INTEGER, &number, sizeof(number));
            break;
        case SNMP_SYNTAX_CNTR32:
        case SNMP_SYNTAX_GAUGE32:
        case SNMP_SYNTAX_TIMETICKS:
        case SNMP_SYNTAX_UINT32:
            unsigned_number = v->value.uNumber;
            snmp_pdu_add_variable(request, name, length, (u_char)v->syntax, &unsigned_number, sizeof(unsigned_number));
            break;
        case SNMP_SYNTAX_CNTR64:
            counter.high = v->value.hNumber.hipart;
            counter.low = v->value.hNumber.lopart;
            snmp_pdu_add_variable(request, name, length, ASN_COUNTER64, &counter, sizeof(counter));
            break;
        case SNMP_SYNTAX_OCTETS:
        case SNMP_SYNTAX_IPADDR:
        case SNMP_SYNTAX_OPAQUE:
        case SNMP_SYNTAX_NSAPADDR:
            if (v->syntax == SNMP_SYNTAX_IPADDR && v->value.string.len != 4) {
                snmp_free_pdu(request);
                return NULL;
            }
            snmp_pdu_add_variable(request, name, length, (u_char)v->syntax, v->value.string.ptr, v->value.string.len);
            break;
        case SNMP_SYNTAX_OID:
            for (j = 0; j < v->value.oid.len && j < MAX_OID_LEN; j++) {
                values[j] = v->value.oid.ptr[j];
            }
            snmp_pdu_add_variable(request, name, length, ASN_OBJECT_ID, values, j * sizeof(oid));
            break;
        default:
            snmp_add_null_var(request, name, length);
            break;
        }
    }
    return request;
}

/* net-snmp's callback, run by the receiver thread inside snmp_sess_read with the lock held. */
static int on_answer(int operation, netsnmp_session *ns, int netsnmp_id, netsnmp_pdu *response, void *magic)
{
    peer *from = magic;
    session *s = from->session;
    outstanding **o;
    message *m;
    (void)ns;
    if (operation != NETSNMP_CALLBACK_OP_RECEIVED_MESSAGE) {
        return 1;
    }
    for (o = &s->sent; *o != NULL; o = &(*o)->next) {
        if ((*o)->netsnmp_id == netsnmp_id) {
            break;
        }
    }
    if (*o == NULL) {
        /* Cancelled, or answered already. */
        return 1;
    }
    m = calloc(1, sizeof(message));
    m->answer = from_netsnmp(response, (*o)->request_id);
    m->from = from;
    {
        outstanding *done = *o;
        *o = done->next;
        free(done);
    }
    if (s->last != NULL) {
        s->last->next = m;
    } else {
        s->first = m;
    }
    s->last = m;
    s->undelivered++;
    return 1;
}

/* A session's new messages, to tell it of. */
typedef struct { session *to[64]; int times[64]; int count; } deliveries;

/* Calls the callbacks, outside the lock as they call back into this library. It runs on a thread
 * of its own that ends with the batch: a runtime that attaches the thread to call managed code
 * then lets it go, and no thread it knows of outlives the deliveries. */
static void *deliver(void *batch)
{
    deliveries *d = batch;
    int i;
    delivering = 1;
    for (i = 0; i < d->count; i++) {
        while (d->times[i]-- > 0) {
            d->to[i]->callback(d->to[i], NULL, 0, 0, 0, d->to[i]->client_data);
        }
        pthread_mutex_lock(&lock);
        d->to[i]->in_callback--;
        pthread_cond_broadcast(&callbacks_done);
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

/* Reads the answers of every session's agents and tells each session of its new messages. */
static void *receive(void *unused)
{
    (void)unused;
    for (;;) {
        fd_set fds;
        int count = 0, block = 0, ready;
        struct timeval timeout = { 0, 100000 };
        session *s;
        peer *p;
        deliveries batch;
        pthread_t delivery;

        FD_ZERO(&fds);
        batch.count = 0;
        pthread_mutex_lock(&lock);
        for (s = sessions; s != NULL; s = s->next_session) {
            for (p = s->peers; p != NULL; p = p->next) {
                struct timeval t = timeout;
                snmp_sess_select_info(p->sessp, &count, &fds, &t, &block);
            }
        }
        pthread_mutex_unlock(&lock);

        ready = count > 0 ? select(count, &fds, NULL, NULL, &timeout) : (nanosleep(&(struct timespec){ 0, 100000000 }, NULL), 0);

        pthread_mutex_lock(&lock);
        for (s = sessions; s != NULL; s = s->next_session) {
            for (p = s->peers; p != NULL; p = p->next) {
                if (ready > 0) {
                    snmp_sess_read(p->sessp, &fds);
                }
                snmp_sess_timeout(p->sessp);
            }
            if (s->undelivered > 0 && batch.count < 64) {
                batch.to[batch.count] = s;
                batch.times[batch.count++] = s->undelivered;
                s->undelivered = 0;
                s->in_callback++;
            }
        }
        pthread_mutex_unlock(&lock);

        if (batch.count > 0 && pthread_create(&delivery, NULL, deliver, &batch) == 0) {
            pthread_join(delivery, NULL);
        }
    }
    return NULL;
}

static void start(void)
{
    pthread_t receiver;
    /* Numeric OIDs only: no configuration files and no MIBs. */
    netsnmp_ds_set_boolean(NETSNMP_DS_LIBRARY_ID, NETSNMP_DS_LIB_DONT_READ_CONFIGS, 1);
    netsnmp_ds_set_boolean(NETSNMP_DS_LIBRARY_ID, NETSNMP_DS_LIB_DISABLE_PERSISTENT_LOAD, 1);
    netsnmp_ds_set_boolean(NETSNMP_DS_LIBRARY_ID, NETSNMP_DS_LIB_DISABLE_PERSISTENT_SAVE, 1);
    setenv("MIBS", "", 1);
    init_snmp("winsnmp");
    pthread_create(&receiver, NULL, receive, NULL);
    pthread_detach(receiver);
}

/* WinSNMP */

uint32_t SnmpStartup(smiUINT32 *major, smiUINT32 *minor, smiUINT32 *level, smiUINT32 *translateMode, smiUINT32 *retransmitMode)
{
    pthread_once(&started, start);
    *major = 2;
    *minor = 0;
    /* SNMPv1 only, untranslated, retransmitting. */
    *level = 1;
    *translateMode = 1;
    *retransmitMode = 1;
    return SNMPAPI_SUCCESS;
}

uint32_t SnmpCleanup(void)
{
    return SNMPAPI_SUCCESS;
}

void *SnmpCreateSession(void *hWnd, uint32_t wMsg, session_callback callback, void *clientData)
{
    session *s;
    (void)hWnd;
    (void)wMsg;
    if (callback == NULL) {
        return NULL;
    }
    s = calloc(1, sizeof(session));
    s->callback = callback;
    s->client_data = clientData;
    pthread_mutex_lock(&lock);
    add_handle(s, SESSION);
    s->next_session = sessions;
    sessions = s;
    pthread_mutex_unlock(&lock);
    return s;
}

uint32_t SnmpClose(void *hSession)
{
    session *s = hSession, **link;
    pthread_mutex_lock(&lock);
    if (!is_handle(s, SESSION)) {
        pthread_mutex_unlock(&lock);
        return SNMPAPI_FAILURE;
    }
    remove_handle(s);
    for (link = &sessions; *link != NULL; link = &(*link)->next_session) {
        if (*link == s) {
            *link = s->next_session;
            break;
        }
    }
    /* A callback may close its own session. */
    if (!delivering) {
        while (s->in_callback > 0) {
            pthread_cond_wait(&callbacks_done, &lock);
        }
    }
    while (s->peers != NULL) {
        peer *p = s->peers;
        s->peers = p->next;
        snmp_sess_close(p->sessp);
        free(p->address);
        free(p->community);
        free(p);
    }
    while (s->first != NULL) {
        message *m = s->first;
        s->first = m->next;
        free_pdu(m->answer);
        free(m);
    }
    while (s->sent != NULL) {
        outstanding *o = s->sent;
        s->sent = o->next;
        free(o);
    }
    pthread_mutex_unlock(&lock);
    free(s);
    return SNMPAPI_SUCCESS;
}

static entity *new_entity(const char *address, unsigned port)
{
    entity *e = calloc(1, sizeof(entity));
    e->address = strdup(address);
    e->port = port;
    return add_handle(e, ENTITY);
}

static context *new_context(const unsigned char *community, size_t length)
{
    context *c = calloc(1, sizeof(context));
    c->community = malloc(length ? length : 1);
    memcpy(c->community, community, length);
    c->length = length;
    return add_handle(c, CONTEXT);
}

void *SnmpStrToEntity(void *hSession, const char *address)
{
    entity *e = NULL;
    pthread_mutex_lock(&lock);
    if (is_handle(hSession, SESSION) && address != NULL && *address != '\0') {
        e = new_entity(address, 161);
    }
    pthread_mutex_unlock(&lock);
    return e;
}

uint32_t SnmpSetPort(void *hEntity, uint32_t port)
{
    uint32_t status = SNMPAPI_FAILURE;
    pthread_mutex_lock(&lock);
    if (is_handle(hEntity, ENTITY)) {
        ((entity *)hEntity)->port = port;
        status = SNMPAPI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

uint32_t SnmpFreeEntity(void *hEntity)
{
    entity *e = hEntity;
    if (!take_handle(e, ENTITY)) {
        return SNMPAPI_FAILURE;
    }
    free(e->address);
    free(e);
    return SNMPAPI_SUCCESS;
}

void *SnmpStrToContext(void *hSession, const smiOCTETS *community)
{
    context *c = NULL;
    pthread_mutex_lock(&lock);
    if (is_handle(hSession, SESSION) && community != NULL) {
        c = new_context(community->ptr, community->len);
    }
    pthread_mutex_unlock(&lock);
    return c;
}

uint32_t SnmpFreeContext(void *hContext)
{
    context *c = hContext;
    if (!take_handle(c, CONTEXT)) {
        return SNMPAPI_FAILURE;
    }
    free(c->community);
    free(c);
    return SNMPAPI_SUCCESS;
}

void *SnmpCreateVbl(void *hSession, const smiOID *name, const smiVALUE *value)
{
    vbl *list = NULL;
    pthread_mutex_lock(&lock);
    if (is_handle(hSession, SESSION)) {
        list = add_handle(calloc(1, sizeof(vbl)), VBL);
        if (name != NULL) {
            append_varbind(list, name, value);
        }
    }
    pthread_mutex_unlock(&lock);
    return list;
}

/* Index 0 appends; 1 to the count replaces that entry. Returns the entry's index. */
uint32_t SnmpSetVb(void *hVbl, smiUINT32 index, const smiOID *name, const smiVALUE *value)
{
    vbl *list = hVbl;
    uint32_t result = SNMPAPI_FAILURE;
    pthread_mutex_lock(&lock);
    if (is_handle(list, VBL) && name != NULL && index <= list->count) {
        if (index == 0) {
            append_varbind(list, name, value);
            result = (uint32_t)list->count;
        } else {
            varbind *item = &list->items[index - 1];
            free(item->name.ptr);
            free_value(&item->value);
            copy_oid(&item->name, name);
            if (value != NULL) {
                copy_value(&item->value, value);
            } else {
                memset(&item->value, 0, sizeof(smiVALUE));
                item->value.syntax = SNMP_SYNTAX_NULL;
            }
            result = index;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

uint32_t SnmpCountVbl(void *hVbl)
{
    uint32_t count = SNMPAPI_FAILURE;
    pthread_mutex_lock(&lock);
    if (is_handle(hVbl, VBL)) {
        count = (uint32_t)((vbl *)hVbl)->count;
    }
    pthread_mutex_unlock(&lock);
    return count;
}

/* Copies entry index (from 1); the caller frees the copies with SnmpFreeDescriptor. */
uint32_t SnmpGetVb(void *hVbl, smiUINT32 index, smiOID *name, smiVALUE *value)
{
    vbl *list = hVbl;
    uint32_t status = SNMPAPI_FAILURE;
    pthread_mutex_lock(&lock);
    if (is_handle(list, VBL) && index >= 1 && index <= list->count) {
        copy_oid(name, &list->items[index - 1].name);
        copy_value(value, &list->items[index - 1].value);
        status = SNMPAPI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

uint32_t SnmpFreeVbl(void *hVbl)
{
    if (!take_handle(hVbl, VBL)) {
        return SNMPAPI_FAILURE;
    }
    free_vbl(hVbl);
    return SNMPAPI_SUCCESS;
}

uint32_t SnmpFreeDescriptor(smiUINT32 syntax, void *descriptor)
{
    smiVALUE value;
    if (descriptor == NULL) {
        return SNMPAPI_FAILURE;
    }
    value.syntax = syntax;
    memcpy(&value.value, descriptor, syntax == SNMP_SYNTAX_OID ? sizeof(smiOID) : sizeof(smiOCTETS));
    free_value(&value);
    return SNMPAPI_SUCCESS;
}

/* Takes a copy of the list; a request id of 0 gets the next free one. */
void *SnmpCreatePdu(void *hSession, int type, int32_t requestId, int errorStatus, int errorIndex, void *hVbl)
{
    pdu *p = NULL;
    pthread_mutex_lock(&lock);
    if (is_handle(hSession, SESSION) && (hVbl == NULL || is_handle(hVbl, VBL))) {
        p = add_handle(calloc(1, sizeof(pdu)), PDU);
        p->type = type;
        p->request_id = requestId != 0 ? requestId : ++last_request_id;
        p->error_status = errorStatus;
        p->error_index = errorIndex;
        p->list = hVbl != NULL ? copy_vbl(hVbl) : calloc(1, sizeof(vbl));
    }
    pthread_mutex_unlock(&lock);
    return p;
}

/* Any output may be NULL; the list returned is a new one for the caller to free. */
uint32_t SnmpGetPduData(void *hPdu, int *type, int32_t *requestId, int *errorStatus, int *errorIndex, void **hVbl)
{
    pdu *p = hPdu;
    pthread_mutex_lock(&lock);
    if (!is_handle(p, PDU)) {
        pthread_mutex_unlock(&lock);
        return SNMPAPI_FAILURE;
    }
    if (type != NULL) {
        *type = p->type;
    }
    if (requestId != NULL) {
        *requestId = p->request_id;
    }
    if (errorStatus != NULL) {
        *errorStatus = p->error_status;
    }
    if (errorIndex != NULL) {
        *errorIndex = p->error_index;
    }
    if (hVbl != NULL) {
        *hVbl = add_handle(copy_vbl(p->list), VBL);
    }
    pthread_mutex_unlock(&lock);
    return SNMPAPI_SUCCESS;
}

uint32_t SnmpFreePdu(void *hPdu)
{
    if (!take_handle(hPdu, PDU)) {
        return SNMPAPI_FAILURE;
    }
    free_pdu(hPdu);
    return SNMPAPI_SUCCESS;
}

static peer *peer_for(session *s, const entity *to, const context *community)
{
    peer *p;
    netsnmp_session settings;
    char name[300];
    for (p = s->peers; p != NULL; p = p->next) {
        if (p->port == to->port && strcmp(p->address, to->address) == 0 && p->length == community->length
            && memcmp(p->community, community->community, community->length) == 0) {
            return p;
        }
    }
    p = calloc(1, sizeof(peer));
    p->session = s;
    snprintf(name, sizeof(name), "udp:%s:%u", to->address, to->port);
    snmp_sess_init(&settings);
    settings.version = SNMP_VERSION_1;
    settings.peername = name;
    settings.community = community->community;
    settings.community_len = community->length;
    settings.retries = 2;
    settings.timeout = 1000000;
    settings.callback = on_answer;
    settings.callback_magic = p;
    p->sessp = snmp_sess_open(&settings);
    if (p->sessp == NULL) {
        free(p);
        return NULL;
    }
    p->address = strdup(to->address);
    p->port = to->port;
    p->community = malloc(community->length ? community->length : 1);
    memcpy(p->community, community->community, community->length);
    p->length = community->length;
    p->next = s->peers;
    s->peers = p;
    return p;
}

uint32_t SnmpSendMsg(void *hSession, void *srcEntity, void *dstEntity, void *hContext, void *hPdu)
{
    session *s = hSession;
    pdu *p = hPdu;
    peer *to;
    netsnmp_pdu *request;
    long netsnmp_id;
    (void)srcEntity;
    pthread_mutex_lock(&lock);
    if (!is_handle(s, SESSION) || !is_handle(dstEntity, ENTITY) || !is_handle(hContext, CONTEXT) || !is_handle(p, PDU)
        || (to = peer_for(s, dstEntity, hContext)) == NULL || (request = to_netsnmp(p)) == NULL) {
        pthread_mutex_unlock(&lock);
        return SNMPAPI_FAILURE;
    }
    netsnmp_id = snmp_sess_async_send(to->sessp, request, on_answer, to);
    if (netsnmp_id == 0) {
        snmp_free_pdu(request);
    } else {
        outstanding *o = calloc(1, sizeof(outstanding));
        o->request_id = p->request_id;
        o->netsnmp_id = netsnmp_id;
        o->next = s->sent;
        s->sent = o;
    }
    pthread_mutex_unlock(&lock);
    return netsnmp_id != 0 ? SNMPAPI_SUCCESS : SNMPAPI_FAILURE;
}

/* The oldest message: the agent that sent it, no destination, its community and the answer. */
uint32_t SnmpRecvMsg(void *hSession, void **srcEntity, void **dstEntity, void **hContext, void **hPdu)
{
    session *s = hSession;
    message *m;
    pthread_mutex_lock(&lock);
    if (!is_handle(s, SESSION) || s->first == NULL) {
        pthread_mutex_unlock(&lock);
        return SNMPAPI_FAILURE;
    }
    m = s->first;
    s->first = m->next;
    if (s->first == NULL) {
        s->last = NULL;
    }
    *srcEntity = new_entity(m->from->address, m->from->port);
    *dstEntity = NULL;
    *hContext = new_context(m->from->community, m->from->length);
    *hPdu = add_handle(m->answer, PDU);
    pthread_mutex_unlock(&lock);
    free(m);
    return SNMPAPI_SUCCESS;
}

/* A cancelled request's answer is dropped when it comes. */
uint32_t SnmpCancelMsg(void *hSession, int32_t requestId)
{
    session *s = hSession;
    outstanding **o;
    uint32_t status = SNMPAPI_FAILURE;
    pthread_mutex_lock(&lock);
    if (is_handle(s, SESSION)) {
        for (o = &s->sent; *o != NULL; o = &(*o)->next) {
            if ((*o)->request_id == requestId) {
                outstanding *done = *o;
                *o = done->next;
                free(done);
                status = SNMPAPI_SUCCESS;
                break;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}

/* kernel32 events */

void *CreateEventW(void *attributes, int manualReset, int initialState, const uint16_t *name)
{
    event *e = calloc(1, sizeof(event));
    (void)attributes;
    (void)name;
    e->manual = manualReset;
    e->signaled = initialState;
    pthread_mutex_lock(&lock);
    add_handle(e, EVENT);
    pthread_mutex_unlock(&lock);
    return e;
}

static int is_event(void *h)
{
    int valid;
    pthread_mutex_lock(&lock);
    valid = is_handle(h, EVENT);
    pthread_mutex_unlock(&lock);
    return valid;
}

int SetEvent(void *hEvent)
{
    if (!is_event(hEvent)) {
        return 0;
    }
    pthread_mutex_lock(&event_lock);
    ((event *)hEvent)->signaled = 1;
    pthread_cond_broadcast(&event_changed);
    pthread_mutex_unlock(&event_lock);
    return 1;
}

int ResetEvent(void *hEvent)
{
    if (!is_event(hEvent)) {
        return 0;
    }
    pthread_mutex_lock(&event_lock);
    ((event *)hEvent)->signaled = 0;
    pthread_mutex_unlock(&event_lock);
    return 1;
}

/* WAIT_OBJECT_0 (plus the index of the first signaled event when not waiting for all),
 * WAIT_TIMEOUT, or WAIT_FAILED for no, too many or invalid handles. */
uint32_t WaitForMultipleObjects(uint32_t count, void **handles_to_wait, int waitAll, uint32_t milliseconds)
{
    struct timespec deadline;
    uint32_t i, result = WAIT_TIMEOUT;
    if (count == 0 || count > MAXIMUM_WAIT_OBJECTS) {
        return WAIT_FAILED;
    }
    for (i = 0; i < count; i++) {
        if (!is_event(handles_to_wait[i])) {
            return WAIT_FAILED;
        }
    }
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += milliseconds / 1000;
    deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000;
    }
    pthread_mutex_lock(&event_lock);
    for (;;) {
        uint32_t signaled = 0, first = count;
        for (i = 0; i < count; i++) {
            if (((event *)handles_to_wait[i])->signaled) {
                signaled++;
                if (first == count) {
                    first = i;
                }
            }
        }
        if (waitAll ? signaled == count : signaled > 0) {
            for (i = 0; i < count; i++) {
                event *e = handles_to_wait[i];
                if (!e->manual && (waitAll || i == first)) {
                    e->signaled = 0;
                }
            }
            result = waitAll ? WAIT_OBJECT_0 : WAIT_OBJECT_0 + first;
            break;
        }
        if (milliseconds == INFINITE) {
            pthread_cond_wait(&event_changed, &event_lock);
        } else if (pthread_cond_timedwait(&event_changed, &event_lock, &deadline) != 0) {
            result = WAIT_TIMEOUT;
            break;
        }
    }
    pthread_mutex_unlock(&event_lock);
    return result;
}

uint32_t WaitForSingleObject(void *hHandle, uint32_t milliseconds)
{
    return WaitForMultipleObjects(1, &hHandle, 1, milliseconds);
}

int CloseHandle(void *hObject)
{
    if (!take_handle(hObject, EVENT)) {
        return 0;
    }
    free(hObject);
    return 1;
}
