/* Stand-in for Apple's MobileDevice framework (MobileDevice.framework/MobileDevice) and the phone
 * behind it, and for the AirTrafficHost framework's connection calls: the functions
 * Device/MobileDevice.cs binds by DllImport, built into libcfstandin.so (so the CoreFoundation
 * objects are shared), to which the dllmap in quameVik.dll.config sends both framework paths.
 * The phone is the folder named by the environment variable QUAMEVIK_PHONE when a notification is
 * subscribed: values.plist holds its device values (default-domain keys at the top, each domain a
 * dictionary under its name), media/ is what com.apple.afc shows, root/ is the root file system
 * that com.apple.afc2 shows when the values say Jailbroken (with media/ at /private/var/mobile/Media,
 * where a phone's root file system has it). Services start on a socket pair; an
 * AFC connection opened over a service's socket works on that service's folder; the services that
 * answer messages are in mdservices.c. */
#define _GNU_SOURCE
#include "mdstandin.h"

#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <plist/plist.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>

/* The services the phone offers. To add one, write its handler (it reads requests from svc->peer
 * and answers there) and add a row: { "com.apple.mobile.example", example_handler, NULL, 0 }. */
static const md_service_def services[] = {
    { "com.apple.afc", NULL, "media", 0 },
    { "com.apple.afc2", NULL, "root", 1 },
    { "com.apple.mobilebackup", NULL, "media", 0 },
    { "com.apple.mobile.installation_proxy", instproxy_handler, NULL, 0 },
    { "com.apple.mobile.house_arrest", house_arrest_handler, NULL, 0 },
    { "com.apple.springboardservices", springboard_handler, NULL, 0 },
    { "com.apple.mobile.screenshotrd", screenshot_handler, NULL, 0 },
    { "com.apple.mobile.mobile_image_mounter", image_mounter_handler, NULL, 0 },
    { "com.apple.mobile.notification_proxy", NULL, NULL, 0 },
};

static pthread_mutex_t md_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---- the phone's folder and values ---- */

char *md_phone_path(const md_device *dev, const char *relative)
{
    char *path = malloc(strlen(dev->folder) + strlen(relative) + 2);
    sprintf(path, "%s/%s", dev->folder, relative);
    return path;
}

void *md_values_read(const md_device *dev)
{
    char *path = md_phone_path(dev, "values.plist");
    plist_t root = md_plist_read(path);
    free(path);
    if (root && plist_get_node_type(root) != PLIST_DICT) {
        plist_free(root);
        root = NULL;
    }
    return root ? root : plist_new_dict();
}

int md_values_write(const md_device *dev, void *root)
{
    char *path = md_phone_path(dev, "values.plist");
    int ok = md_plist_write(path, root);
    free(path);
    return ok;
}

/* The value under domain (NULL: the default domain) and key (NULL: the whole domain), or NULL. */
static plist_t values_lookup(plist_t root, const char *domain, const char *key)
{
    plist_t node = domain ? plist_dict_get_item(root, domain) : root;
    if (node && key)
        node = plist_get_node_type(node) == PLIST_DICT ? plist_dict_get_item(node, key) : NULL;
    return node;
}

static int values_bool(const md_device *dev, const char *key)
{
    plist_t root = md_values_read(dev), node = values_lookup(root, NULL, key);
    uint8_t value = 0;
    if (node && plist_get_node_type(node) == PLIST_BOOLEAN)
        plist_get_bool_val(node, &value);
    plist_free(root);
    return value;
}

static char *cf_utf8_or_null(const void *str)
{
    return str && CFGetTypeID(str) == CF_STRING ? cf_string_to_utf8(str) : NULL;
}

/* ---- device refs and notifications ---- */

CF_EXPORT void *AMDeviceRetain(void *device)
{
    md_device *dev = device;
    if (dev)
        __atomic_add_fetch(&dev->refs, 1, __ATOMIC_SEQ_CST);
    return dev;
}

CF_EXPORT void AMDeviceRelease(void *device)
{
    md_device *dev = device;
    if (dev && __atomic_sub_fetch(&dev->refs, 1, __ATOMIC_SEQ_CST) == 0) {
        free(dev->folder);
        free(dev);
    }
}

/* What the subscribed callback is handed (AMDeviceNotificationCallBackInfo). */
typedef struct {
    void *dev;
    int32_t msg;
    int32_t cookie;
} md_notification_info;
typedef void (*md_notification_callback)(md_notification_info *info);

enum { MD_CONNECTED = 1, MD_DISCONNECTED = 2, MD_UNSUBSCRIBED = 3 };

typedef struct md_subscription {
    md_notification_callback callback;
    md_device *device;
    int32_t cookie, message;
    pthread_t thread;
    struct md_subscription *next;
} md_subscription;
static md_subscription *subscriptions; /* the live ones (AirTrafficHost finds a phone by its UDID) */

static void *notify_thread(void *arg)
{
    md_subscription *sub = arg;
    md_notification_info info = { sub->device, sub->message, sub->cookie };
    if (sub->message != MD_CONNECTED || sub->device) {
        sub->callback(&info);
        if (sub->message == MD_DISCONNECTED) {
            info.msg = MD_UNSUBSCRIBED;
            info.dev = NULL;
            sub->callback(&info);
        }
    }
    return NULL;
}

/* Hands the callback, from a thread of its own, a connect for the phone QUAMEVIK_PHONE names (none
 * when it names no folder). */
CF_EXPORT int AMDeviceNotificationSubscribe(md_notification_callback callback, int unused0, int unused1, int unused2,
                                            void **notification)
{
    static int32_t cookies;
    const char *folder = getenv(MD_PHONE_ENV);
    char resolved[PATH_MAX];
    struct stat st;
    md_subscription *sub;
    if (!callback || !notification)
        return kAMDInvalidArgumentError;
    sub = calloc(1, sizeof(md_subscription));
    sub->callback = callback;
    sub->cookie = __atomic_add_fetch(&cookies, 1, __ATOMIC_SEQ_CST);
    sub->message = MD_CONNECTED;
    if (folder && realpath(folder, resolved) && stat(resolved, &st) == 0 && S_ISDIR(st.st_mode)) {
        sub->device = calloc(1, sizeof(md_device));
        sub->device->refs = 1;
        sub->device->folder = strdup(resolved);
    }
    pthread_mutex_lock(&md_lock);
    sub->next = subscriptions;
    subscriptions = sub;
    pthread_mutex_unlock(&md_lock);
    pthread_create(&sub->thread, NULL, notify_thread, sub);
    *notification = sub;
    return kAMDSuccess;
}

/* The phone goes away with the subscription: a disconnect, then the unsubscribe message. */
CF_EXPORT int AMDeviceNotificationUnsubscribe(void *notification)
{
    md_subscription *sub = notification, **link;
    if (!sub)
        return kAMDInvalidArgumentError;
    pthread_mutex_lock(&md_lock);
    for (link = &subscriptions; *link && *link != sub; link = &(*link)->next)
        ;
    if (*link)
        *link = sub->next;
    pthread_mutex_unlock(&md_lock);
    pthread_join(sub->thread, NULL);
    sub->message = MD_DISCONNECTED;
    pthread_create(&sub->thread, NULL, notify_thread, sub);
    pthread_join(sub->thread, NULL);
    AMDeviceRelease(sub->device);
    free(sub);
    return kAMDSuccess;
}

/* The phone in the folder is a normal-mode phone: no recovery or DFU device ever appears. */
CF_EXPORT int AMRestoreRegisterForDeviceNotifications(void *dfuConnect, void *recoveryConnect, void *dfuDisconnect,
                                                      void *recoveryDisconnect, int unknown, void **userInfo)
{
    return kAMDSuccess;
}

CF_EXPORT void AMRestoreUnregisterForDeviceNotifications(void)
{
}

CF_EXPORT int AMDeviceGetInterfaceType(void *device)
{
    return 1; /* USB */
}

/* ---- connection, pairing, sessions ---- */

CF_EXPORT int AMDeviceConnect(void *device)
{
    md_device *dev = device;
    struct stat st;
    if (!dev || stat(dev->folder, &st) != 0)
        return kAMDNotConnectedError;
    dev->connected = 1;
    return kAMDSuccess;
}

CF_EXPORT int AMDeviceDisconnect(void *device)
{
    md_device *dev = device;
    if (!dev)
        return kAMDInvalidArgumentError;
    dev->connected = 0;
    dev->session = 0;
    return kAMDSuccess;
}

/* Paired means the values hold this host's HostID, which AMDevicePair writes and AMDeviceUnpair
 * removes. */
static char *host_id(void)
{
    static char id[64];
    pthread_mutex_lock(&md_lock);
    if (!id[0]) {
        FILE *f = fopen("/proc/sys/kernel/random/uuid", "r");
        if (!f || !fgets(id, sizeof id, f))
            snprintf(id, sizeof id, "%08lX-0000-0000-0000-000000000000", (unsigned long)gethostid());
        if (f)
            fclose(f);
        id[strcspn(id, "\n")] = 0;
        for (char *c = id; *c; c++)
            if (*c >= 'a' && *c <= 'z')
                *c -= 'a' - 'A';
    }
    pthread_mutex_unlock(&md_lock);
    return id;
}

static int paired(md_device *dev)
{
    plist_t root = md_values_read(dev), node = values_lookup(root, NULL, "HostID");
    int result = node && plist_get_node_type(node) == PLIST_STRING;
    plist_free(root);
    return result;
}

CF_EXPORT int AMDeviceValidatePairing(void *device)
{
    md_device *dev = device;
    if (!dev || !dev->connected)
        return kAMDNotConnectedError;
    return paired(dev) ? kAMDSuccess : (int)kAMDInvalidHostIDError;
}

static int set_host_id(md_device *dev, const char *id)
{
    plist_t root;
    int ok;
    if (!dev || !dev->connected)
        return kAMDNotConnectedError;
    if (id && values_bool(dev, "PasswordProtected"))
        return kAMDPasswordProtectedError;
    pthread_mutex_lock(&md_lock);
    root = md_values_read(dev);
    if (id)
        plist_dict_set_item(root, "HostID", plist_new_string(id));
    else
        plist_dict_remove_item(root, "HostID");
    ok = md_values_write(dev, root);
    plist_free(root);
    pthread_mutex_unlock(&md_lock);
    return ok ? kAMDSuccess : (int)kAMDUndefinedError;
}

CF_EXPORT int AMDevicePair(void *device)
{
    return set_host_id(device, host_id());
}

CF_EXPORT int AMDevicePairWithOptions(void *device, void *options)
{
    return set_host_id(device, host_id());
}

CF_EXPORT int AMDeviceUnpair(void *device)
{
    return set_host_id(device, NULL);
}

CF_EXPORT int AMDeviceStartSession(void *device)
{
    md_device *dev = device;
    if (!dev || !dev->connected)
        return kAMDNotConnectedError;
    if (!paired(dev))
        return kAMDInvalidHostIDError;
    dev->session = 1;
    return kAMDSuccess;
}

CF_EXPORT int AMDeviceStopSession(void *device)
{
    md_device *dev = device;
    if (!dev || !dev->session)
        return kAMDSessionInactiveError;
    dev->session = 0;
    return kAMDSuccess;
}

/* ---- device values ---- */

/* A copy of the value as a CoreFoundation object (the caller releases it), or NULL. */
CF_EXPORT void *AMDeviceCopyValue(void *device, const void *domain, const void *key)
{
    md_device *dev = device;
    char *d, *k;
    plist_t root, node;
    void *value;
    if (!dev || !dev->connected)
        return NULL;
    d = cf_utf8_or_null(domain);
    k = cf_utf8_or_null(key);
    pthread_mutex_lock(&md_lock);
    root = md_values_read(dev);
    pthread_mutex_unlock(&md_lock);
    node = values_lookup(root, d, k);
    value = node ? from_plist(node) : NULL;
    plist_free(root);
    free(d);
    free(k);
    return value;
}

CF_EXPORT int AMDeviceSetValue(void *device, const void *domain, const void *key, const void *value)
{
    md_device *dev = device;
    char *d = cf_utf8_or_null(domain), *k = cf_utf8_or_null(key);
    plist_t root, node = to_plist(value), dict;
    int result = kAMDSuccess;
    if (!dev || !dev->connected)
        result = kAMDNotConnectedError;
    else if (!k || !node)
        result = kAMDInvalidArgumentError;
    if (result == kAMDSuccess) {
        pthread_mutex_lock(&md_lock);
        root = md_values_read(dev);
        dict = d ? plist_dict_get_item(root, d) : root;
        if (!dict || plist_get_node_type(dict) != PLIST_DICT) {
            dict = plist_new_dict();
            plist_dict_set_item(root, d, dict);
        }
        plist_dict_set_item(dict, k, node);
        node = NULL;
        if (!md_values_write(dev, root))
            result = kAMDUndefinedError;
        plist_free(root);
        pthread_mutex_unlock(&md_lock);
    }
    if (node)
        plist_free(node);
    free(d);
    free(k);
    return result;
}

CF_EXPORT void *AMDeviceCopyDeviceIdentifier(void *device)
{
    md_device *dev = device;
    plist_t root, node;
    void *value;
    if (!dev)
        return NULL;
    root = md_values_read(dev);
    node = values_lookup(root, NULL, "UniqueDeviceID");
    value = node ? from_plist(node) : NULL;
    plist_free(root);
    return value;
}

/* ---- services ---- */

typedef struct md_service_node {
    md_service *svc;
    struct md_service_node *next;
} md_service_node;
static md_service_node *started;

static md_service *service_by_socket(int socket)
{
    md_service_node *n;
    md_service *svc = NULL;
    pthread_mutex_lock(&md_lock);
    for (n = started; n && !svc; n = n->next)
        if (n->svc->socket == socket)
            svc = n->svc;
    pthread_mutex_unlock(&md_lock);
    return svc;
}

static void *service_thread(void *arg)
{
    md_service *svc = arg;
    const md_service_def *def = NULL;
    size_t i;
    for (i = 0; i < sizeof services / sizeof services[0]; i++)
        if (strcmp(services[i].name, svc->name) == 0)
            def = &services[i];
    def->handler(svc);
    close(svc->peer);
    return NULL;
}

/* Starts the named service of a phone in session, on a new socket pair. */
static int start_service(md_device *dev, const void *serviceName, md_service **out)
{
    char *name = cf_utf8_or_null(serviceName);
    const md_service_def *def = NULL;
    int fds[2];
    size_t i;
    md_service *svc;
    md_service_node *node;
    pthread_t thread;
    if (!dev || !name) {
        free(name);
        return kAMDInvalidArgumentError;
    }
    if (!dev->session) {
        free(name);
        return kAMDSessionInactiveError;
    }
    for (i = 0; i < sizeof services / sizeof services[0]; i++)
        if (strcmp(services[i].name, name) == 0)
            def = &services[i];
    if (!def || (def->jailbroken_only && !values_bool(dev, "Jailbroken")) ||
        socketpair(AF_UNIX, SOCK_STREAM, 0, fds) != 0) {
        free(name);
        return kAMDInvalidServiceError;
    }
    svc = calloc(1, sizeof(md_service));
    svc->socket = fds[0];
    svc->peer = fds[1];
    svc->name = name;
    svc->device = AMDeviceRetain(dev);
    svc->afc_root = def->afc_folder ? md_phone_path(dev, def->afc_folder) : NULL;
    node = malloc(sizeof(md_service_node));
    node->svc = svc;
    pthread_mutex_lock(&md_lock);
    node->next = started;
    started = node;
    pthread_mutex_unlock(&md_lock);
    if (def->handler && pthread_create(&thread, NULL, service_thread, svc) == 0)
        pthread_detach(thread);
    *out = svc;
    return kAMDSuccess;
}

CF_EXPORT int AMDeviceSecureStartService(void *device, const void *serviceName, const void *options, void **connection)
{
    md_service *svc = NULL;
    int result = start_service(device, serviceName, &svc);
    if (result == kAMDSuccess && connection)
        *connection = svc;
    return result;
}

CF_EXPORT int AMDeviceStartService(void *device, const void *serviceName, int *socket, void *unknown)
{
    md_service *svc = NULL;
    int result = start_service(device, serviceName, &svc);
    if (result == kAMDSuccess && socket)
        *socket = svc->socket;
    return result;
}

CF_EXPORT int AMDServiceConnectionGetSocket(void *connection)
{
    return connection ? ((md_service *)connection)->socket : -1;
}

/* Nothing here is encrypted: there is no secure I/O context. */
CF_EXPORT void *AMDServiceConnectionGetSecureIOContext(void *connection)
{
    return NULL;
}

/* Notifications over the notification_proxy socket: observing and listening are accepted (the
 * phone posts none); a notification posted to the phone is recorded in notifications.plist. */
static int notification_service(int socket)
{
    md_service *svc = service_by_socket(socket);
    return svc && strcmp(svc->name, "com.apple.mobile.notification_proxy") == 0;
}

CF_EXPORT int AMDObserveNotification(int socket, const void *notification)
{
    return notification_service(socket) ? kAMDSuccess : (int)kAMDInvalidArgumentError;
}

CF_EXPORT int AMDListenForNotifications(int socket, void *callback, void *context)
{
    return notification_service(socket) ? kAMDSuccess : (int)kAMDInvalidArgumentError;
}

CF_EXPORT int AMDPostNotification(int socket, const void *notification, int userInfo)
{
    char *name = cf_utf8_or_null(notification);
    plist_t item;
    if (!notification_service(socket) || !name) {
        free(name);
        return kAMDInvalidArgumentError;
    }
    item = plist_new_string(name);
    md_record(service_by_socket(socket)->device, "notifications.plist", item);
    plist_free(item);
    free(name);
    return kAMDSuccess;
}

/* ---- AFC ---- */

typedef struct {
    char *root;
    char *media; /* afc2: the media folder, which the root file system shows at MEDIA_MOUNT */
    char *info;  /* the last AFCGetFileInfo buffer */
} md_afc;

#define MEDIA_MOUNT "private/var/mobile/Media"


typedef struct {
    char **items; /* key, value, key, value, ..., NULL */
    int next;
} md_keyvalues;

/* An AFC connection over the socket of a started AFC service. */
CF_EXPORT int AFCConnectionOpen(int socket, int ioTimeout, void **afc)
{
    md_service *svc = service_by_socket(socket);
    md_afc *conn;
    if (!svc || !svc->afc_root || !afc)
        return kAMDInvalidArgumentError;
    conn = calloc(1, sizeof(md_afc));
    conn->root = strdup(svc->afc_root);
    if (strcmp(svc->name, "com.apple.afc2") == 0)
        conn->media = md_phone_path(svc->device, "media");
    *afc = conn;
    return kAMDSuccess;
}

CF_EXPORT int AFCConnectionSetSecureContext(void *afc, void *secureContext)
{
    return afc ? kAMDSuccess : (int)kAMDInvalidArgumentError;
}

CF_EXPORT int AFCConnectionClose(void *afc)
{
    md_afc *conn = afc;
    if (!conn)
        return kAMDInvalidArgumentError;
    free(conn->root);
    free(conn->media);
    free(conn->info);
    free(conn);
    return kAMDSuccess;
}

/* The local path of a phone path under the connection's folder; NULL for a ".." segment. */
static char *afc_path(void *afc, const char *path)
{
    md_afc *conn = afc;
    const char *p = path ? path : "";
    const char *seg;
    char *out;
    if (!conn)
        return NULL;
    for (seg = p; *seg;) {
        size_t len = strcspn(seg, "/");
        if (len == 2 && seg[0] == '.' && seg[1] == '.')
            return NULL;
        seg += len;
        seg += *seg == '/';
    }
    while (*p == '/')
        p++;
    if (conn->media && strncmp(p, MEDIA_MOUNT, strlen(MEDIA_MOUNT)) == 0 &&
        (p[strlen(MEDIA_MOUNT)] == 0 || p[strlen(MEDIA_MOUNT)] == '/')) {
        p += strlen(MEDIA_MOUNT);
        out = malloc(strlen(conn->media) + strlen(p) + 1);
        sprintf(out, "%s%s", conn->media, p);
        return out;
    }
    out = malloc(strlen(conn->root) + strlen(p) + 2);
    sprintf(out, "%s/%s", conn->root, p);
    return out;
}

static int errno_error(void)
{
    switch (errno) {
    case ENOENT:
    case ENOTDIR:
        return kAMDNotFoundError;
    case EEXIST:
        return kAMDFileExistsError;
    case EISDIR:
        return kAMDIsDirectoryError;
    case EACCES:
    case EPERM:
        return kAMDPermissionError;
    case EWOULDBLOCK:
        return kAMDBusyError;
    default:
        return kAMDUndefinedError;
    }
}

CF_EXPORT int AFCDirectoryOpen(void *afc, const char *path, void **dir)
{
    char *local = afc_path(afc, path);
    DIR *d;
    if (!local || !dir) {
        free(local);
        return kAMDPermissionError;
    }
    d = opendir(local);
    free(local);
    if (!d)
        return errno_error();
    *dir = d;
    return kAMDSuccess;
}

/* The next name (".", ".." included) as a new string, or NULL after the last. */
CF_EXPORT int AFCDirectoryRead(void *afc, void *dir, char **name)
{
    struct dirent *entry;
    if (!dir || !name)
        return kAMDInvalidArgumentError;
    entry = readdir(dir);
    *name = entry ? strdup(entry->d_name) : NULL;
    return kAMDSuccess;
}

CF_EXPORT int AFCDirectoryClose(void *afc, void *dir)
{
    if (!dir)
        return kAMDInvalidArgumentError;
    closedir(dir);
    return kAMDSuccess;
}

CF_EXPORT int AFCDirectoryCreate(void *afc, const char *path)
{
    char *local = afc_path(afc, path);
    struct stat st;
    int result = kAMDSuccess;
    if (!local)
        return kAMDPermissionError;
    if (mkdir(local, 0755) != 0 && !(errno == EEXIST && stat(local, &st) == 0 && S_ISDIR(st.st_mode)))
        result = errno_error();
    free(local);
    return result;
}

/* Removes a file, a link or an empty folder. */
CF_EXPORT int AFCRemovePath(void *afc, const char *path)
{
    char *local = afc_path(afc, path);
    struct stat st;
    int result = kAMDSuccess;
    if (!local)
        return kAMDPermissionError;
    if (lstat(local, &st) != 0 || (S_ISDIR(st.st_mode) ? rmdir(local) : unlink(local)) != 0)
        result = errno_error();
    free(local);
    return result;
}

CF_EXPORT int AFCRenamePath(void *afc, const char *from, const char *to)
{
    char *a = afc_path(afc, from), *b = afc_path(afc, to);
    int result = a && b ? (rename(a, b) == 0 ? kAMDSuccess : errno_error()) : (int)kAMDPermissionError;
    free(a);
    free(b);
    return result;
}

static const char *ifmt_name(mode_t mode)
{
    return S_ISDIR(mode) ? "S_IFDIR" : S_ISLNK(mode) ? "S_IFLNK" : S_ISCHR(mode) ? "S_IFCHR" :
           S_ISBLK(mode) ? "S_IFBLK" : S_ISFIFO(mode) ? "S_IFIFO" : S_ISSOCK(mode) ? "S_IFSOCK" : "S_IFREG";
}

/* The attributes AFC gives for a path, as key and value strings: st_size, st_blocks, st_nlink,
 * st_ifmt, st_mtime and st_birthtime (nanoseconds since 1970), and LinkTarget for a link. */
static char **file_info(void *afc, const char *path, int *error)
{
    char *local = afc_path(afc, path), **items, target[PATH_MAX];
    struct statx st;
    long long birth;
    ssize_t n;
    int i = 0;
    if (!local) {
        *error = kAMDPermissionError;
        return NULL;
    }
    if (statx(AT_FDCWD, local, AT_SYMLINK_NOFOLLOW, STATX_BASIC_STATS | STATX_BTIME, &st) != 0) {
        *error = errno_error();
        free(local);
        return NULL;
    }
    birth = (st.stx_mask & STATX_BTIME) ? st.stx_btime.tv_sec * 1000000000LL + st.stx_btime.tv_nsec
                                        : st.stx_ctime.tv_sec * 1000000000LL + st.stx_ctime.tv_nsec;
    items = calloc(15, sizeof(char *));
    items[i++] = strdup("st_size");
    asprintf(&items[i++], "%llu", (unsigned long long)st.stx_size);
    items[i++] = strdup("st_blocks");
    asprintf(&items[i++], "%llu", (unsigned long long)st.stx_blocks);
    items[i++] = strdup("st_nlink");
    asprintf(&items[i++], "%u", st.stx_nlink);
    items[i++] = strdup("st_ifmt");
    items[i++] = strdup(ifmt_name(st.stx_mode));
    items[i++] = strdup("st_mtime");
    asprintf(&items[i++], "%lld", st.stx_mtime.tv_sec * 1000000000LL + st.stx_mtime.tv_nsec);
    items[i++] = strdup("st_birthtime");
    asprintf(&items[i++], "%lld", birth);
    if (S_ISLNK(st.stx_mode) && (n = readlink(local, target, sizeof target - 1)) >= 0) {
        target[n] = 0;
        items[i++] = strdup("LinkTarget");
        items[i++] = strdup(target);
    }
    free(local);
    *error = kAMDSuccess;
    return items;
}

static void free_items(char **items)
{
    for (int i = 0; items && items[i]; i++)
        free(items[i]);
    free(items);
}

CF_EXPORT int AFCFileInfoOpen(void *afc, const char *path, void **info)
{
    int error;
    char **items = file_info(afc, path, &error);
    md_keyvalues *kv;
    if (!items)
        return error;
    kv = calloc(1, sizeof(md_keyvalues));
    kv->items = items;
    *info = kv;
    return kAMDSuccess;
}

/* The next key and value (owned by the iterator), or NULL and NULL after the last. */
CF_EXPORT int AFCKeyValueRead(void *info, const char **key, const char **value)
{
    md_keyvalues *kv = info;
    if (!kv)
        return kAMDInvalidArgumentError;
    *key = kv->items[kv->next];
    *value = *key ? kv->items[kv->next + 1] : NULL;
    if (*key)
        kv->next += 2;
    return kAMDSuccess;
}

CF_EXPORT int AFCKeyValueClose(void *info)
{
    md_keyvalues *kv = info;
    if (!kv)
        return kAMDInvalidArgumentError;
    free_items(kv->items);
    free(kv);
    return kAMDSuccess;
}

/* The attributes as one buffer of NUL-terminated key and value strings, kept by the connection
 * until its next call. */
CF_EXPORT int AFCGetFileInfo(void *afc, const char *path, char **buffer, uint32_t *length)
{
    md_afc *conn = afc;
    int error, i;
    size_t total = 0;
    char **items = file_info(afc, path, &error);
    if (!items)
        return error;
    for (i = 0; items[i]; i++)
        total += strlen(items[i]) + 1;
    free(conn->info);
    conn->info = malloc(total);
    for (total = 0, i = 0; items[i]; i++) {
        strcpy(conn->info + total, items[i]);
        total += strlen(items[i]) + 1;
    }
    free_items(items);
    *buffer = conn->info;
    *length = (uint32_t)total;
    return kAMDSuccess;
}

/* AFC open modes 1 to 6: r, r+, w, w+, a, a+. The handle is the file's descriptor. */
CF_EXPORT int AFCFileRefOpen(void *afc, const char *path, int mode, int unknown, int64_t *handle)
{
    static const int flags[] = { 0, O_RDONLY, O_RDWR, O_WRONLY | O_CREAT | O_TRUNC, O_RDWR | O_CREAT | O_TRUNC,
                                 O_WRONLY | O_CREAT | O_APPEND, O_RDWR | O_CREAT | O_APPEND };
    char *local = afc_path(afc, path);
    struct stat st;
    int fd;
    if (!local)
        return kAMDPermissionError;
    if (mode < 1 || mode > 6 || !handle) {
        free(local);
        return kAMDInvalidArgumentError;
    }
    fd = open(local, flags[mode] | O_CLOEXEC, 0644);
    free(local);
    if (fd < 0)
        return errno_error();
    if (fstat(fd, &st) == 0 && S_ISDIR(st.st_mode)) {
        close(fd);
        return kAMDIsDirectoryError;
    }
    *handle = fd;
    return kAMDSuccess;
}

/* Reads up to *length bytes; *length becomes the number read (0 at the end of the file). */
CF_EXPORT int AFCFileRefRead(void *afc, int64_t handle, uint8_t *buffer, uint32_t *length)
{
    uint32_t done = 0;
    ssize_t n = 0;
    while (done < *length && (n = read((int)handle, buffer + done, *length - done)) > 0)
        done += (uint32_t)n;
    *length = done;
    return n < 0 ? errno_error() : kAMDSuccess;
}

CF_EXPORT int AFCFileRefWrite(void *afc, int64_t handle, const uint8_t *buffer, uint32_t length)
{
    uint32_t done = 0;
    ssize_t n;
    while (done < length) {
        if ((n = write((int)handle, buffer + done, length - done)) < 0)
            return errno_error();
        done += (uint32_t)n;
    }
    return kAMDSuccess;
}

CF_EXPORT int AFCFileRefSeek(void *afc, int64_t handle, int64_t offset, uint32_t whence)
{
    return lseek((int)handle, offset, (int)whence) < 0 ? errno_error() : kAMDSuccess;
}

CF_EXPORT int AFCFileRefTell(void *afc, int64_t handle, int64_t *position)
{
    off_t at = lseek((int)handle, 0, SEEK_CUR);
    if (at < 0)
        return errno_error();
    *position = at;
    return kAMDSuccess;
}

CF_EXPORT int AFCFileRefSetFileSize(void *afc, int64_t handle, uint32_t size)
{
    return ftruncate((int)handle, size) != 0 ? errno_error() : kAMDSuccess;
}

/* An exclusive lock that does not wait: kAMDBusyError while another holder has it. */
CF_EXPORT int AFCFileRefLock(void *afc, int64_t handle)
{
    return flock((int)handle, LOCK_EX | LOCK_NB) != 0 ? errno_error() : kAMDSuccess;
}

CF_EXPORT int AFCFileRefUnlock(void *afc, int64_t handle)
{
    return flock((int)handle, LOCK_UN) != 0 ? errno_error() : kAMDSuccess;
}

CF_EXPORT int AFCFileRefClose(void *afc, int64_t handle)
{
    return close((int)handle) != 0 ? errno_error() : kAMDSuccess;
}

CF_EXPORT int AFCFlushData(void *afc, int64_t handle)
{
    return fsync((int)handle) != 0 ? errno_error() : kAMDSuccess;
}

/* ---- AirTrafficHost: the media-sync connection ---- */

/* The phone's sync service (of the subscribed phone with this UDID) speaks from its folder: airtraffic/inbox.plist holds the messages it
 * has for the host (an array; each read takes the first), and airtraffic/log.plist records each
 * call of the host ({Call, ...}), so that calls which send can record what they send. */
typedef struct {
    void *library, *udid;
    md_device phone; /* folder NULL: no subscribed phone has this UDID */
} md_athost;

static void athost_log(md_athost *conn, const char *call, const char *key, plist_t value)
{
    plist_t entry = plist_new_dict();
    plist_dict_set_item(entry, "Call", plist_new_string(call));
    if (key && value)
        plist_dict_set_item(entry, key, value);
    if (conn->phone.folder)
        md_record(&conn->phone, "airtraffic/log.plist", entry);
    plist_free(entry);
}

CF_EXPORT void *ATHostConnectionCreateWithLibrary(const void *library, const void *udid, int unknown)
{
    md_athost *conn = calloc(1, sizeof(md_athost));
    char *id = cf_utf8_or_null(udid);
    md_subscription *sub;
    conn->library = CFRetain(library);
    conn->udid = CFRetain(udid);
    pthread_mutex_lock(&md_lock);
    for (sub = subscriptions; sub && id && !conn->phone.folder; sub = sub->next) {
        plist_t root = sub->device ? md_values_read(sub->device) : NULL;
        plist_t node = root ? values_lookup(root, NULL, "UniqueDeviceID") : NULL;
        char *value = NULL;
        if (node && plist_get_node_type(node) == PLIST_STRING)
            plist_get_string_val(node, &value);
        if (value && strcmp(value, id) == 0)
            conn->phone.folder = strdup(sub->device->folder);
        free(value);
        plist_free(root);
    }
    pthread_mutex_unlock(&md_lock);
    athost_log(conn, "ATHostConnectionCreateWithLibrary", "Library", to_plist(library));
    free(id);
    return conn;
}

/* The next message of the phone's inbox (the caller releases it), or NULL when none is left. */
CF_EXPORT void *ATHostConnectionReadMessage(void *connection)
{
    md_athost *conn = connection;
    char *path;
    plist_t inbox, message = NULL;
    void *result = NULL;
    if (!conn || !conn->phone.folder)
        return NULL;
    path = md_phone_path(&conn->phone, "airtraffic/inbox.plist");
    pthread_mutex_lock(&md_lock);
    inbox = md_plist_read(path);
    if (inbox && plist_get_node_type(inbox) == PLIST_ARRAY && plist_array_get_size(inbox) > 0) {
        message = plist_copy(plist_array_get_item(inbox, 0));
        plist_array_remove_item(inbox, 0);
        md_plist_write(path, inbox);
    }
    pthread_mutex_unlock(&md_lock);
    athost_log(conn, "ATHostConnectionReadMessage", "Message", message ? plist_copy(message) : NULL);
    if (message)
        result = from_plist(message);
    plist_free(message);
    plist_free(inbox);
    free(path);
    return result;
}

CF_EXPORT void ATHostConnectionRelease(void *connection)
{
    md_athost *conn = connection;
    if (conn) {
        athost_log(conn, "ATHostConnectionRelease", NULL, NULL);
        CFRelease(conn->library);
        CFRelease(conn->udid);
        free(conn->phone.folder);
        free(conn);
    }
}

/* The host's sends to the sync service: recorded in airtraffic/log.plist with what they carry; the
 * phone's answers are what its inbox holds. Without a phone the send fails. */
static int athost_send(void *connection, const char *call, const char *const keys[], const void *const values[], int count)
{
    md_athost *conn = connection;
    plist_t entry;
    int i;
    if (!conn || !conn->phone.folder)
        return (int)kAMDUndefinedError;
    entry = plist_new_dict();
    plist_dict_set_item(entry, "Call", plist_new_string(call));
    for (i = 0; i < count; i++)
        if (values[i])
            plist_dict_set_item(entry, keys[i], to_plist(values[i]));
    md_record(&conn->phone, "airtraffic/log.plist", entry);
    plist_free(entry);
    return kAMDSuccess;
}

CF_EXPORT int ATHostConnectionSendSyncRequest(void *connection, const void *dataClasses, const void *anchors, const void *hostInfo)
{
    const char *const keys[] = { "DataClasses", "Anchors", "HostInfo" };
    const void *const values[] = { dataClasses, anchors, hostInfo };
    return athost_send(connection, "ATHostConnectionSendSyncRequest", keys, values, 3);
}

CF_EXPORT int ATHostConnectionSendMetadataSyncFinished(void *connection, const void *syncTypes, const void *anchors)
{
    const char *const keys[] = { "SyncTypes", "Anchors" };
    const void *const values[] = { syncTypes, anchors };
    return athost_send(connection, "ATHostConnectionSendMetadataSyncFinished", keys, values, 2);
}

CF_EXPORT int ATHostConnectionSendAssetCompleted(void *connection, const void *assetId, const void *dataClass, const void *path)
{
    const char *const keys[] = { "AssetID", "DataClass", "Path" };
    const void *const values[] = { assetId, dataClass, path };
    return athost_send(connection, "ATHostConnectionSendAssetCompleted", keys, values, 3);
}
