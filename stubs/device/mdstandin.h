/* Stand-in for Apple's MobileDevice framework (see mdstandin.c): the phone, its services and the
 * service table, shared with the files that add service handlers. */
#ifndef MDSTANDIN_H
#define MDSTANDIN_H

#include "cfstandin.h"

/* kAMDError values (Device/DeviceTypes.cs). */
#define kAMDSuccess 0
#define kAMDUndefinedError 0xe8000001
#define kAMDInvalidArgumentError 0xe8000007
#define kAMDNotFoundError 0xe8000008
#define kAMDIsDirectoryError 0xe8000009
#define kAMDPermissionError 0xe800000a
#define kAMDNotConnectedError 0xe800000b
#define kAMDFileExistsError 0xe8000010
#define kAMDBusyError 0xe8000011
#define kAMDPasswordProtectedError 0xe800001a
#define kAMDInvalidHostIDError 0xe800001c
#define kAMDSessionInactiveError 0xe800001e
#define kAMDInvalidServiceError 0xe8000022

/* The environment variable naming the phone's folder (README, "Stand-ins"). */
#define MD_PHONE_ENV "QUAMEVIK_PHONE"

/* A phone (AMDeviceRef): its folder and the connect and session state of this ref. */
typedef struct {
    int32_t refs;
    char *folder;
    int connected, session;
} md_device;

/* A started service: the socket handed to the caller, the phone's end of the socket pair, and
 * the folder an AFC connection opened over the socket works in (NULL: the socket speaks no AFC). */
typedef struct md_service {
    int socket, peer;
    char *name;
    md_device *device;
    char *afc_root;
} md_service;

/* Runs on a thread of the stand-in at the phone's end (svc->peer) until it returns; the peer is
 * closed after it. Messages are framed as the callers' send_message/receive_message frame them. */
typedef void (*md_service_handler)(md_service *svc);

/* One row of the service table (mdstandin.c): a service either answers on its own thread
 * (handler) or is an AFC service over the folder given by afc_folder (a sub-folder of the phone's
 * folder); jailbroken_only refuses to start it unless the values' Jailbroken is true. */
typedef struct {
    const char *name;
    md_service_handler handler;
    const char *afc_folder;
    int jailbroken_only;
} md_service_def;

/* The phone's values plist (default-domain keys at the top, each domain a dictionary under its
 * name): read whole as a libplist node, or written back whole. */
void *md_values_read(const md_device *dev);
int md_values_write(const md_device *dev, void *root);
char *md_phone_path(const md_device *dev, const char *relative); /* malloc'd */

/* mdservices.c: the framing (4-byte big-endian length, then a plist; md_receive gives NULL at the
 * end), a plist file read whole (NULL when missing) or written whole (XML), a plist appended to an array file of the
 * phone's folder, and the service handlers. */
void *md_receive(int fd);
int md_send(int fd, void *message);
void *md_plist_read(const char *path);
int md_plist_write(const char *path, void *node);
void md_record(const md_device *dev, const char *relative, void *item);
void instproxy_handler(md_service *svc);
void house_arrest_handler(md_service *svc);
void springboard_handler(md_service *svc);
void screenshot_handler(md_service *svc);
void image_mounter_handler(md_service *svc);

#endif
