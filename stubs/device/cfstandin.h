/* Stand-in for Apple's CoreFoundation framework (see cfstandin.c): the object layout shared by
 * cfstandin.c (strings, numbers, booleans, dates, data, arrays, dictionaries, URLs) and
 * cfplist.c (property lists and memory write streams). Signatures follow the DllImports of
 * Device/CoreFoundation.cs: counts and ranges are 32-bit ints, C# bool is a 32-bit int. */
#ifndef CFSTANDIN_H
#define CFSTANDIN_H

#include <stddef.h>
#include <stdint.h>

#define CF_EXPORT __attribute__((visibility("default")))

enum cf_type {
    CF_STRING = 1, CF_NUMBER, CF_BOOLEAN, CF_DATE, CF_DATA, CF_ARRAY, CF_DICTIONARY, CF_URL, CF_WRITESTREAM
};

/* CFNumberType values as Device/CoreFoundation.cs numbers them. */
enum cf_number_type {
    kCFNumberSInt8Type = 1, kCFNumberSInt16Type, kCFNumberSInt32Type, kCFNumberSInt64Type,
    kCFNumberFloat32Type, kCFNumberFloat64Type, kCFNumberCharType, kCFNumberShortType,
    kCFNumberIntType, kCFNumberLongType, kCFNumberLongLongType, kCFNumberFloatType,
    kCFNumberDoubleType, kCFNumberCFIndexType, kCFNumberNSIntegerType, kCFNumberCGFloatType
};

#define kCFStringEncodingUTF8 0x08000100u

typedef struct { long location; long length; } CFRange; /* CFIndex fields */

/* refs < 0 marks an object that is never freed (booleans, constant strings). */
typedef struct { uint32_t type; int32_t refs; } cf_obj;
typedef struct { cf_obj h; uint16_t *chars; int length; } cf_string;
typedef struct { cf_obj h; int type; int64_t i; double d; } cf_number; /* type: a canonical kind */
typedef struct { cf_obj h; int value; } cf_boolean;
typedef struct { cf_obj h; double at; } cf_date; /* seconds since 2001-01-01 00:00 UTC */
typedef struct { cf_obj h; uint8_t *bytes; size_t length, capacity; } cf_data;
typedef struct { cf_obj h; const void **items; int count, capacity; } cf_array;
typedef struct { cf_obj h; const void **keys, **values; int count, capacity; } cf_dictionary;
typedef struct { cf_obj h; cf_string *string; const void *base; } cf_url;
typedef struct { cf_obj h; int open; cf_data *written; } cf_writestream;

void *cf_alloc(uint32_t type, size_t size);
cf_string *cf_string_from_utf8(const char *utf8, size_t length);
char *cf_string_to_utf8(const cf_string *s); /* malloc'd, NUL-terminated */
cf_string *cf_string_from_ascii(const char *text);
void cf_data_append(cf_data *d, const void *bytes, size_t length);
int cf_is_float(const cf_number *n);
/* cfplist.c: CF object <-> libplist node (plist_t); NULL for what the other side cannot hold. */
void *to_plist(const void *obj);
void *from_plist(void *node);

CF_EXPORT void *CFRetain(const void *obj);
CF_EXPORT void *CFRelease(const void *obj);
CF_EXPORT uint32_t CFGetTypeID(const void *obj);
CF_EXPORT void *CFDataCreateMutable(const void *allocator, uint32_t capacity);
CF_EXPORT void *CFDataCreate(const void *allocator, const uint8_t *bytes, int length);
CF_EXPORT void *CFArrayCreateMutable(const void *allocator, int capacity, const void *callbacks);
CF_EXPORT void *CFArrayAppendValue(void *array, const void *value);
CF_EXPORT void *CFDictionaryCreateMutable(const void *allocator, int capacity, const void *keyCallbacks,
                                          const void *valueCallbacks);
CF_EXPORT void *CFDictionaryAddValue(void *dict, const void *key, const void *value);
CF_EXPORT void *CFNumberCreate(const void *allocator, int type, const void *valuePtr);
CF_EXPORT void *CFDateCreate(const void *allocator, double at);

extern cf_boolean cf_true, cf_false;

#endif
