/*
 * Stand-in for the Windows PC/SC service (winscard.dll) and the CIR smart-card readers behind it.
 *
 * Built to libwinscard.so, it is what Mono loads for the program's DllImport("winscard.dll") on a
 * machine with neither. It exports the functions PCSC/WinSCardHelper imports, with the Windows
 * signatures its declarations assume (32-bit LONG and DWORD, pointer-sized handles).
 *
 * The readers come from the text file named by WINSCARD_STUB_READERS, read again at each listing,
 * one reader a line:
 *     app-mode name|DFU-mode name|firmware version|serial number|CIR415 boot loader version|flags
 * with the flags "noescape" (every escape command fails), "vanish" (after a mode switch the
 * reader is listed under neither name) and "dfu" (until its first mode switch the reader is in DFU
 * mode, as one left there by an interrupted update). Each reader answers the escape commands of
 * the firmware update (mode switches, AES authentication, upload, verify) from the calls it gets;
 * its mode, uploaded lines and new firmware version are kept in memory for the life of the
 * process.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

typedef int32_t LONG;
typedef uint32_t DWORD;

#define SCARD_S_SUCCESS              0
#define ERROR_INVALID_FUNCTION       1
#define SCARD_E_INVALID_HANDLE       ((LONG)0x80100003)
#define SCARD_E_INVALID_PARAMETER    ((LONG)0x80100004)
#define SCARD_E_INSUFFICIENT_BUFFER  ((LONG)0x80100008)
#define SCARD_E_UNKNOWN_READER       ((LONG)0x80100009)
#define SCARD_E_NO_READERS_AVAILABLE ((LONG)0x8010002E)

#define IOCTL_CCID_ESCAPE 0x3136B0
#define MAX_READERS 32
#define MAX_CONTEXTS 64
#define FIELD_LEN 128

/* Both keys are the ones FirmwareUpdater holds (_readerAESKey, _pcAESKey). */
static const uint8_t reader_aes_key[16] = { 0 };
static const uint8_t pc_aes_key[16] = { 0 };

struct reader {
    char app_name[FIELD_LEN];
    char dfu_name[FIELD_LEN];
    char version[FIELD_LEN];
    char serial[FIELD_LEN];
    char boot_loader[FIELD_LEN];
    int no_escape;
    int vanish;
    int present;            /* in the readers file at the last listing */
    int in_dfu;
    int switched;           /* has changed mode at least once */
    char new_version[FIELD_LEN];
    uint8_t challenge[16];
    int has_challenge;
    uint8_t random[16];
    int has_random;
    int authenticated;
    uint8_t *lines;         /* the uploaded lines */
    size_t lines_len;
};

static struct reader readers[MAX_READERS];
static int reader_count;
static int context_open[MAX_CONTEXTS];

static void copy_field(char *dest, const char *src, size_t len)
{
    if (len >= FIELD_LEN)
        len = FIELD_LEN - 1;
    memcpy(dest, src, len);
    dest[len] = '\0';
}

static struct reader *find_or_add(const char *app_name)
{
    for (int i = 0; i < reader_count; ++i)
        if (strcmp(readers[i].app_name, app_name) == 0)
            return &readers[i];
    if (reader_count == MAX_READERS)
        return NULL;
    struct reader *r = &readers[reader_count++];
    memset(r, 0, sizeof(*r));
    copy_field(r->app_name, app_name, strlen(app_name));
    return r;
}

/* Reads the readers file again, so that editing it plugs or unplugs readers. */
static void load_readers(void)
{
    for (int i = 0; i < reader_count; ++i)
        readers[i].present = 0;

    const char *path = getenv("WINSCARD_STUB_READERS");
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file)
        return;

    char line[1024];
    while (fgets(line, sizeof(line), file)) {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0' || line[0] == '#')
            continue;

        char fields[6][FIELD_LEN] = { { 0 } };
        const char *start = line;
        for (int f = 0; f < 6 && start; ++f) {
            const char *bar = strchr(start, '|');
            copy_field(fields[f], start, bar ? (size_t)(bar - start) : strlen(start));
            start = bar ? bar + 1 : NULL;
        }

        struct reader *r = find_or_add(fields[0]);
        if (!r)
            break;
        strcpy(r->dfu_name, fields[1]);
        strcpy(r->version, fields[2]);
        strcpy(r->serial, fields[3]);
        strcpy(r->boot_loader, fields[4]);
        r->no_escape = strstr(fields[5], "noescape") != NULL;
        r->vanish = strstr(fields[5], "vanish") != NULL;
        if (!r->switched)
            r->in_dfu = strstr(fields[5], "dfu") != NULL;
        r->present = 1;
    }
    fclose(file);
}

/* The name the reader is listed under now, or NULL when it is not listed. */
static const char *listed_name(const struct reader *r)
{
    const char *name = r->in_dfu ? r->dfu_name : r->app_name;
    if (!r->present || (r->vanish && r->switched) || name[0] == '\0')
        return NULL;
    return name;
}

static int valid_context(intptr_t context)
{
    return context > 0 && context < MAX_CONTEXTS && context_open[context];
}

static struct reader *reader_of_card(intptr_t card)
{
    if (card < 1 || card > reader_count || !listed_name(&readers[card - 1]))
        return NULL;
    return &readers[card - 1];
}

LONG SCardEstablishContext(DWORD scope, int32_t reserved1, int32_t reserved2, intptr_t *context)
{
    (void)scope; (void)reserved1; (void)reserved2;
    for (int i = 1; i < MAX_CONTEXTS; ++i) {
        if (!context_open[i]) {
            context_open[i] = 1;
            *context = i;
            return SCARD_S_SUCCESS;
        }
    }
    return SCARD_E_INVALID_PARAMETER;
}

LONG SCardReleaseContext(intptr_t context)
{
    if (!valid_context(context))
        return SCARD_E_INVALID_HANDLE;
    context_open[context] = 0;
    return SCARD_S_SUCCESS;
}

/* A zero size asks for the size; a buffer of that size is then filled with the names. */
LONG SCardListReaders(intptr_t context, const char *groups, char *names, DWORD *size)
{
    (void)groups;
    if (!valid_context(context) || !size)
        return SCARD_E_INVALID_HANDLE;

    load_readers();
    DWORD needed = 1;
    for (int i = 0; i < reader_count; ++i)
        if (listed_name(&readers[i]))
            needed += strlen(listed_name(&readers[i])) + 1;
    if (needed == 1)
        return SCARD_E_NO_READERS_AVAILABLE;

    if (!names || *size == 0) {
        *size = needed;
        return SCARD_S_SUCCESS;
    }
    if (*size < needed) {
        *size = needed;
        return SCARD_E_INSUFFICIENT_BUFFER;
    }

    char *out = names;
    for (int i = 0; i < reader_count; ++i) {
        const char *name = listed_name(&readers[i]);
        if (name) {
            strcpy(out, name);
            out += strlen(name) + 1;
        }
    }
    *out = '\0';
    *size = needed;
    return SCARD_S_SUCCESS;
}

LONG SCardConnect(intptr_t context, const char *name, DWORD share_mode, DWORD protocols,
                  intptr_t *card, DWORD *active_protocol)
{
    (void)share_mode;
    *card = 0;
    *active_protocol = 0;
    if (!valid_context(context))
        return SCARD_E_INVALID_HANDLE;

    load_readers();
    for (int i = 0; i < reader_count; ++i) {
        const char *listed = listed_name(&readers[i]);
        if (listed && name && strcmp(listed, name) == 0) {
            *card = i + 1;
            *active_protocol = protocols;
            return SCARD_S_SUCCESS;
        }
    }
    return SCARD_E_UNKNOWN_READER;
}

LONG SCardDisconnect(intptr_t card, DWORD disposition)
{
    (void)disposition;
    return (card >= 1 && card <= reader_count) ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

static void aes_encrypt(const uint8_t key[16], const uint8_t in[16], uint8_t out[16])
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int len = 0;
    EVP_EncryptInit_ex(ctx, EVP_aes_128_ecb(), NULL, key, NULL);
    EVP_CIPHER_CTX_set_padding(ctx, 0);
    EVP_EncryptUpdate(ctx, out, &len, in, 16);
    EVP_CIPHER_CTX_free(ctx);
}

static void append(uint8_t **buffer, size_t *length, const uint8_t *bytes, size_t count)
{
    *buffer = realloc(*buffer, *length + count);
    memcpy(*buffer + *length, bytes, count);
    *length += count;
}

/* Keeps each uploaded line as its length byte followed by its bytes. */
static void store_line(struct reader *r, const uint8_t *line, size_t length)
{
    uint8_t length_byte = (uint8_t)length;
    append(&r->lines, &r->lines_len, &length_byte, 1);
    append(&r->lines, &r->lines_len, line, length);
}

static int line_uploaded(const struct reader *r, const uint8_t *line, size_t length)
{
    for (size_t at = 0; at < r->lines_len; at += 1 + r->lines[at])
        if (r->lines[at] == length && memcmp(r->lines + at + 1, line, length) == 0)
            return 1;
    return 0;
}

/* The "<model>_NNNN" version found in the uploaded bytes; the old one where none is found. */
static void take_uploaded_version(struct reader *r)
{
    const char *current = r->new_version[0] ? r->new_version : r->version;
    size_t model_len = strcspn(current, "_");
    char found[FIELD_LEN] = "";

    for (size_t at = 0; model_len > 0 && at + model_len + 5 <= r->lines_len; ++at) {
        const uint8_t *p = r->lines + at;
        if (memcmp(p, current, model_len) == 0 && p[model_len] == '_' &&
            isdigit(p[model_len + 1]) && isdigit(p[model_len + 2]) &&
            isdigit(p[model_len + 3]) && isdigit(p[model_len + 4])) {
            copy_field(found, (const char *)p, model_len + 5);
        }
    }
    if (found[0])
        strcpy(r->new_version, found);
}

static size_t reply(uint8_t *out, const void *data, size_t length, uint8_t sw1, uint8_t sw2)
{
    if (length)
        memcpy(out, data, length);
    out[length] = sw1;
    out[length + 1] = sw2;
    return length + 2;
}

static size_t reply_text(uint8_t *out, const char *text)
{
    return reply(out, text, strlen(text), 0x90, 0x00);
}

static int starts(const uint8_t *in, size_t in_len, const uint8_t *header, size_t header_len)
{
    return in_len >= header_len && memcmp(in, header, header_len) == 0;
}

/* Answers one escape command into out, which has room for any reply; returns the reply length. */
static size_t escape(struct reader *r, const uint8_t *in, size_t in_len, uint8_t *out)
{
    static const uint8_t get_version[] = { 0xFF, 0x00, 0x01, 0x00, 0x00 };
    static const uint8_t get_serial[] = { 0xFF, 0x00, 0x02, 0x00, 0x00 };
    static const uint8_t get_boot_loader[] = { 0xFF, 0x00, 0xA1, 0x00, 0x00 };
    static const uint8_t to_dfu[] = { 0xFF, 0x00, 0xA0, 0x00, 0x00 };
    static const uint8_t set_challenge[] = { 0xFF, 0x88, 0x02, 0x00, 0x10 };
    static const uint8_t get_answer[] = { 0xFF, 0x20, 0x00, 0x00, 0x10 };
    static const uint8_t get_random[] = { 0xFF, 0x84, 0x02, 0x00, 0x10 };
    static const uint8_t check_random[] = { 0xFF, 0x82, 0x02, 0x00, 0x10 };
    static const uint8_t upload[] = { 0xFF, 0xD4, 0x00, 0x00 };
    static const uint8_t verify[] = { 0xFF, 0x21, 0x00, 0x00 };
    static const uint8_t to_app[] = { 0xFF, 0x86, 0x00, 0x00, 0x01, 0x01 };
    uint8_t block[16];

    if (in_len == 5 && starts(in, in_len, get_version, 5))
        return reply_text(out, r->new_version[0] ? r->new_version : r->version);
    if (in_len == 5 && starts(in, in_len, get_serial, 5))
        return reply_text(out, r->serial);
    if (in_len == 5 && starts(in, in_len, get_boot_loader, 5))
        return reply_text(out, r->boot_loader);

    if (!r->in_dfu) {
        if (in_len == 5 && starts(in, in_len, to_dfu, 5)) {
            r->in_dfu = 1;
            r->switched = 1;
            r->has_challenge = r->has_random = r->authenticated = 0;
            free(r->lines);
            r->lines = NULL;
            r->lines_len = 0;
        }
        /* In app mode every other command, the configuration ones among them, is accepted. */
        return reply(out, NULL, 0, 0x90, 0x00);
    }

    if (in_len == 21 && starts(in, in_len, set_challenge, 5)) {
        memcpy(r->challenge, in + 5, 16);
        r->has_challenge = 1;
        return reply(out, NULL, 0, 0x90, 0x00);
    }
    if (in_len == 5 && starts(in, in_len, get_answer, 5)) {
        if (!r->has_challenge)
            return reply(out, NULL, 0, 0x69, 0x85);
        aes_encrypt(reader_aes_key, r->challenge, block);
        return reply(out, block, 16, 0x90, 0x00);
    }
    if (in_len == 5 && starts(in, in_len, get_random, 5)) {
        RAND_bytes(r->random, 16);
        r->has_random = 1;
        return reply(out, r->random, 16, 0x90, 0x00);
    }
    if (in_len == 21 && starts(in, in_len, check_random, 5)) {
        if (r->has_random)
            aes_encrypt(pc_aes_key, r->random, block);
        r->authenticated = r->has_random && memcmp(block, in + 5, 16) == 0;
        return reply(out, NULL, 0, r->authenticated ? 0x90 : 0x69, r->authenticated ? 0x00 : 0x82);
    }
    if (in_len >= 5 && starts(in, in_len, upload, 4) && in[4] == in_len - 5) {
        if (!r->authenticated)
            return reply(out, NULL, 0, 0x69, 0x82);
        store_line(r, in + 5, in_len - 5);
        return reply(out, NULL, 0, 0x90, 0x00);
    }
    if (in_len >= 5 && starts(in, in_len, verify, 4) && in[4] == in_len - 5) {
        if (!line_uploaded(r, in + 5, in_len - 5))
            return reply(out, NULL, 0, 0x6A, 0x80);
        return reply(out, NULL, 0, 0x90, 0x00);
    }
    if (in_len == 6 && starts(in, in_len, to_app, 6)) {
        take_uploaded_version(r);
        r->in_dfu = 0;
        r->switched = 1;
        return reply(out, NULL, 0, 0x90, 0x00);
    }
    return reply(out, NULL, 0, 0x6D, 0x00);
}

LONG SCardControl(intptr_t card, DWORD control_code, const uint8_t *in, DWORD in_len,
                  uint8_t *out, DWORD out_len, DWORD *returned)
{
    uint8_t answer[FIELD_LEN + 2];
    struct reader *r = reader_of_card(card);

    *returned = 0;
    if (!r)
        return SCARD_E_INVALID_HANDLE;
    if (control_code != IOCTL_CCID_ESCAPE || r->no_escape)
        return ERROR_INVALID_FUNCTION;

    size_t length = escape(r, in, in_len, answer);
    if (length > out_len)
        return SCARD_E_INSUFFICIENT_BUFFER;
    memcpy(out, answer, length);
    *returned = (DWORD)length;
    return SCARD_S_SUCCESS;
}
