/*
 * Stand-in for NXEmailTagCodec.dll, the codec BellaLix uses for the NXOpt e-mail tag
 * (ItemExtendedPropertyUtilities.EncodeEmailTag / DecodeEmailTag). The tag struct
 * (ItemExtProperty.InternalItemExtProperty, Pack = 2) becomes one line of JSON, stored as the
 * extended property's UTF-8 bytes:
 *   {"ProductCode":5,"Version":[1,2,3],"LastModified":133000000000000000,"HiddenContentRemoved":false}
 * Version is [Major,Minor,Tiny]; LastModified is the item's last-modified time as a UTC file time.
 * The keys come in this order; white space between tokens is allowed.
 */
#include <inttypes.h>
#include <stdio.h>
#include <string.h>

typedef struct
{
    int32_t major, minor, tiny;
} version_data;

#pragma pack(push, 2)
typedef struct
{
    int32_t product_code;
    version_data version;
    int64_t last_opt;
    int32_t hidden_content_removed; /* C# bool, marshalled as a 4-byte BOOL */
} email_tag;
#pragma pack(pop)

_Static_assert(sizeof(email_tag) == 28, "layout of InternalItemExtProperty with Pack = 2");

#define TAG_FORMAT "{\"ProductCode\":%" PRId32 ",\"Version\":[%" PRId32 ",%" PRId32 ",%" PRId32 "]," \
    "\"LastModified\":%" PRId64 ",\"HiddenContentRemoved\":%s}"

/* Writes the JSON text (no terminating zero) and returns its length in bytes. With a buffer size
   of 0 it only returns the length needed; a smaller non-zero buffer gets nothing and 0. */
int32_t EncodeEmailTag(email_tag tag, char *out, int32_t size)
{
    char text[160];
    int n = snprintf(text, sizeof text, TAG_FORMAT, tag.product_code, tag.version.major, tag.version.minor,
                     tag.version.tiny, tag.last_opt, tag.hidden_content_removed ? "true" : "false");
    if (n <= 0 || n >= (int)sizeof text)
        return 0;
    if (size == 0)
        return n;
    if (out == NULL || size < n)
        return 0;
    memcpy(out, text, n);
    return n;
}

/* Reads the JSON text of 'size' bytes (not zero-terminated) into the tag. Returns 1 on success;
   on text that is not a tag, returns 0 and leaves the tag all zero. */
int32_t DecodeEmailTag(const char *in, int32_t size, email_tag *tag)
{
    char text[256], flag[6];
    email_tag t;
    int end = -1;
    memset(tag, 0, sizeof *tag);
    if (in == NULL || size <= 0 || size >= (int32_t)sizeof text)
        return 0;
    memcpy(text, in, size);
    text[size] = 0;
    if (memchr(text, 0, size))
        return 0;
    memset(&t, 0, sizeof t);
    if (sscanf(text, " { \"ProductCode\" : %" SCNd32 " , \"Version\" : [ %" SCNd32 " , %" SCNd32 " , %" SCNd32
               " ] , \"LastModified\" : %" SCNd64 " , \"HiddenContentRemoved\" : %5[a-z] } %n",
               &t.product_code, &t.version.major, &t.version.minor, &t.version.tiny, &t.last_opt, flag, &end) != 6
        || end != size)
        return 0;
    if (strcmp(flag, "true") == 0)
        t.hidden_content_removed = 1;
    else if (strcmp(flag, "false") != 0)
        return 0;
    *tag = t;
    return 1;
}
