/*
 * Stand-in for uxrarus.dll, the native client library of the telephone exchange, which is not
 * on this machine. It simulates one small exchange per connection handle, whose extensions the
 * connection string names ("Extensions=101,102,103"), and reports every change to the call
 * monitor's callbacks on the calling thread. Built as libuxrarus.so beside each program that
 * loads it: gcc -shared -fPIC -o libuxrarus.so uxrarus.c
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;
typedef void (*ConnectionChanged)(int32_t);
typedef void (*CallCreated)(int32_t, const wchar *, const wchar *, const wchar *, const wchar *, const wchar *);
typedef void (*CallValue)(int32_t, const wchar *, uint32_t);
typedef void (*CallText)(int32_t, const wchar *, const wchar *);
typedef void (*CallDeleted)(int32_t, const wchar *);

enum { TEXT = 64, LEGS = 64, EXTENSIONS = 32, CONNECTIONS = 256 };
enum { DIALING = 1, RINGING = 2, CONNECTED = 3, HELD = 4 };
enum { OK, NO_CONNECTION, UNKNOWN_EXTENSION, UNKNOWN_CALL, NOT_ALLOWED, EMPTY_NUMBER };

typedef struct Leg {
    int used, call;
    uint32_t state;
    wchar id[TEXT], extension[TEXT], number[TEXT], name[TEXT], dialed[TEXT];
    struct Leg *consultation;
} Leg;

typedef struct {
    int32_t handle;
    int extensionCount, lastCall, monitoring;
    wchar extensions[EXTENSIONS][TEXT];
    ConnectionChanged onDisconnected;
    CallCreated onCreated;
    CallValue onState, onCommands;
    CallText onNumber, onName, onDialed;
    CallDeleted onDeleted;
    Leg legs[LEGS];
} Connection;

static Connection *connections[CONNECTIONS];
static int lastLegId;

/* Wide strings */

static size_t wlen(const wchar *s_) { size_t n = 0; while (s_ && s_[n]) n++; return n; }

static void wset(wchar *to_, const wchar *from_, size_t length_)
{
    if (length_ > TEXT - 1) length_ = TEXT - 1;
    if (length_) memcpy(to_, from_, length_ * sizeof(wchar));
    to_[length_] = 0;
}

static int weq(const wchar *a_, const wchar *b_)
{
    size_t n = wlen(a_);
    return n == wlen(b_) && (n == 0 || memcmp(a_, b_, n * sizeof(wchar)) == 0);
}

static void wappend(wchar *to_, const char *ascii_)
{
    size_t n = wlen(to_);
    while (*ascii_) to_[n++] = (wchar)*ascii_++;
    to_[n] = 0;
}

/* A BSTR: the byte length, then the text and a 0; the pointer handed out is past the length. */
static wchar *bstr(const wchar *s_)
{
    size_t n = wlen(s_);
    uint32_t *block = malloc(4 + 2 * n + 2);
    wchar *text = (wchar *)(block + 1);
    block[0] = (uint32_t)(2 * n);
    memcpy(text, s_, 2 * n);
    text[n] = 0;
    return text;
}

/* The exchange */

static Connection *find(int32_t handle_)
{
    return handle_ > 0 && handle_ <= CONNECTIONS ? connections[handle_ - 1] : NULL;
}

static int isExtension(Connection *c_, const wchar *number_)
{
    for (int i = 0; i < c_->extensionCount; i++) if (weq(c_->extensions[i], number_)) return 1;
    return 0;
}

static Leg *findLeg(Connection *c_, const wchar *id_)
{
    for (int i = 0; i < LEGS; i++) if (c_->legs[i].used && weq(c_->legs[i].id, id_)) return &c_->legs[i];
    return NULL;
}

static uint32_t commands(Leg *leg_)
{
    uint32_t mask = 1;
    if (leg_->state == RINGING) mask |= 2;
    if (leg_->state == CONNECTED) mask |= 4 | 16;
    if (leg_->state == HELD) mask |= 8;
    if (leg_->consultation) mask |= 32;
    return mask;
}

static void reportState(Connection *c_, Leg *leg_)
{
    if (!c_->monitoring) return;
    c_->onState(c_->handle, leg_->id, leg_->state);
    c_->onCommands(c_->handle, leg_->id, commands(leg_));
}

static void setState(Connection *c_, Leg *leg_, uint32_t state_)
{
    leg_->state = state_;
    reportState(c_, leg_);
}

static Leg *addLeg(Connection *c_, int call_, const wchar *extension_, const wchar *number_,
    const wchar *name_, const wchar *dialed_, uint32_t state_)
{
    Leg *leg = c_->legs;
    while (leg < c_->legs + LEGS && leg->used) leg++;
    if (leg == c_->legs + LEGS) abort(); /* the simulated exchange is full */
    memset(leg, 0, sizeof(Leg));
    leg->used = 1;
    leg->call = call_;
    leg->state = state_;
    char id[16], *p = id + sizeof(id) - 1;
    int n = ++lastLegId;
    *p = 0;
    do *--p = (char)('0' + n % 10); while (n /= 10);
    wappend(leg->id, p);
    wset(leg->extension, extension_, wlen(extension_));
    wset(leg->number, number_, wlen(number_));
    wset(leg->name, name_, wlen(name_));
    wset(leg->dialed, dialed_, wlen(dialed_));
    if (c_->monitoring) c_->onCreated(c_->handle, leg->id, leg->extension, leg->number, leg->name, leg->dialed);
    reportState(c_, leg);
    return leg;
}

static void removeLeg(Connection *c_, Leg *leg_)
{
    leg_->used = 0;
    for (int i = 0; i < LEGS; i++)
    {
        Leg *other = &c_->legs[i];
        if (other->used && other->consultation == leg_)
        {
            other->consultation = NULL;
            reportState(c_, other);
        }
    }
    if (c_->monitoring) c_->onDeleted(c_->handle, leg_->id);
}

static int countLegs(Connection *c_, int call_)
{
    int count = 0;
    for (int i = 0; i < LEGS; i++) if (c_->legs[i].used && c_->legs[i].call == call_) count++;
    return count;
}

/* A Dialing leg on the extension and, where the number is an extension, a Ringing leg there. */
static Leg *makeCall(Connection *c_, const wchar *extension_, const wchar *number_, const wchar *callerName_)
{
    int call = ++c_->lastCall;
    Leg *first = addLeg(c_, call, extension_, number_, callerName_, number_, DIALING);
    if (isExtension(c_, number_)) addLeg(c_, call, number_, extension_, NULL, number_, RINGING);
    return first;
}

/* The legs left of the call take the new party's number, name and dialed number. */
static void renameParty(Connection *c_, int call_, const wchar *number_, const wchar *name_, const wchar *dialed_)
{
    for (int i = 0; i < LEGS; i++)
    {
        Leg *leg = &c_->legs[i];
        if (!leg->used || leg->call != call_) continue;
        wset(leg->number, number_, wlen(number_));
        wset(leg->name, name_, wlen(name_));
        wset(leg->dialed, dialed_, wlen(dialed_));
        if (!c_->monitoring) continue;
        c_->onNumber(c_->handle, leg->id, leg->number);
        c_->onName(c_->handle, leg->id, leg->name);
        c_->onDialed(c_->handle, leg->id, leg->dialed);
    }
}

/* The other legs of the consultation's call join the call. */
static void joinCall(Connection *c_, Leg *consultation_, int call_)
{
    for (int i = 0; i < LEGS; i++)
    {
        Leg *leg = &c_->legs[i];
        if (leg->used && leg != consultation_ && leg->call == consultation_->call) leg->call = call_;
    }
}

/* Finds the connection and the leg, and checks the number where one is asked for. */
static int lookUp(int32_t handle_, const wchar *id_, const wchar *number_, int needsNumber_,
    Connection **c_, Leg **leg_)
{
    if (!(*c_ = find(handle_))) return NO_CONNECTION;
    if (!(*leg_ = findLeg(*c_, id_))) return UNKNOWN_CALL;
    if (needsNumber_ && !wlen(number_)) return EMPTY_NUMBER;
    return OK;
}

/* Exports */

int32_t Connect(const wchar *connectionString_, uint8_t alwaysKeepConnection_,
    ConnectionChanged onConnected_, ConnectionChanged onDisconnected_)
{
    Connection *c = calloc(1, sizeof(Connection));
    const wchar *item = connectionString_;
    while (item && *item)
    {
        const wchar *end = item;
        while (*end && *end != ';') end++;
        wchar name[TEXT] = { 0 };
        wappend(name, "Extensions=");
        size_t length = wlen(name);
        if ((size_t)(end - item) >= length && memcmp(item, name, length * sizeof(wchar)) == 0)
        {
            for (const wchar *number = item + length; number < end && c->extensionCount < EXTENSIONS;)
            {
                const wchar *stop = number;
                while (stop < end && *stop != ',') stop++;
                if (stop > number) wset(c->extensions[c->extensionCount++], number, stop - number);
                number = stop + 1;
            }
        }
        item = *end ? end + 1 : end;
    }
    int slot = 0;
    while (slot < CONNECTIONS && connections[slot]) slot++;
    if (!c->extensionCount || slot == CONNECTIONS)
    {
        free(c);
        return 0;
    }
    connections[slot] = c;
    c->handle = slot + 1;
    c->onDisconnected = onDisconnected_;
    onConnected_(c->handle);
    return c->handle;
}

void Disconnect(int32_t handle_)
{
    Connection *c = find(handle_);
    if (!c) return;
    connections[handle_ - 1] = NULL;
    ConnectionChanged onDisconnected = c->onDisconnected;
    free(c);
    onDisconnected(handle_);
}

uint8_t IsConnected(int32_t handle_) { return find(handle_) != NULL; }

int32_t CallsMonitorStart(int32_t handle_, CallCreated onCreated_, CallValue onState_, CallText onNumber_,
    CallText onName_, CallText onDialed_, CallValue onCommands_, CallDeleted onDeleted_)
{
    Connection *c = find(handle_);
    if (!c) return NO_CONNECTION;
    c->onCreated = onCreated_;
    c->onState = onState_;
    c->onNumber = onNumber_;
    c->onName = onName_;
    c->onDialed = onDialed_;
    c->onCommands = onCommands_;
    c->onDeleted = onDeleted_;
    c->monitoring = 1;
    return OK;
}

int32_t GetExtensions(int32_t handle_, wchar **extensions_)
{
    Connection *c = find(handle_);
    if (!c) return NO_CONNECTION;
    wchar xml[EXTENSIONS * (TEXT + 32)] = { 0 };
    wappend(xml, "<Extensions>");
    for (int i = 0; i < c->extensionCount; i++)
    {
        wappend(xml, "<Extension Number=\"");
        size_t n = wlen(xml);
        wset(xml + n, c->extensions[i], wlen(c->extensions[i]));
        wappend(xml, "\" />");
    }
    wappend(xml, "</Extensions>");
    *extensions_ = bstr(xml);
    return OK;
}

int32_t MakeCall(int32_t handle_, const wchar *extension_, const wchar *number_, const wchar *callerName_,
    wchar **callID_)
{
    Connection *c = find(handle_);
    if (!c) return NO_CONNECTION;
    if (!isExtension(c, extension_)) return UNKNOWN_EXTENSION;
    if (!wlen(number_)) return EMPTY_NUMBER;
    *callID_ = bstr(makeCall(c, extension_, number_, callerName_)->id);
    return OK;
}

int32_t AnswerCall(int32_t handle_, const wchar *callID_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, NULL, 0, &c, &leg);
    if (result) return result;
    if (leg->state != RINGING) return NOT_ALLOWED;
    setState(c, leg, CONNECTED);
    for (int i = 0; i < LEGS; i++)
    {
        Leg *other = &c->legs[i];
        if (other->used && other->call == leg->call && other->state == DIALING) setState(c, other, CONNECTED);
    }
    return OK;
}

int32_t DropCall(int32_t handle_, const wchar *callID_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, NULL, 0, &c, &leg);
    if (result) return result;
    removeLeg(c, leg);
    if (countLegs(c, leg->call) == 1)
    {
        for (int i = 0; i < LEGS; i++) if (c->legs[i].used && c->legs[i].call == leg->call) removeLeg(c, &c->legs[i]);
    }
    return OK;
}

static int32_t changeState(int32_t handle_, const wchar *callID_, uint32_t from_, uint32_t to_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, NULL, 0, &c, &leg);
    if (result) return result;
    if (leg->state != from_) return NOT_ALLOWED;
    setState(c, leg, to_);
    return OK;
}

int32_t HoldCall(int32_t handle_, const wchar *callID_) { return changeState(handle_, callID_, CONNECTED, HELD); }

int32_t UnHoldCall(int32_t handle_, const wchar *callID_) { return changeState(handle_, callID_, HELD, CONNECTED); }

int32_t QuickTransferCall(int32_t handle_, const wchar *callID_, const wchar *number_, const wchar *callerName_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, number_, 1, &c, &leg);
    if (result) return result;
    if (leg->state != CONNECTED && leg->state != HELD) return NOT_ALLOWED;
    int call = leg->call;
    wchar party[TEXT];
    wset(party, leg->number, wlen(leg->number));
    removeLeg(c, leg);
    renameParty(c, call, number_, callerName_, number_);
    if (isExtension(c, number_)) addLeg(c, call, number_, party, NULL, number_, RINGING);
    return OK;
}

int32_t QuickConferenceCall(int32_t handle_, const wchar *callID_, const wchar *number_, const wchar *callerName_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, number_, 1, &c, &leg);
    if (result) return result;
    if (leg->state != CONNECTED) return NOT_ALLOWED;
    if (isExtension(c, number_)) addLeg(c, leg->call, number_, leg->extension, NULL, number_, RINGING);
    return OK;
}

/* Holds the leg and makes the consultation call that a Finish completes. */
static int32_t startConsultation(int32_t handle_, const wchar *callID_, const wchar *number_, const wchar *callerName_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, number_, 1, &c, &leg);
    if (result) return result;
    if (leg->state != CONNECTED) return NOT_ALLOWED;
    leg->consultation = makeCall(c, leg->extension, number_, callerName_);
    setState(c, leg, HELD);
    return OK;
}

int32_t StartTransferCall(int32_t handle_, const wchar *callID_, const wchar *number_, const wchar *callerName_)
{
    return startConsultation(handle_, callID_, number_, callerName_);
}

int32_t StartConferenceCall(int32_t handle_, const wchar *callID_, const wchar *number_, const wchar *callerName_)
{
    return startConsultation(handle_, callID_, number_, callerName_);
}

int32_t FinishTransferCall(int32_t handle_, const wchar *callID_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, NULL, 0, &c, &leg);
    if (result) return result;
    Leg *consultation = leg->consultation;
    if (!consultation) return NOT_ALLOWED;
    removeLeg(c, leg);
    renameParty(c, leg->call, consultation->number, consultation->name, consultation->dialed);
    joinCall(c, consultation, leg->call);
    removeLeg(c, consultation);
    return OK;
}

int32_t FinishConferenceCall(int32_t handle_, const wchar *callID_)
{
    Connection *c;
    Leg *leg;
    int result = lookUp(handle_, callID_, NULL, 0, &c, &leg);
    if (result) return result;
    Leg *consultation = leg->consultation;
    if (!consultation) return NOT_ALLOWED;
    leg->consultation = NULL;
    joinCall(c, consultation, leg->call);
    removeLeg(c, consultation);
    setState(c, leg, CONNECTED);
    return OK;
}
