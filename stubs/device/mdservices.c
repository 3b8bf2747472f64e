/* Stand-in for the phone's services that answer messages (see mdstandin.c) and for MobileDevice's
 * install calls: each service handler runs on a thread of its own at the phone's end of the socket
 * pair, reads the requests the callers frame (a 4-byte big-endian length, then a plist) and answers
 * from the phone's folder, changing it. The folder (with mdstandin.c's notification and
 * AirTrafficHost calls):
 *   apps/User/<bundle id>/, apps/System/<bundle id>/: an installed app: its bundle <Name>.app/ (with
 *     Info.plist), iTunesMetadata.plist when its package had one, Container/ (its data: Documents/,
 *     Library/, tmp/), which house_arrest serves over AFC;
 *   archives/<bundle id>/: an archived app, laid out as under apps/;
 *   screen.png: the phone's screen, which screenshotr answers with;
 *   image_mounter/: the developer images received (<ImageType>.dmg, <ImageType>.signature) and
 *     requests.plist, every request the image mounter read;
 *   notifications.plist: the notifications posted to the phone, in order;
 *   airtraffic/inbox.plist: the messages the phone's sync service has for the host (an array, taken
 *     from the front by ATHostConnectionReadMessage); airtraffic/log.plist: the host's calls.
 * InterfaceOrientation among the values (default 1, portrait) is the screen's orientation. */
#define _GNU_SOURCE
#include "mdstandin.h"

#include <dirent.h>
#include <errno.h>
#include <ftw.h>
#include <plist/plist.h>
#include <pthread.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;
CF_EXPORT void *CFURLGetString(const void *url);

/* The code HandleInstall maps to DeviceTypeNotConform: the package does not support the device. */
#define kAMDDeviceTypeNotConform 0xe8000080

static pthread_mutex_t record_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---- framing: a 4-byte big-endian length, then a binary or XML plist ---- */

static int io_full(int fd, void *buffer, size_t length, int writing)
{
    size_t done = 0;
    ssize_t n;
    while (done < length) {
        n = writing ? send(fd, (char *)buffer + done, length - done, MSG_NOSIGNAL)
                    : recv(fd, (char *)buffer + done, length - done, 0);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            return 0;
        done += (size_t)n;
    }
    return 1;
}

plist_t md_receive(int fd)
{
    uint8_t size[4];
    uint32_t length;
    char *bytes;
    plist_t message = NULL;
    if (!io_full(fd, size, 4, 0))
        return NULL;
    length = (uint32_t)size[0] << 24 | (uint32_t)size[1] << 16 | (uint32_t)size[2] << 8 | size[3];
    bytes = malloc(length ? length : 1);
    if (length && io_full(fd, bytes, length, 0))
        plist_from_memory(bytes, length, &message);
    free(bytes);
    return message;
}

int md_send(int fd, plist_t message)
{
    char *bytes = NULL;
    uint32_t length = 0;
    uint8_t size[4];
    int ok;
    plist_to_bin(message, &bytes, &length);
    size[0] = length >> 24, size[1] = length >> 16, size[2] = length >> 8, size[3] = length;
    ok = bytes && io_full(fd, size, 4, 1) && io_full(fd, bytes, length, 1);
    plist_to_bin_free(bytes);
    return ok;
}

/* Sends the message and frees it. */
static int reply(int fd, plist_t message)
{
    int ok = md_send(fd, message);
    plist_free(message);
    return ok;
}

static plist_t status(const char *name, int percent)
{
    plist_t d = plist_new_dict();
    plist_dict_set_item(d, "Status", plist_new_string(name));
    if (percent >= 0)
        plist_dict_set_item(d, "PercentComplete", plist_new_uint(percent));
    return d;
}

static plist_t error_reply(const char *name, const char *description, uint32_t number)
{
    plist_t d = plist_new_dict();
    plist_dict_set_item(d, "Error", plist_new_string(name));
    plist_dict_set_item(d, "ErrorDescription", plist_new_string(description));
    if (number)
        plist_dict_set_item(d, "ErrorNumber", plist_new_uint((uint64_t)(int64_t)(int32_t)number)); /* negative, as the callers compare */
    return d;
}

/* The string under key (NULL when missing or not a string), malloc'd. */
static char *dict_string(plist_t dict, const char *key)
{
    plist_t node = dict && plist_get_node_type(dict) == PLIST_DICT ? plist_dict_get_item(dict, key) : NULL;
    char *value = NULL;
    if (node && plist_get_node_type(node) == PLIST_STRING)
        plist_get_string_val(node, &value);
    return value;
}

/* ---- files ---- */

static char *join(const char *a, const char *b)
{
    char *path;
    if (asprintf(&path, "%s/%s", a, b) < 0)
        return NULL;
    return path;
}

static int has_parent_segment(const char *path)
{
    return strcmp(path, "..") == 0 || strncmp(path, "../", 3) == 0 || strstr(path, "/../") ||
           (strlen(path) >= 3 && strcmp(path + strlen(path) - 3, "/..") == 0);
}

static void make_folders(const char *path)
{
    char *copy = strdup(path), *p;
    for (p = copy + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(copy, 0755);
            *p = '/';
        }
    mkdir(copy, 0755);
    free(copy);
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    return remove(path);
}

static int remove_tree(const char *path)
{
    return nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
}

static off_t tree_total;
static int add_size(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    if (flag == FTW_F)
        tree_total += st->st_size;
    return 0;
}

static long long tree_size(const char *path)
{
    static pthread_mutex_t size_lock = PTHREAD_MUTEX_INITIALIZER;
    long long total;
    pthread_mutex_lock(&size_lock);
    tree_total = 0;
    nftw(path, add_size, 16, FTW_PHYS);
    total = tree_total;
    pthread_mutex_unlock(&size_lock);
    return total;
}

/* Runs a program (found on PATH) and waits: 1 when it exits with 0. */
static int run(char *const argv[])
{
    pid_t pid;
    int result;
    if (posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ) != 0)
        return 0;
    while (waitpid(pid, &result, 0) < 0 && errno == EINTR)
        ;
    return WIFEXITED(result) && WEXITSTATUS(result) == 0;
}

static void *read_file(const char *path, size_t *length)
{
    FILE *f = fopen(path, "rb");
    char *bytes;
    long size;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    bytes = malloc(size > 0 ? size : 1);
    *length = size > 0 ? fread(bytes, 1, size, f) : 0;
    fclose(f);
    return bytes;
}

/* A plist file (XML or binary) as a node, or NULL. */
void *md_plist_read(const char *path)
{
    size_t length = 0;
    char *bytes = read_file(path, &length);
    plist_t root = NULL;
    if (bytes && length > 0) {
        int bom = length > 3 && memcmp(bytes, "\xEF\xBB\xBF", 3) == 0 ? 3 : 0; /* XML written with a BOM */
        plist_from_memory(bytes + bom, (uint32_t)(length - bom), &root);
    }
    free(bytes);
    return root;
}

/* Writes an XML plist through a new file renamed over the old: 1 when done. */
int md_plist_write(const char *path, void *node)
{
    char *tmp = NULL, *xml = NULL;
    uint32_t length = 0;
    int ok = 0;
    FILE *f;
    plist_to_xml(node, &xml, &length);
    if (xml && asprintf(&tmp, "%s.new", path) > 0 && (f = fopen(tmp, "wb"))) {
        ok = fwrite(xml, 1, length, f) == length;
        ok = fclose(f) == 0 && ok && rename(tmp, path) == 0;
    }
    plist_to_xml_free(xml);
    free(tmp);
    return ok;
}

/* Appends a copy of item to the array in the phone's file (made with its folders if missing). */
void md_record(const md_device *dev, const char *relative, void *item)
{
    char *path = md_phone_path(dev, relative), *folder = strdup(path);
    plist_t list;
    *strrchr(folder, '/') = 0;
    pthread_mutex_lock(&record_lock);
    make_folders(folder);
    list = md_plist_read(path);
    if (!list || plist_get_node_type(list) != PLIST_ARRAY) {
        plist_free(list);
        list = plist_new_array();
    }
    plist_array_append_item(list, plist_copy(item));
    md_plist_write(path, list);
    plist_free(list);
    pthread_mutex_unlock(&record_lock);
    free(path);
    free(folder);
}

/* ---- the app list ---- */

static const char *const app_types[] = { "User", "System" };

/* The folder of an installed app (apps/<type>/<id>), or NULL; *type tells which. */
static char *app_folder(const md_device *dev, const char *list, const char *id, const char **type)
{
    char *relative, *path;
    struct stat st;
    size_t i;
    if (!id || !*id || strchr(id, '/') || id[0] == '.')
        return NULL;
    for (i = 0; i < (strcmp(list, "apps") == 0 ? 2 : 1); i++) {
        if (strcmp(list, "apps") == 0)
            asprintf(&relative, "apps/%s/%s", app_types[i], id);
        else
            asprintf(&relative, "%s/%s", list, id);
        path = md_phone_path(dev, relative);
        free(relative);
        if (stat(path, &st) == 0 && S_ISDIR(st.st_mode)) {
            if (type)
                *type = app_types[i];
            return path;
        }
        free(path);
    }
    return NULL;
}

/* The name of the first *.app folder in folder, malloc'd, or NULL. */
static char *bundle_name(const char *folder)
{
    DIR *d = opendir(folder);
    struct dirent *e;
    char *name = NULL;
    size_t n;
    while (d && !name && (e = readdir(d)))
        if ((n = strlen(e->d_name)) > 4 && strcmp(e->d_name + n - 4, ".app") == 0)
            name = strdup(e->d_name);
    if (d)
        closedir(d);
    return name;
}

/* What Lookup, Browse and LookupArchives tell of an app: its Info.plist, ApplicationType, Path
 * and Container as the phone names them, the disk use of bundle (AppDiskUsage) and data
 * (AppDocumentDiskUsage), and iTunesMetadata (the file's bytes); only the attributes asked for
 * when a list is given. NULL without a bundle. */
static plist_t app_attributes(const char *folder, const char *type, const char *id, plist_t wanted)
{
    char *bundle = bundle_name(folder), *bundle_path, *info_path, *phone, *container, *metadata;
    plist_t info, result;
    size_t length = 0;
    void *bytes;
    uint32_t i;
    if (!bundle)
        return NULL;
    bundle_path = join(folder, bundle);
    info_path = join(bundle_path, "Info.plist");
    info = md_plist_read(info_path);
    if (!info || plist_get_node_type(info) != PLIST_DICT) {
        plist_free(info);
        info = plist_new_dict();
    }
    plist_dict_set_item(info, "CFBundleIdentifier", plist_new_string(id));
    plist_dict_set_item(info, "ApplicationType", plist_new_string(type));
    if (strcmp(type, "System") == 0)
        asprintf(&phone, "/Applications/%s", bundle);
    else
        asprintf(&phone, "/private/var/containers/Bundle/Application/%s/%s", id, bundle);
    plist_dict_set_item(info, "Path", plist_new_string(phone));
    container = join(folder, "Container");
    if (access(container, F_OK) == 0) {
        free(phone);
        asprintf(&phone, "/private/var/mobile/Containers/Data/Application/%s", id);
        plist_dict_set_item(info, "Container", plist_new_string(phone));
        plist_dict_set_item(info, "AppDocumentDiskUsage", plist_new_uint(tree_size(container)));
    }
    plist_dict_set_item(info, "AppDiskUsage", plist_new_uint(tree_size(bundle_path)));
    metadata = join(folder, "iTunesMetadata.plist");
    if ((bytes = read_file(metadata, &length))) {
        plist_dict_set_item(info, "iTunesMetadata", plist_new_data(bytes, length));
        free(bytes);
    }
    result = info;
    if (wanted && plist_get_node_type(wanted) == PLIST_ARRAY) {
        result = plist_new_dict();
        for (i = 0; i < plist_array_get_size(wanted); i++) {
            char *key = NULL;
            plist_t value;
            plist_get_string_val(plist_array_get_item(wanted, i), &key);
            if (key && (value = plist_dict_get_item(info, key)))
                plist_dict_set_item(result, key, plist_copy(value));
            free(key);
        }
        plist_free(info);
    }
    free(bundle);
    free(bundle_path);
    free(info_path);
    free(phone);
    free(container);
    free(metadata);
    return result;
}

/* Every app of a list ("apps": of the types asked for, "Any" or none for both; or "archives"),
 * keyed by bundle id. */
static plist_t app_list(const md_device *dev, const char *list, const char *only, plist_t wanted)
{
    plist_t result = plist_new_dict(), attributes;
    size_t i, count = strcmp(list, "apps") == 0 ? 2 : 1;
    for (i = 0; i < count; i++) {
        char *relative, *folder, *app;
        DIR *d;
        struct dirent *e;
        if (count == 2 && only && strcmp(only, "Any") != 0 && strcmp(only, app_types[i]) != 0)
            continue;
        if (count == 2)
            asprintf(&relative, "apps/%s", app_types[i]);
        else
            relative = strdup(list);
        folder = md_phone_path(dev, relative);
        free(relative);
        d = opendir(folder);
        while (d && (e = readdir(d))) {
            if (e->d_name[0] == '.')
                continue;
            app = join(folder, e->d_name);
            if ((attributes = app_attributes(app, app_types[i], e->d_name, wanted)))
                plist_dict_set_item(result, e->d_name, attributes);
            free(app);
        }
        if (d)
            closedir(d);
        free(folder);
    }
    return result;
}

/* ---- installation_proxy ---- */

static int supports_family(const md_device *dev, plist_t info)
{
    plist_t values = md_values_read(dev), families = plist_dict_get_item(info, "UIDeviceFamily");
    char *product = dict_string(values, "ProductType");
    uint64_t family = product && strncmp(product, "iPad", 4) == 0 ? 2 : 1, f;
    int ok = !families || plist_get_node_type(families) != PLIST_ARRAY;
    uint32_t i;
    for (i = 0; !ok && i < plist_array_get_size(families); i++) {
        plist_t item = plist_array_get_item(families, i);
        f = 0;
        if (plist_get_node_type(item) == PLIST_UINT)
            plist_get_uint_val(item, &f);
        ok = f == family;
    }
    free(product);
    plist_free(values);
    return ok;
}

/* Installs the package at a path of the media folder (an .ipa, a zip with Payload/<Name>.app,
 * the folder such a package was unpacked to, or an .app folder) into apps/User/<its bundle id>,
 * keeping the data of an app it replaces; each step is reported to fd. 0, or the error sent. */
static uint32_t install_package(md_service *svc, int fd, const char *package)
{
    md_device *dev = svc->device;
    char *media = md_phone_path(dev, "media"), *source = NULL, *staging = md_phone_path(dev, "apps/.staging-XXXXXX");
    char *payload = NULL, *bundle = NULL, *bundle_path = NULL, *info_path = NULL, *id = NULL, *target = NULL;
    char *relative = NULL, *old = NULL, *path = NULL;
    plist_t info = NULL;
    uint32_t error = 0;
    struct stat st;
    const char *const data[] = { "Container/Documents", "Container/Library", "Container/tmp" };
    size_t i;
    if (package && !has_parent_segment(package))
        source = join(media, package[0] == '/' ? package + 1 : package);
    path = md_phone_path(dev, "apps");
    make_folders(path);
    if (!source || stat(source, &st) != 0 || !mkdtemp(staging)) {
        error = kAMDNotFoundError;
        reply(fd, error_reply("PackageNotFound", "The package is not on the phone", error));
        goto done;
    }
    reply(fd, status("CreatingStagingDirectory", 5));
    reply(fd, status("ExtractingPackage", 15));
    if (S_ISDIR(st.st_mode)) {
        char *inner = join(source, "Payload");
        int unpacked = access(inner, F_OK) == 0;
        char *from = unpacked ? join(source, ".") : strdup(source);
        char *argv[] = { "cp", "-R", from, staging, NULL };
        payload = unpacked ? join(staging, "Payload") : strdup(staging);
        if (!run(argv))
            error = kAMDUndefinedError;
        free(inner);
        free(from);
    } else {
        payload = join(staging, "Payload");
        char *argv[] = { "unzip", "-qo", source, "-d", staging, NULL };
        if (!run(argv))
            error = kAMDUndefinedError;
    }
    if (!error)
        reply(fd, status("InspectingPackage", 20));
    if (!error && (bundle = bundle_name(payload))) {
        bundle_path = join(payload, bundle);
        info_path = join(bundle_path, "Info.plist");
        info = md_plist_read(info_path);
        id = dict_string(info, "CFBundleIdentifier");
    }
    if (!error && (!id || strchr(id, '/') || id[0] == '.')) {
        error = kAMDUndefinedError;
        reply(fd, error_reply("PackageInspectionFailed", "The package holds no app with a bundle id", error));
        goto done;
    }
    if (error) {
        reply(fd, error_reply("PackageExtractionFailed", "The package could not be unpacked", error));
        goto done;
    }
    reply(fd, status("VerifyingApplication", 40));
    if (!supports_family(dev, info)) {
        error = kAMDDeviceTypeNotConform;
        reply(fd, error_reply("DeviceFamilyNotSupported", "The app does not support this device family", error));
        goto done;
    }
    reply(fd, status("CreatingContainer", 50));
    asprintf(&relative, "apps/User/%s", id);
    target = md_phone_path(dev, relative);
    for (i = 0; i < 3; i++) {
        free(path);
        path = join(target, data[i]);
        make_folders(path);
    }
    reply(fd, status("InstallingApplication", 60));
    if ((old = bundle_name(target))) {
        free(path);
        path = join(target, old);
        remove_tree(path);
    }
    free(path);
    path = join(target, bundle);
    rename(bundle_path, path);
    free(path);
    path = join(staging, "iTunesMetadata.plist");
    free(relative);
    relative = join(target, "iTunesMetadata.plist");
    if (access(path, F_OK) == 0)
        rename(path, relative);
    reply(fd, status("GeneratingApplicationMap", 90));
    remove_tree(source); /* the staged package is used up */
done:
    if (access(staging, F_OK) == 0)
        remove_tree(staging);
    plist_free(info);
    free(media);
    free(source);
    free(staging);
    free(payload);
    free(bundle);
    free(bundle_path);
    free(info_path);
    free(id);
    free(target);
    free(relative);
    free(old);
    free(path);
    return error;
}

/* Uninstall (apps/ to nowhere), Archive (apps/ to archives/), RemoveArchive (archives/ to
 * nowhere) of the app the message names. */
static void move_app(md_service *svc, int fd, plist_t message, const char *command)
{
    char *id = dict_string(message, "ApplicationIdentifier"), *folder, *relative, *target;
    const char *type = NULL;
    int archive = strcmp(command, "Archive") == 0, removing = strcmp(command, "RemoveArchive") == 0;
    folder = app_folder(svc->device, removing ? "archives" : "apps", id, &type);
    if (!folder) {
        reply(fd, error_reply(removing ? "ArchiveNotFound" : "ApplicationNotFound", "No such app", kAMDNotFoundError));
        free(id);
        return;
    }
    reply(fd, status(archive ? "ArchivingApplication" : removing ? "RemovingApplication" : "UninstallingApplication", 50));
    if (archive) {
        asprintf(&relative, "archives/%s", id);
        target = md_phone_path(svc->device, relative);
        make_folders(target);
        remove_tree(target);
        rename(folder, target);
        free(relative);
        free(target);
    } else {
        remove_tree(folder);
    }
    reply(fd, status("Complete", -1));
    free(folder);
    free(id);
}

/* One command per connection: the callers read replies until the phone closes. */
void instproxy_handler(md_service *svc)
{
    plist_t message = md_receive(svc->peer), options, list, result;
    char *command = dict_string(message, "Command"), *type;
    options = message ? plist_dict_get_item(message, "ClientOptions") : NULL;
    type = dict_string(options, "ApplicationType");
    if (!command) {
    } else if (strcmp(command, "LookupArchives") == 0) {
        result = status("Complete", -1);
        plist_dict_set_item(result, "LookupResult", app_list(svc->device, "archives", NULL, NULL));
        reply(svc->peer, result);
    } else if (strcmp(command, "Lookup") == 0 || strcmp(command, "Browse") == 0) {
        /* Lookup's result as LookupApplications reads it: an array, like Browse's CurrentList. */
        plist_dict_iter it = NULL;
        char *key = NULL;
        plist_t value = NULL, array = plist_new_array();
        list = app_list(svc->device, "apps", type, options ? plist_dict_get_item(options, "ReturnAttributes") : NULL);
        plist_dict_new_iter(list, &it);
        for (plist_dict_next_item(list, it, &key, &value); key; plist_dict_next_item(list, it, &key, &value)) {
            plist_array_append_item(array, plist_copy(value));
            free(key);
            key = NULL;
        }
        free(it);
        plist_free(list);
        if (command[0] == 'L') {
            result = status("Complete", -1);
            plist_dict_set_item(result, "LookupResult", array);
        } else {
            result = status("BrowsingApplications", 50);
            plist_dict_set_item(result, "CurrentAmount", plist_new_uint(plist_array_get_size(array)));
            plist_dict_set_item(result, "CurrentList", array);
        }
        reply(svc->peer, result);
        if (command[0] == 'B')
            reply(svc->peer, status("Complete", -1));
    } else if (strcmp(command, "Install") == 0 || strcmp(command, "Upgrade") == 0) {
        char *package = dict_string(message, "PackagePath");
        if (!install_package(svc, svc->peer, package))
            reply(svc->peer, status("Complete", 100));
        free(package);
    } else if (strcmp(command, "Uninstall") == 0 || strcmp(command, "Archive") == 0 ||
               strcmp(command, "RemoveArchive") == 0) {
        move_app(svc, svc->peer, message, command);
    } else {
        reply(svc->peer, error_reply("UnknownCommand", command, 0));
    }
    free(command);
    free(type);
    plist_free(message);
}

/* ---- the install calls of MobileDevice ---- */

typedef void *(*md_progress_callback)(void *dict, void *context);

/* The local path of a file URL (trailing slash dropped), malloc'd. */
static char *url_path(const void *url)
{
    void *string = url ? CFURLGetString(url) : NULL;
    char *text = string ? cf_string_to_utf8(string) : NULL, *p, *q;
    if (!text)
        return NULL;
    p = strncmp(text, "file://", 7) == 0 ? text + 7 : text;
    for (q = text; *p; p++) {
        unsigned int c;
        if (*p == '%' && sscanf(p + 1, "%2x", &c) == 1) {
            *q++ = (char)c;
            p += 2;
        } else {
            *q++ = *p;
        }
    }
    *q = 0;
    if (q - text > 1 && q[-1] == '/')
        q[-1] = 0;
    return text;
}

static void report(md_progress_callback callback, void *context, plist_t message)
{
    void *dict;
    if (callback && (dict = from_plist(message))) {
        callback(dict, context);
        CFRelease(dict);
    }
    plist_free(message);
}

static char *base_name(const char *path)
{
    const char *slash = strrchr(path, '/');
    return strdup(slash ? slash + 1 : path);
}

/* Copies a local package (file or .app folder) to the media folder's PublicStaging, telling the
 * callback {Status: CopyingFile, PercentComplete} as it goes. */
CF_EXPORT int AMDeviceSecureTransferPath(void *unknown, void *device, const void *url, const void *options,
                                         md_progress_callback callback, void *context)
{
    md_device *dev = device;
    char *source = url_path(url), *name, *relative, *target, buffer[65536];
    struct stat st;
    int result = 0;
    if (!dev || !source || stat(source, &st) != 0) {
        free(source);
        return kAMDNotFoundError;
    }
    name = base_name(source);
    relative = md_phone_path(dev, "media/PublicStaging");
    make_folders(relative);
    target = join(relative, name);
    report(callback, context, status("CopyingFile", 0));
    if (S_ISDIR(st.st_mode)) {
        char *argv[] = { "cp", "-R", source, target, NULL };
        remove_tree(target);
        result = run(argv) ? 0 : (int)kAMDUndefinedError;
    } else {
        FILE *in = fopen(source, "rb"), *out = fopen(target, "wb");
        size_t n, done = 0;
        int last = 0;
        while (in && out && (n = fread(buffer, 1, sizeof buffer, in)) > 0) {
            if (fwrite(buffer, 1, n, out) != n)
                break;
            done += n;
            if (st.st_size > 0 && (int)(done * 100 / st.st_size) != last)
                report(callback, context, status("CopyingFile", last = (int)(done * 100 / st.st_size)));
        }
        result = in && out && done == (size_t)st.st_size ? 0 : (int)kAMDUndefinedError;
        if (in)
            fclose(in);
        if (out && fclose(out) != 0)
            result = kAMDUndefinedError;
    }
    if (result == 0)
        report(callback, context, status("Complete", 100));
    free(source);
    free(name);
    free(relative);
    free(target);
    return result;
}

/* Sends message over a service's socket and follows the replies to Complete (0) or an Error (its
 * ErrorNumber, else kAMDUndefinedError), handing each to the callback. */
static int command(int socket, plist_t message, md_progress_callback callback, void *context)
{
    plist_t answer;
    int result = kAMDUndefinedError, sent = md_send(socket, message);
    plist_free(message);
    while (sent && (answer = md_receive(socket))) {
        char *state = dict_string(answer, "Status");
        plist_t number = plist_dict_get_item(answer, "ErrorNumber");
        int done = plist_dict_get_item(answer, "Error") != NULL || (state && strcmp(state, "Complete") == 0);
        if (plist_dict_get_item(answer, "Error")) {
            uint64_t code = kAMDUndefinedError;
            if (number && plist_get_node_type(number) == PLIST_UINT)
                plist_get_uint_val(number, &code);
            result = (int)code;
        } else if (done) {
            result = 0;
        }
        free(state);
        report(callback, context, answer);
        if (done)
            break;
    }
    return result;
}

/* Installs what AMDeviceSecureTransferPath put in PublicStaging for this URL, over the installation
 * service connection: the callback hears each status dictionary. */
CF_EXPORT int AMDeviceSecureInstallApplication(void *connection, void *device, const void *url, const void *options,
                                               md_progress_callback callback, void *context)
{
    md_service *svc = connection;
    char *source = url_path(url), *name, *package;
    plist_t message;
    if (!svc || !source) {
        free(source);
        return kAMDInvalidArgumentError;
    }
    name = base_name(source);
    asprintf(&package, "PublicStaging/%s", name);
    message = plist_new_dict();
    plist_dict_set_item(message, "Command", plist_new_string("Install"));
    plist_dict_set_item(message, "PackagePath", plist_new_string(package));
    free(source);
    free(name);
    free(package);
    return command(svc->socket, message, callback, context);
}

/* Uninstalls over an installation_proxy socket. */
CF_EXPORT int AMDeviceUninstallApplication(int socket, const void *bundleId, const void *options, void *callback,
                                           void *context)
{
    char *id = bundleId && CFGetTypeID(bundleId) == CF_STRING ? cf_string_to_utf8(bundleId) : NULL;
    plist_t message;
    if (!id)
        return kAMDInvalidArgumentError;
    message = plist_new_dict();
    plist_dict_set_item(message, "Command", plist_new_string("Uninstall"));
    plist_dict_set_item(message, "ApplicationIdentifier", plist_new_string(id));
    free(id);
    return command(socket, message, callback, context);
}

/* ---- house_arrest: the app's container, then AFC over the same socket ---- */

void house_arrest_handler(md_service *svc)
{
    plist_t message = md_receive(svc->peer);
    char *command = dict_string(message, "Command"), *id = dict_string(message, "Identifier"), *folder;
    if (!command || (strcmp(command, "VendContainer") != 0 && strcmp(command, "VendDocuments") != 0)) {
        reply(svc->peer, error_reply("UnknownCommand", "VendContainer or VendDocuments", 0));
    } else if (!(folder = app_folder(svc->device, "apps", id, NULL))) {
        reply(svc->peer, error_reply("ApplicationLookupFailed", "No such app", 0));
    } else {
        free(svc->afc_root);
        svc->afc_root = join(folder, "Container");
        make_folders(svc->afc_root);
        free(folder);
        reply(svc->peer, status("Complete", -1));
    }
    free(command);
    free(id);
    plist_free(message);
}

/* ---- springboardservices: icons and the screen's orientation ---- */

/* The app's icon file: the first of its Info.plist icon names (CFBundleIcons' primary icon files,
 * CFBundleIconFiles, CFBundleIconFile) found in the bundle as is, as .png or @2x.png. */
static void *icon_bytes(const md_device *dev, const char *id, size_t *length)
{
    char *folder = app_folder(dev, "apps", id, NULL), *bundle, *bundle_path = NULL, *info_path, *path;
    const char *suffixes[] = { "", ".png", "@2x.png", "@3x.png" };
    plist_t info, names, icons;
    void *bytes = NULL;
    uint32_t i, s;
    if (!folder || !(bundle = bundle_name(folder))) {
        free(folder);
        return NULL;
    }
    bundle_path = join(folder, bundle);
    info_path = join(bundle_path, "Info.plist");
    info = md_plist_read(info_path);
    names = plist_new_array();
    icons = info ? plist_access_path(info, 3, "CFBundleIcons", "CFBundlePrimaryIcon", "CFBundleIconFiles") : NULL;
    for (i = 0; icons && plist_get_node_type(icons) == PLIST_ARRAY && i < plist_array_get_size(icons); i++)
        plist_array_append_item(names, plist_copy(plist_array_get_item(icons, i)));
    icons = info ? plist_dict_get_item(info, "CFBundleIconFiles") : NULL;
    for (i = 0; icons && plist_get_node_type(icons) == PLIST_ARRAY && i < plist_array_get_size(icons); i++)
        plist_array_append_item(names, plist_copy(plist_array_get_item(icons, i)));
    if (info && (icons = plist_dict_get_item(info, "CFBundleIconFile")))
        plist_array_append_item(names, plist_copy(icons));
    for (i = 0; !bytes && i < plist_array_get_size(names); i++) {
        char *name = NULL;
        plist_get_string_val(plist_array_get_item(names, i), &name);
        for (s = 0; name && !strchr(name, '/') && !bytes && s < 4; s++) {
            asprintf(&path, "%s/%s%s", bundle_path, name, suffixes[s]);
            bytes = read_file(path, length);
            free(path);
        }
        free(name);
    }
    plist_free(names);
    plist_free(info);
    free(info_path);
    free(bundle_path);
    free(bundle);
    free(folder);
    return bytes;
}

void springboard_handler(md_service *svc)
{
    plist_t message, answer;
    while ((message = md_receive(svc->peer))) {
        char *command = dict_string(message, "command"), *id = dict_string(message, "bundleId");
        answer = plist_new_dict();
        if (command && strcmp(command, "getIconPNGData") == 0) {
            size_t length = 0;
            void *bytes = icon_bytes(svc->device, id, &length);
            if (bytes)
                plist_dict_set_item(answer, "pngIconData", plist_new_data(bytes, length));
            else
                plist_dict_set_item(answer, "Error", plist_new_string("No icon for this bundle id"));
            free(bytes);
        } else if (command && strcmp(command, "getInterfaceOrientation") == 0) {
            plist_t values = md_values_read(svc->device), value = plist_dict_get_item(values, "InterfaceOrientation");
            uint64_t orientation = 1;
            if (value && plist_get_node_type(value) == PLIST_UINT)
                plist_get_uint_val(value, &orientation);
            plist_dict_set_item(answer, "interfaceOrientation", plist_new_uint(orientation));
            plist_free(values);
        } else {
            plist_dict_set_item(answer, "Error", plist_new_string("Unknown command"));
        }
        reply(svc->peer, answer);
        free(command);
        free(id);
        plist_free(message);
    }
}

/* ---- screenshotr: the phone's screen.png ---- */

static plist_t av_message(plist_t body)
{
    plist_t array = plist_new_array();
    plist_array_append_item(array, plist_new_string("GenerealAVCommand"));
    plist_array_append_item(array, body);
    return array;
}

void screenshot_handler(md_service *svc)
{
    plist_t message = plist_new_array(), body;
    plist_array_append_item(message, plist_new_string("DLMessageVersionExchange"));
    plist_array_append_item(message, plist_new_uint(300));
    plist_array_append_item(message, plist_new_uint(0));
    reply(svc->peer, message);
    while ((message = md_receive(svc->peer))) {
        body = plist_get_node_type(message) == PLIST_ARRAY ? plist_array_get_item(message, 1) : NULL;
        if (body && plist_get_node_type(body) == PLIST_DICT) {
            char *type = dict_string(body, "MessageType"), *path = md_phone_path(svc->device, "screen.png");
            size_t length = 0;
            void *bytes = type && strcmp(type, "ScreenShotRequest") == 0 ? read_file(path, &length) : NULL;
            plist_t answer = plist_new_dict();
            plist_dict_set_item(answer, "MessageType", plist_new_string("ScreenShotReply"));
            if (bytes)
                plist_dict_set_item(answer, "Data", plist_new_data(bytes, length));
            else
                plist_dict_set_item(answer, "Error", plist_new_string("No screen image"));
            reply(svc->peer, av_message(answer));
            free(bytes);
            free(type);
            free(path);
        } else {
            plist_t ready = plist_new_array();
            plist_array_append_item(ready, plist_new_string("DLMessageDeviceReady"));
            reply(svc->peer, ready);
        }
        plist_free(message);
    }
}

/* ---- mobile_image_mounter: images received into image_mounter/ ---- */

void image_mounter_handler(md_service *svc)
{
    plist_t message;
    while ((message = md_receive(svc->peer))) {
        char *command = dict_string(message, "Command"), *type = dict_string(message, "ImageType"), *relative, *path;
        plist_t signature = plist_dict_get_item(message, "ImageSignature"), size = plist_dict_get_item(message, "ImageSize");
        md_record(svc->device, "image_mounter/requests.plist", message);
        if (!type)
            type = strdup("Developer");
        asprintf(&relative, "image_mounter/%s", type);
        path = md_phone_path(svc->device, relative);
        if (command && strcmp(command, "ReceiveBytes") == 0) {
            uint64_t left = 0;
            char buffer[65536], *image;
            FILE *f;
            int ok = 1;
            if (size && plist_get_node_type(size) == PLIST_UINT)
                plist_get_uint_val(size, &left);
            reply(svc->peer, status("ReceiveBytesAck", -1));
            asprintf(&image, "%s.dmg", path);
            f = fopen(image, "wb");
            while (left > 0 && (ok = io_full(svc->peer, buffer, left < sizeof buffer ? left : sizeof buffer, 0))) {
                if (f)
                    fwrite(buffer, 1, left < sizeof buffer ? left : sizeof buffer, f);
                left -= left < sizeof buffer ? left : sizeof buffer;
            }
            if (f)
                fclose(f);
            free(image);
            if (signature && plist_get_node_type(signature) == PLIST_DATA) {
                char *bytes = NULL;
                uint64_t length = 0;
                asprintf(&image, "%s.signature", path);
                plist_get_data_val(signature, &bytes, &length);
                if ((f = fopen(image, "wb"))) {
                    fwrite(bytes, 1, length, f);
                    fclose(f);
                }
                free(bytes);
                free(image);
            }
            if (ok && f)
                reply(svc->peer, status("Complete", -1));
            else
                reply(svc->peer, error_reply("ReceiveBytesFailed", "The image did not arrive whole", 0));
        } else if (command && strcmp(command, "MountImage") == 0) {
            /* Mounted when an image of this type came with this signature. */
            size_t length = 0;
            char *image, *bytes = NULL, *sent = NULL;
            uint64_t sent_length = 0;
            asprintf(&image, "%s.signature", path);
            bytes = read_file(image, &length);
            if (signature && plist_get_node_type(signature) == PLIST_DATA)
                plist_get_data_val(signature, &sent, &sent_length);
            free(image);
            asprintf(&image, "%s.dmg", path);
            if (bytes && access(image, F_OK) == 0 && sent && sent_length == length && memcmp(sent, bytes, length) == 0)
                reply(svc->peer, status("Complete", -1));
            else
                reply(svc->peer, error_reply("ImageMountFailed", "No image of this type came with this signature", 0));
            free(image);
            free(bytes);
            free(sent);
        } else if (command && strcmp(command, "Goodbye") == 0) {
            reply(svc->peer, status("Complete", -1));
        } else {
            reply(svc->peer, error_reply("UnknownCommand", command ? command : "", 0));
        }
        free(relative);
        free(path);
        free(command);
        free(type);
        plist_free(message);
    }
}
