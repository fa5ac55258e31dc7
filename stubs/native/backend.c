/*
 * Stand-in for the vendor's native backend library (NvBackendAPI32.dll), which drives the GPU and
 * its driver. It exports every function in NativeMethodSignature.SignatureCollection and answers
 * from tab-separated data files in the folder named by NVBACKEND_DATA (the current folder when
 * unset), read afresh on each call:
 *   hardware.tsv      GPU id (-1 for the system) <TAB> attribute name <TAB> value
 *   applications.tsv  application id <TAB> OPS status (0 not available, 1 not ready, 2 ready) <TAB> manifest folder
 *   updates.tsv       one available update a line
 * The analytics it is sent are appended to analytics.log in the same folder.
 * Strings cross the boundary as UTF-16; the ones it hands out stay valid until its next call.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { RETURN_CODE_OK = 0, RETURN_CODE_ERR = 1 };
enum { STATUS_UPDATE_AVAILABLE = 12, STATUS_NO_UPDATE_AVAILABLE = 13 };
enum { VOPS_NOT_AVAILABLE = 0 };

typedef uint16_t u16;

typedef struct { int32_t id; u16 *name; u16 *value; } gpu_attribute;
typedef struct { int32_t id; int32_t total_clicks; const u16 *clicked_url; } click_info;
#pragma pack(push, 1)
typedef struct { int32_t id; int32_t total_seconds; int32_t total_count; } presentation_info;
#pragma pack(pop)

typedef struct { char *field[3]; int count; } row;

static const char *data_path(const char *file)
{
    static char path[4096];
    const char *dir = getenv("NVBACKEND_DATA");
    snprintf(path, sizeof path, "%s/%s", dir != NULL && *dir ? dir : ".", file);
    return path;
}

/* Reads a data file's non-empty lines, each split at tabs; -1 when the file cannot be opened. */
static int read_rows(const char *file, row **rows)
{
    FILE *fp = fopen(data_path(file), "r");
    char line[4096];
    int count = 0, capacity = 0;
    *rows = NULL;
    if (fp == NULL)
        return -1;
    while (fgets(line, sizeof line, fp) != NULL) {
        line[strcspn(line, "\r\n")] = 0;
        if (*line == 0)
            continue;
        if (count == capacity)
            *rows = realloc(*rows, (capacity = capacity ? capacity * 2 : 8) * sizeof(row));
        row *r = &(*rows)[count++];
        r->count = 0;
        for (char *field = strdup(line); field != NULL && r->count < 3;) {
            r->field[r->count++] = field;
            field = strchr(field, '\t');
            if (field != NULL)
                *field++ = 0;
        }
    }
    fclose(fp);
    return count;
}

static void free_rows(row *rows, int count)
{
    for (int i = 0; i < count; i++)
        free(rows[i].field[0]);
    free(rows);
}

static u16 *to_utf16(const char *text)
{
    u16 *wide = malloc((strlen(text) + 1) * sizeof(u16));
    size_t n = 0;
    for (const unsigned char *p = (const unsigned char *)text; *p;) {
        unsigned c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) {
            c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F);
            p += 2;
        } else if (c >= 0xC0 && p[0]) {
            c = ((c & 0x1F) << 6) | (p[0] & 0x3F);
            p += 1;
        }
        wide[n++] = (u16)c;
    }
    wide[n] = 0;
    return wide;
}

static char *to_utf8(const u16 *wide)
{
    size_t length = 0;
    while (wide != NULL && wide[length])
        length++;
    char *text = malloc(length * 3 + 1), *out = text;
    for (size_t i = 0; i < length; i++) {
        unsigned c = wide[i];
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return text;
}

/* The one string handed out at a time. */
static u16 *handed_string;

static u16 *hand_out(char *text)
{
    free(handed_string);
    handed_string = to_utf16(text);
    free(text);
    return handed_string;
}

static gpu_attribute *attributes;
static int attribute_count;

int GetHardwareInformation(gpu_attribute **list, int32_t *count)
{
    row *rows;
    int n = read_rows("hardware.tsv", &rows);
    for (int i = 0; i < attribute_count; i++) {
        free(attributes[i].name);
        free(attributes[i].value);
    }
    free(attributes);
    attributes = NULL;
    attribute_count = 0;
    *list = NULL;
    *count = 0;
    if (n < 0)
        return RETURN_CODE_ERR;
    attributes = calloc(n + 1, sizeof(gpu_attribute));
    for (int i = 0; i < n; i++) {
        if (rows[i].count < 3)
            continue;
        gpu_attribute *a = &attributes[attribute_count++];
        a->id = atoi(rows[i].field[0]);
        a->name = to_utf16(rows[i].field[1]);
        a->value = to_utf16(rows[i].field[2]);
    }
    free_rows(rows, n);
    *list = attributes;
    *count = attribute_count;
    return RETURN_CODE_OK;
}

/* The applications found by the last scan, and the updates found by the last check. */
static char *scanned_applications;
static char *known_updates;

/* Joins a column of a data file's rows with new lines; NULL when the file cannot be read. */
static char *read_column(const char *file, int column)
{
    row *rows;
    int n = read_rows(file, &rows);
    if (n < 0)
        return NULL;
    size_t size = 1;
    for (int i = 0; i < n; i++)
        size += rows[i].count > column ? strlen(rows[i].field[column]) + 1 : 0;
    char *text = calloc(size, 1);
    for (int i = 0; i < n; i++) {
        if (rows[i].count <= column)
            continue;
        if (*text)
            strcat(text, "\n");
        strcat(text, rows[i].field[column]);
    }
    free_rows(rows, n);
    return text;
}

int VOPS_ScanApplications(void)
{
    char *found = read_column("applications.tsv", 0);
    free(scanned_applications);
    scanned_applications = found != NULL ? found : strdup("");
    return RETURN_CODE_OK;
}

int VOPS_GetScannedApplicationList(const u16 **list)
{
    *list = hand_out(strdup(scanned_applications != NULL ? scanned_applications : ""));
    return RETURN_CODE_OK;
}

int CheckUpdatesNow(int32_t scan_applications, int32_t *status)
{
    if (scan_applications)
        VOPS_ScanApplications();
    char *found = read_column("updates.tsv", 0);
    if (found == NULL)
        return RETURN_CODE_ERR;
    free(known_updates);
    known_updates = found;
    *status = *known_updates ? STATUS_UPDATE_AVAILABLE : STATUS_NO_UPDATE_AVAILABLE;
    return RETURN_CODE_OK;
}

int GetAvailableUpdates(const u16 **list)
{
    *list = hand_out(strdup(known_updates != NULL ? known_updates : ""));
    return RETURN_CODE_OK;
}

/* Finds an application's row and hands its field out through found; RETURN_CODE_ERR when absent. */
static int find_application(const u16 *application, int column, char **found)
{
    row *rows;
    int n = read_rows("applications.tsv", &rows);
    char *wanted = to_utf8(application);
    *found = NULL;
    for (int i = 0; i < n && *found == NULL; i++)
        if (rows[i].count > column && strcmp(rows[i].field[0], wanted) == 0)
            *found = strdup(rows[i].field[column]);
    free(wanted);
    if (n > 0)
        free_rows(rows, n);
    return *found != NULL ? RETURN_CODE_OK : RETURN_CODE_ERR;
}

int VOPS_GetStatus(const u16 *application, int32_t *status)
{
    char *found;
    *status = VOPS_NOT_AVAILABLE;
    if (find_application(application, 1, &found) == RETURN_CODE_OK) {
        *status = atoi(found);
        free(found);
    }
    return RETURN_CODE_OK;
}

int VOPS_GetPath(const u16 *application, const u16 **path)
{
    char *found;
    *path = NULL;
    if (find_application(application, 2, &found) != RETURN_CODE_OK)
        return RETURN_CODE_ERR;
    *path = hand_out(found);
    return RETURN_CODE_OK;
}

/* FNV-1a over the text, continuing from hash. */
static uint64_t fnv1a(uint64_t hash, const char *text)
{
    for (; *text; text++)
        hash = (hash ^ (unsigned char)*text) * 0x100000001b3ULL;
    return hash;
}

/* Signs the primary GPU's GpuId attribute together with every part of the payload. */
int GetSignedGpuId(int32_t sign_mode, const u16 *public_key, const u16 *nonce, const u16 *client_version,
                   const u16 *driver_version, const u16 **signed_gpu_id)
{
    row *rows;
    int n = read_rows("hardware.tsv", &rows), primary = -2;
    char *gpu_id = NULL;
    *signed_gpu_id = NULL;
    for (int i = 0; i < n; i++)
        if (rows[i].count == 3 && strcmp(rows[i].field[1], "IsPrimary") == 0 && strcmp(rows[i].field[2], "1") == 0)
            primary = atoi(rows[i].field[0]);
    for (int i = 0; i < n && gpu_id == NULL; i++)
        if (rows[i].count == 3 && atoi(rows[i].field[0]) == primary && strcmp(rows[i].field[1], "GpuId") == 0)
            gpu_id = strdup(rows[i].field[2]);
    if (n > 0)
        free_rows(rows, n);
    if (gpu_id == NULL)
        return RETURN_CODE_ERR;

    const u16 *parts[] = { public_key, nonce, client_version, driver_version };
    char mode[16], *signature = malloc(strlen(gpu_id) + 64);
    snprintf(mode, sizeof mode, "%d", sign_mode);
    uint64_t hash = fnv1a(fnv1a(0xcbf29ce484222325ULL, mode), gpu_id);
    for (int i = 0; i < 4; i++) {
        char *part = to_utf8(parts[i]);
        hash = fnv1a(fnv1a(hash, "|"), part);
        free(part);
    }
    sprintf(signature, "%s:%d:%016llx", gpu_id, sign_mode, (unsigned long long)hash);
    free(gpu_id);
    *signed_gpu_id = hand_out(signature);
    return RETURN_CODE_OK;
}

int SendTargetedContentClickInfo(const click_info *clicks, int32_t count)
{
    FILE *log = fopen(data_path("analytics.log"), "a");
    if (log == NULL)
        return RETURN_CODE_ERR;
    for (int i = 0; i < count; i++) {
        char *url = to_utf8(clicks[i].clicked_url);
        fprintf(log, "click\t%d\t%d\t%s\n", clicks[i].id, clicks[i].total_clicks, url);
        free(url);
    }
    fclose(log);
    return RETURN_CODE_OK;
}

int SendTargetedContentPresentationInfo(const presentation_info *presentations, int32_t count)
{
    FILE *log = fopen(data_path("analytics.log"), "a");
    if (log == NULL)
        return RETURN_CODE_ERR;
    for (int i = 0; i < count; i++)
        fprintf(log, "presentation\t%d\t%d\t%d\n", presentations[i].id, presentations[i].total_seconds, presentations[i].total_count);
    fclose(log);
    return RETURN_CODE_OK;
}
