/* Stand-in for Apple's CoreFoundation framework (CoreFoundation.framework/CoreFoundation): the
 * functions Device/CoreFoundation.cs binds by DllImport, built as libcfstandin.so, to which the
 * dllmap in quameVik.dll.config sends that framework path. This file holds the reference-counted
 * objects (strings, numbers, booleans, dates, data, arrays, dictionaries, URLs); cfplist.c holds
 * property lists and memory write streams.
 * The callback tables the framework would take for arrays and dictionaries come to it as NULL
 * (their names are hidden strings): containers always retain what they hold and compare keys by
 * content. */
#include "cfstandin.h"

#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

cf_boolean cf_true = { { CF_BOOLEAN, -1 }, 1 };
cf_boolean cf_false = { { CF_BOOLEAN, -1 }, 0 };
/* Exported the way the framework exports them: each symbol holds the object's address. */
CF_EXPORT const void *kCFBooleanTrue = &cf_true;
CF_EXPORT const void *kCFBooleanFalse = &cf_false;

void *cf_alloc(uint32_t type, size_t size)
{
    cf_obj *o = calloc(1, size);
    if (o) {
        o->type = type;
        o->refs = 1;
    }
    return o;
}

static void cf_free(cf_obj *o)
{
    int i;
    switch (o->type) {
    case CF_STRING:
        free(((cf_string *)o)->chars);
        break;
    case CF_DATA:
        free(((cf_data *)o)->bytes);
        break;
    case CF_ARRAY: {
        cf_array *a = (cf_array *)o;
        for (i = 0; i < a->count; i++)
            CFRelease(a->items[i]);
        free(a->items);
        break;
    }
    case CF_DICTIONARY: {
        cf_dictionary *d = (cf_dictionary *)o;
        for (i = 0; i < d->count; i++) {
            CFRelease(d->keys[i]);
            CFRelease(d->values[i]);
        }
        free(d->keys);
        free(d->values);
        break;
    }
    case CF_URL:
        CFRelease(((cf_url *)o)->string);
        CFRelease(((cf_url *)o)->base);
        break;
    case CF_WRITESTREAM:
        CFRelease(((cf_writestream *)o)->written);
        break;
    }
    free(o);
}

CF_EXPORT void *CFRetain(const void *obj)
{
    cf_obj *o = (cf_obj *)obj;
    if (o && o->refs > 0)
        __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
    return o;
}

CF_EXPORT void *CFRelease(const void *obj)
{
    cf_obj *o = (cf_obj *)obj;
    if (o && o->refs > 0 && __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST) == 0)
        cf_free(o);
    return NULL;
}

CF_EXPORT uint32_t CFGetTypeID(const void *obj)
{
    return obj ? ((const cf_obj *)obj)->type : 0;
}

CF_EXPORT uint32_t CFStringGetTypeID(void) { return CF_STRING; }
CF_EXPORT uint32_t CFNumberGetTypeID(void) { return CF_NUMBER; }
CF_EXPORT uint32_t CFBooleanGetTypeID(void) { return CF_BOOLEAN; }
CF_EXPORT uint32_t CFDateGetTypeID(void) { return CF_DATE; }
CF_EXPORT uint32_t CFDataGetTypeID(void) { return CF_DATA; }
CF_EXPORT uint32_t CFArrayGetTypeID(void) { return CF_ARRAY; }
CF_EXPORT uint32_t CFDictionaryGetTypeID(void) { return CF_DICTIONARY; }

/* ---- equality by content (dictionary keys) ---- */

int cf_is_float(const cf_number *n)
{
    return n->type == kCFNumberFloat32Type || n->type == kCFNumberFloat64Type;
}

static const void *cf_dictionary_lookup(const cf_dictionary *d, const void *key, int *index);

static int cf_equal(const void *a, const void *b)
{
    const cf_obj *x = a, *y = b;
    int i;
    if (x == y)
        return 1;
    if (!x || !y || x->type != y->type)
        return 0;
    switch (x->type) {
    case CF_STRING: {
        const cf_string *s = a, *t = b;
        return s->length == t->length && memcmp(s->chars, t->chars, s->length * sizeof(uint16_t)) == 0;
    }
    case CF_NUMBER: {
        const cf_number *m = a, *n = b;
        if (cf_is_float(m) || cf_is_float(n))
            return (cf_is_float(m) ? m->d : (double)m->i) == (cf_is_float(n) ? n->d : (double)n->i);
        return m->i == n->i;
    }
    case CF_BOOLEAN:
        return ((const cf_boolean *)a)->value == ((const cf_boolean *)b)->value;
    case CF_DATE:
        return ((const cf_date *)a)->at == ((const cf_date *)b)->at;
    case CF_DATA: {
        const cf_data *m = a, *n = b;
        return m->length == n->length && (m->length == 0 || memcmp(m->bytes, n->bytes, m->length) == 0);
    }
    case CF_ARRAY: {
        const cf_array *m = a, *n = b;
        if (m->count != n->count)
            return 0;
        for (i = 0; i < m->count; i++)
            if (!cf_equal(m->items[i], n->items[i]))
                return 0;
        return 1;
    }
    case CF_DICTIONARY: {
        const cf_dictionary *m = a, *n = b;
        int at;
        if (m->count != n->count)
            return 0;
        for (i = 0; i < m->count; i++)
            if (!cf_dictionary_lookup(n, m->keys[i], &at) || !cf_equal(m->values[i], n->values[at]))
                return 0;
        return 1;
    }
    case CF_URL:
        return cf_equal(((const cf_url *)a)->string, ((const cf_url *)b)->string);
    }
    return 0;
}

/* ---- strings (UTF-16 inside, as CFString's character calls hand them out) ---- */

static cf_string *cf_string_new(const uint16_t *chars, int length)
{
    cf_string *s = cf_alloc(CF_STRING, sizeof(cf_string));
    if (!s)
        return NULL;
    s->chars = malloc((length > 0 ? length : 1) * sizeof(uint16_t));
    if (length > 0)
        memcpy(s->chars, chars, length * sizeof(uint16_t));
    s->length = length;
    return s;
}

/* Returns NULL for bytes that are not well-formed UTF-8. */
cf_string *cf_string_from_utf8(const char *utf8, size_t length)
{
    const uint8_t *p = (const uint8_t *)utf8, *end = p + length;
    uint16_t *out = malloc((length + 1) * sizeof(uint16_t));
    int n = 0;
    cf_string *s;
    while (p < end) {
        uint32_t c = *p++;
        int more = c < 0x80 ? 0 : (c & 0xE0) == 0xC0 ? 1 : (c & 0xF0) == 0xE0 ? 2 : (c & 0xF8) == 0xF0 ? 3 : -1;
        uint32_t min = more == 1 ? 0x80 : more == 2 ? 0x800 : 0x10000;
        if (more < 0 || end - p < more)
            goto bad;
        if (more)
            c &= 0x3F >> more;
        for (; more > 0; more--) {
            if ((*p & 0xC0) != 0x80)
                goto bad;
            c = (c << 6) | (*p++ & 0x3F);
        }
        if (c >= 0x80 && (c < min || c > 0x10FFFF || (c >= 0xD800 && c <= 0xDFFF)))
            goto bad;
        if (c >= 0x10000) {
            out[n++] = 0xD800 | ((c - 0x10000) >> 10);
            out[n++] = 0xDC00 | ((c - 0x10000) & 0x3FF);
        } else
            out[n++] = (uint16_t)c;
    }
    s = cf_string_new(out, n);
    free(out);
    return s;
bad:
    free(out);
    return NULL;
}

cf_string *cf_string_from_ascii(const char *text)
{
    return cf_string_from_utf8(text, strlen(text));
}

/* A lone surrogate comes out as U+FFFD. */
char *cf_string_to_utf8(const cf_string *s)
{
    char *out = malloc(s->length * 3 + 1), *q = out;
    int i;
    for (i = 0; i < s->length; i++) {
        uint32_t c = s->chars[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < s->length && s->chars[i + 1] >= 0xDC00 && s->chars[i + 1] <= 0xDFFF)
            c = 0x10000 + ((c - 0xD800) << 10) + (s->chars[++i] - 0xDC00);
        else if (c >= 0xD800 && c <= 0xDFFF)
            c = 0xFFFD;
        if (c < 0x80)
            *q++ = (char)c;
        else if (c < 0x800) {
            *q++ = (char)(0xC0 | (c >> 6));
            *q++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *q++ = (char)(0xE0 | (c >> 12));
            *q++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *q++ = (char)(0x80 | (c & 0x3F));
        } else {
            *q++ = (char)(0xF0 | (c >> 18));
            *q++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *q++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *q++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *q = 0;
    return out;
}

CF_EXPORT void *CFStringCreateWithCharacters(const void *allocator, const uint16_t *chars, int length)
{
    return cf_string_new(chars, length);
}

CF_EXPORT void *CFStringCreateFromExternalRepresentation(const void *allocator, const void *data, uint32_t encoding)
{
    const cf_data *d = data;
    if (!d || encoding != kCFStringEncodingUTF8)
        return NULL;
    return cf_string_from_utf8((const char *)d->bytes, d->length);
}

/* Constant strings live as long as the process; equal texts give the same object. */
static struct constant { cf_string *s; struct constant *next; } *constants;
static pthread_mutex_t constants_lock = PTHREAD_MUTEX_INITIALIZER;

CF_EXPORT const void *__CFStringMakeConstantString(const char *text)
{
    struct constant *c;
    cf_string *s = text ? cf_string_from_ascii(text) : NULL;
    if (!s)
        return NULL;
    pthread_mutex_lock(&constants_lock);
    for (c = constants; c && !cf_equal(c->s, s); c = c->next)
        ;
    if (c) {
        CFRelease(s);
        s = c->s;
    } else if ((c = malloc(sizeof(*c))) != NULL) {
        s->h.refs = -1;
        c->s = s;
        c->next = constants;
        constants = c;
    }
    pthread_mutex_unlock(&constants_lock);
    return s;
}

CF_EXPORT int CFStringGetLength(const void *str)
{
    return str ? ((const cf_string *)str)->length : 0;
}

CF_EXPORT const uint16_t *CFStringGetCharactersPtr(const void *str)
{
    return str ? ((const cf_string *)str)->chars : NULL;
}

CF_EXPORT void *CFStringGetCharacters(const void *str, CFRange range, uint16_t *buffer)
{
    const cf_string *s = str;
    if (s && buffer && range.location >= 0 && range.length >= 0 && range.location + range.length <= s->length)
        memcpy(buffer, s->chars + range.location, range.length * sizeof(uint16_t));
    return NULL;
}

CF_EXPORT uint16_t CFStringGetCharacterAtIndex(const void *str, int index)
{
    const cf_string *s = str;
    return s && index >= 0 && index < s->length ? s->chars[index] : 0;
}

/* ---- numbers ---- */

CF_EXPORT void *CFNumberCreate(const void *allocator, int type, const void *valuePtr)
{
    cf_number *n;
    if (!valuePtr)
        return NULL;
    n = cf_alloc(CF_NUMBER, sizeof(cf_number));
    if (!n)
        return NULL;
    switch (type) {
    case kCFNumberSInt8Type: case kCFNumberCharType:
        n->type = kCFNumberSInt8Type; n->i = *(const int8_t *)valuePtr; break;
    case kCFNumberSInt16Type: case kCFNumberShortType:
        n->type = kCFNumberSInt16Type; n->i = *(const int16_t *)valuePtr; break;
    case kCFNumberSInt32Type: case kCFNumberIntType:
        n->type = kCFNumberSInt32Type; n->i = *(const int32_t *)valuePtr; break;
    case kCFNumberSInt64Type: case kCFNumberLongType: case kCFNumberLongLongType:
    case kCFNumberCFIndexType: case kCFNumberNSIntegerType:
        n->type = kCFNumberSInt64Type; n->i = *(const int64_t *)valuePtr; break;
    case kCFNumberFloat32Type: case kCFNumberFloatType:
        n->type = kCFNumberFloat32Type; n->d = *(const float *)valuePtr; break;
    case kCFNumberFloat64Type: case kCFNumberDoubleType: case kCFNumberCGFloatType:
        n->type = kCFNumberFloat64Type; n->d = *(const double *)valuePtr; break;
    default:
        free(n);
        return NULL;
    }
    return n;
}

CF_EXPORT int CFNumberGetType(const void *number)
{
    return number ? ((const cf_number *)number)->type : 0;
}

/* Stores the value converted to the asked type; returns 0 when the conversion lost something. */
CF_EXPORT int CFNumberGetValue(const void *number, int type, void *valuePtr)
{
    const cf_number *n = number;
    int64_t i, lo, hi;
    int exact = 1, bytes;
    if (!n || !valuePtr)
        return 0;
    switch (type) {
    case kCFNumberFloat32Type: case kCFNumberFloatType:
        *(float *)valuePtr = cf_is_float(n) ? (float)n->d : (float)n->i;
        return (double)*(float *)valuePtr == (cf_is_float(n) ? n->d : (double)n->i) || isnan(n->d);
    case kCFNumberFloat64Type: case kCFNumberDoubleType: case kCFNumberCGFloatType:
        *(double *)valuePtr = cf_is_float(n) ? n->d : (double)n->i;
        return cf_is_float(n) || (*(double *)valuePtr < 9223372036854775807.0 && (int64_t)*(double *)valuePtr == n->i);
    case kCFNumberSInt8Type: case kCFNumberCharType: bytes = 1; break;
    case kCFNumberSInt16Type: case kCFNumberShortType: bytes = 2; break;
    case kCFNumberSInt32Type: case kCFNumberIntType: bytes = 4; break;
    case kCFNumberSInt64Type: case kCFNumberLongType: case kCFNumberLongLongType:
    case kCFNumberCFIndexType: case kCFNumberNSIntegerType: bytes = 8; break;
    default:
        return 0;
    }
    if (cf_is_float(n)) {
        if (!(n->d >= -9223372036854775808.0 && n->d < 9223372036854775808.0))
            return 0;
        i = (int64_t)n->d;
        exact = (double)i == n->d;
    } else
        i = n->i;
    hi = bytes == 8 ? INT64_MAX : ((int64_t)1 << (bytes * 8 - 1)) - 1;
    lo = -hi - 1;
    if (i < lo || i > hi) {
        exact = 0;
        i = i < lo ? lo : hi;
    }
    switch (bytes) {
    case 1: *(int8_t *)valuePtr = (int8_t)i; break;
    case 2: *(int16_t *)valuePtr = (int16_t)i; break;
    case 4: *(int32_t *)valuePtr = (int32_t)i; break;
    default: *(int64_t *)valuePtr = i; break;
    }
    return exact;
}

/* ---- booleans, dates ---- */

CF_EXPORT int CFBooleanGetValue(const void *boolean)
{
    return boolean ? ((const cf_boolean *)boolean)->value : 0;
}

CF_EXPORT void *CFDateCreate(const void *allocator, double at)
{
    cf_date *d = cf_alloc(CF_DATE, sizeof(cf_date));
    if (d)
        d->at = at;
    return d;
}

CF_EXPORT double CFDateGetAbsoluteTime(const void *date)
{
    return date ? ((const cf_date *)date)->at : 0;
}

/* ---- data ---- */

void cf_data_append(cf_data *d, const void *bytes, size_t length)
{
    if (!d || !length)
        return;
    if (d->length + length > d->capacity) {
        size_t cap = d->capacity ? d->capacity : 64;
        while (cap < d->length + length)
            cap *= 2;
        d->bytes = realloc(d->bytes, cap);
        d->capacity = cap;
    }
    memcpy(d->bytes + d->length, bytes, length);
    d->length += length;
}

/* The capacity is only a hint: the data grows as bytes are appended. */
CF_EXPORT void *CFDataCreateMutable(const void *allocator, uint32_t capacity)
{
    return cf_alloc(CF_DATA, sizeof(cf_data));
}

CF_EXPORT void *CFDataCreate(const void *allocator, const uint8_t *bytes, int length)
{
    cf_data *d = cf_alloc(CF_DATA, sizeof(cf_data));
    if (d && bytes && length > 0)
        cf_data_append(d, bytes, length);
    return d;
}

CF_EXPORT void CFDataAppendBytes(void *data, const uint8_t *bytes, uint32_t length)
{
    if (bytes)
        cf_data_append(data, bytes, length);
}

CF_EXPORT int CFDataGetLength(const void *data)
{
    return data ? (int)((const cf_data *)data)->length : 0;
}

CF_EXPORT const uint8_t *CFDataGetBytePtr(const void *data)
{
    return data ? ((const cf_data *)data)->bytes : NULL;
}

/* ---- arrays, dictionaries ---- */

static int cf_grow(const void ***items, int count, int *capacity)
{
    if (count < *capacity)
        return 1;
    *capacity = *capacity ? *capacity * 2 : 8;
    *items = realloc(*items, *capacity * sizeof(void *));
    return *items != NULL;
}

CF_EXPORT void *CFArrayCreateMutable(const void *allocator, int capacity, const void *callbacks)
{
    return cf_alloc(CF_ARRAY, sizeof(cf_array));
}

CF_EXPORT void *CFArrayAppendValue(void *array, const void *value)
{
    cf_array *a = array;
    if (a && value && cf_grow(&a->items, a->count, &a->capacity))
        a->items[a->count++] = CFRetain(value);
    return NULL;
}

CF_EXPORT int CFArrayGetCount(const void *array)
{
    return array ? ((const cf_array *)array)->count : 0;
}

CF_EXPORT void CFArrayGetValues(const void *array, CFRange range, const void **values)
{
    const cf_array *a = array;
    if (a && values && range.location >= 0 && range.length >= 0 && range.location + range.length <= a->count)
        memcpy(values, a->items + range.location, range.length * sizeof(void *));
}

CF_EXPORT void *CFDictionaryCreateMutable(const void *allocator, int capacity, const void *keyCallbacks,
                                          const void *valueCallbacks)
{
    return cf_alloc(CF_DICTIONARY, sizeof(cf_dictionary));
}

static const void *cf_dictionary_lookup(const cf_dictionary *d, const void *key, int *index)
{
    int i;
    for (i = 0; i < d->count; i++)
        if (cf_equal(d->keys[i], key)) {
            *index = i;
            return d->values[i];
        }
    return NULL;
}

/* Adds the pair unless an equal key is already there; the dictionary keeps insertion order. */
CF_EXPORT void *CFDictionaryAddValue(void *dict, const void *key, const void *value)
{
    cf_dictionary *d = dict;
    int at, capacity;
    if (!d || !key || !value || cf_dictionary_lookup(d, key, &at))
        return NULL;
    capacity = d->capacity;
    if (!cf_grow(&d->keys, d->count, &capacity) || !cf_grow(&d->values, d->count, &d->capacity))
        return NULL;
    d->keys[d->count] = CFRetain(key);
    d->values[d->count++] = CFRetain(value);
    return NULL;
}

CF_EXPORT int CFDictionaryGetCount(const void *dict)
{
    return dict ? ((const cf_dictionary *)dict)->count : 0;
}

CF_EXPORT void CFDictionaryGetKeysAndValues(const void *dict, const void **keys, const void **values)
{
    const cf_dictionary *d = dict;
    if (!d)
        return;
    if (keys)
        memcpy(keys, d->keys, d->count * sizeof(void *));
    if (values)
        memcpy(values, d->values, d->count * sizeof(void *));
}

/* ---- URLs ---- */

/* A POSIX path becomes "file://" plus the percent-escaped absolute path, or the escaped relative
 * path; a directory ends in "/". */
CF_EXPORT void *CFURLCreateWithFileSystemPath(const void *allocator, const void *path, int style, int isDirectory)
{
    static const char keep[] = "/-._~!$&'()*+,;=:@";
    char *utf8, *text, *q;
    const unsigned char *p;
    cf_url *u;
    if (!path || style != 0)
        return NULL;
    utf8 = cf_string_to_utf8(path);
    text = q = malloc(strlen(utf8) * 3 + 9);
    if (utf8[0] == '/')
        q += sprintf(q, "file://");
    for (p = (const unsigned char *)utf8; *p; p++) {
        if ((*p >= 'a' && *p <= 'z') || (*p >= 'A' && *p <= 'Z') || (*p >= '0' && *p <= '9') || strchr(keep, *p))
            *q++ = (char)*p;
        else
            q += sprintf(q, "%%%02X", *p);
    }
    if (isDirectory && (q == text || q[-1] != '/'))
        *q++ = '/';
    *q = 0;
    u = cf_alloc(CF_URL, sizeof(cf_url));
    if (u)
        u->string = cf_string_from_ascii(text);
    free(utf8);
    free(text);
    return u;
}

CF_EXPORT void *CFURLCreateWithString(const void *allocator, const void *string, const void *baseURL)
{
    cf_url *u;
    if (!string || CFGetTypeID(string) != CF_STRING)
        return NULL;
    u = cf_alloc(CF_URL, sizeof(cf_url));
    if (u) {
        u->string = CFRetain(string);
        u->base = CFRetain(baseURL);
    }
    return u;
}

/* The string belongs to the URL (not retained for the caller). */
CF_EXPORT void *CFURLGetString(const void *url)
{
    return url ? ((const cf_url *)url)->string : NULL;
}
