/* Stand-in for Apple's CoreFoundation framework (see cfstandin.c): property lists read from data
 * (XML or binary, told apart by their bytes) and written in XML or binary form to memory write
 * streams, through Debian's libplist. */
#include "cfstandin.h"

#include <math.h>
#include <plist/plist.h>
#include <stdlib.h>
#include <string.h>

enum { kCFPropertyListXMLFormat_v1_0 = 100, kCFPropertyListBinaryFormat_v1_0 = 200 };

/* The key under which a memory write stream hands out what was written. */
static cf_string *data_written_key(void)
{
    static cf_string *key;
    if (!key) {
        key = cf_string_from_ascii("kCFStreamPropertyDataWritten");
        key->h.refs = -1;
    }
    return key;
}

CF_EXPORT const void *kCFStreamPropertyDataWritten;

__attribute__((constructor)) static void cfplist_init(void)
{
    kCFStreamPropertyDataWritten = data_written_key();
}

static void set_error(void **errorString, const char *text)
{
    if (errorString)
        *errorString = cf_string_from_ascii(text);
}

/* Returns NULL for what a property list cannot hold (a non-string key, a URL, a stream). */
plist_t to_plist(const void *obj)
{
    const cf_obj *o = obj;
    plist_t node;
    char *text;
    int i;
    if (!o)
        return NULL;
    switch (o->type) {
    case CF_STRING:
        text = cf_string_to_utf8(obj);
        node = plist_new_string(text);
        free(text);
        return node;
    case CF_NUMBER: {
        const cf_number *n = obj;
        return cf_is_float(n) ? plist_new_real(n->d) : plist_new_uint((uint64_t)n->i);
    }
    case CF_BOOLEAN:
        return plist_new_bool((uint8_t)((const cf_boolean *)obj)->value);
    case CF_DATE: {
        double at = ((const cf_date *)obj)->at, sec = floor(at);
        int32_t usec = (int32_t)llround((at - sec) * 1e6);
        if (usec == 1000000) {
            sec += 1;
            usec = 0;
        }
        if (sec < INT32_MIN || sec > INT32_MAX)
            return NULL;
        return plist_new_date((int32_t)sec, usec);
    }
    case CF_DATA: {
        const cf_data *d = obj;
        return plist_new_data((const char *)d->bytes, d->length);
    }
    case CF_ARRAY: {
        const cf_array *a = obj;
        node = plist_new_array();
        for (i = 0; i < a->count; i++) {
            plist_t item = to_plist(a->items[i]);
            if (!item) {
                plist_free(node);
                return NULL;
            }
            plist_array_append_item(node, item);
        }
        return node;
    }
    case CF_DICTIONARY: {
        const cf_dictionary *d = obj;
        node = plist_new_dict();
        for (i = 0; i < d->count; i++) {
            plist_t item = CFGetTypeID(d->keys[i]) == CF_STRING ? to_plist(d->values[i]) : NULL;
            if (!item) {
                plist_free(node);
                return NULL;
            }
            text = cf_string_to_utf8(d->keys[i]);
            plist_dict_set_item(node, text, item);
            free(text);
        }
        return node;
    }
    }
    return NULL;
}

/* Integers that fit in 32 bits come back as SInt32 numbers, larger ones as SInt64. */
void *from_plist(plist_t node)
{
    char *text = NULL;
    void *obj = NULL;
    uint32_t i, count;
    switch (plist_get_node_type(node)) {
    case PLIST_BOOLEAN: {
        uint8_t b = 0;
        plist_get_bool_val(node, &b);
        return b ? &cf_true : &cf_false;
    }
    case PLIST_UINT: {
        uint64_t u = 0;
        int64_t v;
        int32_t small;
        plist_get_uint_val(node, &u);
        v = (int64_t)u;
        small = (int32_t)v;
        return small == v ? CFNumberCreate(NULL, kCFNumberSInt32Type, &small) : CFNumberCreate(NULL, kCFNumberSInt64Type, &v);
    }
    case PLIST_REAL: {
        double d = 0;
        plist_get_real_val(node, &d);
        return CFNumberCreate(NULL, kCFNumberFloat64Type, &d);
    }
    case PLIST_STRING:
    case PLIST_KEY:
        if (plist_get_node_type(node) == PLIST_STRING)
            plist_get_string_val(node, &text);
        else
            plist_get_key_val(node, &text);
        obj = text ? cf_string_from_utf8(text, strlen(text)) : NULL;
        free(text);
        return obj;
    case PLIST_DATE: {
        int32_t sec = 0, usec = 0;
        plist_get_date_val(node, &sec, &usec);
        return CFDateCreate(NULL, sec + usec / 1e6);
    }
    case PLIST_DATA: {
        uint64_t length = 0;
        plist_get_data_val(node, &text, &length);
        obj = cf_alloc(CF_DATA, sizeof(cf_data));
        cf_data_append(obj, text, length);
        free(text);
        return obj;
    }
    case PLIST_ARRAY:
        obj = CFArrayCreateMutable(NULL, 0, NULL);
        count = plist_array_get_size(node);
        for (i = 0; i < count; i++) {
            void *item = from_plist(plist_array_get_item(node, i));
            if (!item) {
                CFRelease(obj);
                return NULL;
            }
            CFArrayAppendValue(obj, item);
            CFRelease(item);
        }
        return obj;
    case PLIST_DICT: {
        plist_dict_iter it = NULL;
        plist_t value = NULL;
        obj = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
        plist_dict_new_iter(node, &it);
        for (;;) {
            void *key, *item;
            text = NULL;
            plist_dict_next_item(node, it, &text, &value);
            if (!text)
                break;
            key = cf_string_from_utf8(text, strlen(text));
            free(text);
            item = from_plist(value);
            if (key && item)
                CFDictionaryAddValue(obj, key, item);
            CFRelease(key);
            CFRelease(item);
            if (!key || !item) {
                CFRelease(obj);
                obj = NULL;
                break;
            }
        }
        free(it);
        return obj;
    }
    default:
        return NULL;
    }
}

/* Parses XML or binary property list data; the mutability option changes nothing here. */
CF_EXPORT void *CFPropertyListCreateFromXMLData(const void *allocator, const void *data, int mutabilityOption,
                                                void **errorString)
{
    const cf_data *d = data;
    plist_t root = NULL;
    void *obj;
    if (errorString)
        *errorString = NULL;
    if (!d || CFGetTypeID(d) != CF_DATA || d->length == 0 || d->length > UINT32_MAX) {
        set_error(errorString, "no property list data");
        return NULL;
    }
    const char *bytes = (const char *)d->bytes;
    uint32_t length = (uint32_t)d->length;
    /* XML text may start with a UTF-8 byte order mark, which libplist does not skip. */
    if (length > 3 && memcmp(bytes, "\xEF\xBB\xBF", 3) == 0) {
        bytes += 3;
        length -= 3;
    }
    plist_from_memory(bytes, length, &root);
    if (!root) {
        set_error(errorString, "the data is no XML or binary property list");
        return NULL;
    }
    obj = from_plist(root);
    plist_free(root);
    if (!obj)
        set_error(errorString, "the property list holds a value that cannot be read");
    return obj;
}

CF_EXPORT void *CFWriteStreamCreateWithAllocatedBuffers(const void *allocator, const void *bufferAllocator)
{
    cf_writestream *s = cf_alloc(CF_WRITESTREAM, sizeof(cf_writestream));
    if (s)
        s->written = CFDataCreateMutable(NULL, 0);
    return s;
}

CF_EXPORT int CFWriteStreamOpen(void *stream)
{
    cf_writestream *s = stream;
    if (!s || CFGetTypeID(s) != CF_WRITESTREAM)
        return 0;
    s->open = 1;
    return 1;
}

CF_EXPORT int CFWriteStreamClose(void *stream)
{
    cf_writestream *s = stream;
    if (!s || CFGetTypeID(s) != CF_WRITESTREAM)
        return 0;
    s->open = 0;
    return 1;
}

/* Appends the property list to an open stream; returns the number of bytes written, 0 on failure. */
CF_EXPORT int CFPropertyListWriteToStream(const void *propertyList, void *stream, int format, void **errorString)
{
    cf_writestream *s = stream;
    plist_t node;
    char *out = NULL;
    uint32_t length = 0;
    if (errorString)
        *errorString = NULL;
    if (!s || CFGetTypeID(s) != CF_WRITESTREAM || !s->open) {
        set_error(errorString, "the stream is not open");
        return 0;
    }
    if (format != kCFPropertyListXMLFormat_v1_0 && format != kCFPropertyListBinaryFormat_v1_0) {
        set_error(errorString, "only the XML and binary formats are written");
        return 0;
    }
    node = to_plist(propertyList);
    if (!node) {
        set_error(errorString, "the object is no property list");
        return 0;
    }
    if (format == kCFPropertyListXMLFormat_v1_0)
        plist_to_xml(node, &out, &length);
    else
        plist_to_bin(node, &out, &length);
    plist_free(node);
    if (!out)
        return 0;
    cf_data_append(s->written, out, length);
    if (format == kCFPropertyListXMLFormat_v1_0)
        plist_to_xml_free(out);
    else
        plist_to_bin_free(out);
    return (int)length;
}

/* The one property of a memory stream, the data written so far, as a new CFData. Its key's name
 * is a hidden string to the callers, so they pass NULL: NULL asks for the same property. */
CF_EXPORT void *CFWriteStreamCopyProperty(const void *stream, const void *propertyName)
{
    const cf_writestream *s = stream;
    const cf_string *key = propertyName, *want = data_written_key();
    if (!s || CFGetTypeID(s) != CF_WRITESTREAM)
        return NULL;
    if (key && (CFGetTypeID(key) != CF_STRING || key->length != want->length ||
                memcmp(key->chars, want->chars, want->length * sizeof(uint16_t)) != 0))
        return NULL;
    return CFDataCreate(NULL, s->written->bytes, (int)s->written->length);
}
