/*
 * Stand-in for the advapi32.dll registry calls of the softphone headset driver (021's
 * RegistryMonitor) on Linux/Mono: RegOpenKeyExW, RegNotifyChangeKeyValue and RegCloseKey, over
 * the registry Mono itself keeps in files: a key is a folder (Mono writes the names in lower
 * case) holding its values in values.xml; HKEY_CURRENT_USER is $HOME/.mono/registry/CurrentUser,
 * HKEY_LOCAL_MACHINE is $MONO_REGISTRY_PATH (default /etc/mono/registry)/LocalMachine.
 * A change notification polls the key's folder (and subfolders when asked) for changed
 * values.xml files (REG_NOTIFY_CHANGE_LAST_SET) and added or removed subkeys
 * (REG_NOTIFY_CHANGE_NAME); then it signals the event (an event of kernel32.c) or, when
 * synchronous, returns. Closing the key ends a pending notification by signalling it, as on
 * Windows.
 */
#define _GNU_SOURCE
#include "win32sim.h"
#include <dirent.h>
#include <pthread.h>
#include <pwd.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define HKEY_CURRENT_USER 0x80000001u
#define HKEY_LOCAL_MACHINE 0x80000002u
#define REG_NOTIFY_CHANGE_NAME 0x1u
#define REG_NOTIFY_CHANGE_LAST_SET 0x4u
#define RK_MAGIC 0x5245474Bu
#define POLL_MS 100
#define MAX_KEYS 256

typedef void *HKEY;

typedef struct {
    uint32_t magic;
    uint32_t mono_ref; /* always 0, as kernel32.c's handles */
    int refs, closed;
    char path[4096];
} regkey_t;

EXPORT BOOL SetEvent(HANDLE h);

static pthread_mutex_t keys_mu = PTHREAD_MUTEX_INITIALIZER;
static regkey_t *keys[MAX_KEYS];

static regkey_t *key_ref(HKEY h)
{
    regkey_t *k = NULL;
    pthread_mutex_lock(&keys_mu);
    for (int i = 0; i < MAX_KEYS; i++)
        if (keys[i] && keys[i] == h && !keys[i]->closed) { k = keys[i]; k->refs++; break; }
    pthread_mutex_unlock(&keys_mu);
    return k;
}

static void key_unref(regkey_t *k)
{
    pthread_mutex_lock(&keys_mu);
    if (--k->refs == 0) {
        for (int i = 0; i < MAX_KEYS; i++)
            if (keys[i] == k) keys[i] = NULL;
        free(k);
    }
    pthread_mutex_unlock(&keys_mu);
}

static int key_closed(regkey_t *k)
{
    pthread_mutex_lock(&keys_mu);
    int closed = k->closed;
    pthread_mutex_unlock(&keys_mu);
    return closed;
}

/* Folder of a predefined key, or of an open key; 0 when h is neither. */
static int base_path(HKEY h, char *out, size_t cap)
{
    uint64_t v = (uint64_t)(uintptr_t)h;
    if ((v >> 32) == 0xFFFFFFFFu || (v >> 32) == 0) {
        uint32_t low = (uint32_t)v;
        if (low == HKEY_CURRENT_USER) {
            const char *home = getenv("HOME");
            if (!home || !*home) {
                struct passwd *pw = getpwuid(getuid());
                home = pw ? pw->pw_dir : "/";
            }
            snprintf(out, cap, "%s/.mono/registry/CurrentUser", home);
            return 1;
        }
        if (low == HKEY_LOCAL_MACHINE) {
            const char *store = getenv("MONO_REGISTRY_PATH");
            snprintf(out, cap, "%s/LocalMachine", store && *store ? store : "/etc/mono/registry");
            return 1;
        }
    }
    regkey_t *k = key_ref(h);
    if (!k) return 0;
    snprintf(out, cap, "%s", k->path);
    key_unref(k);
    return 1;
}

/* Appends one subkey name to path, matching the folder name without regard to case. */
static int append_component(char *path, size_t cap, const char *name)
{
    DIR *d = opendir(path);
    if (!d) return 0;
    struct dirent *e;
    int found = 0;
    while ((e = readdir(d))) {
        if (strcasecmp(e->d_name, name) == 0) {
            size_t n = strlen(path);
            snprintf(path + n, cap - n, "/%s", e->d_name);
            found = 1;
            break;
        }
    }
    closedir(d);
    struct stat st;
    return found && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

EXPORT int32_t RegOpenKeyExW(HKEY hKey, const WCHAR *lpSubKey, DWORD ulOptions, DWORD samDesired, HKEY *phkResult)
{
    (void)ulOptions; (void)samDesired;
    char path[4096], sub[2048];
    if (!phkResult) return ERROR_INVALID_PARAMETER;
    if (!base_path(hKey, path, sizeof path)) return ERROR_INVALID_HANDLE;
    struct stat st;
    if (stat(path, &st) != 0) return ERROR_FILE_NOT_FOUND;

    sub[0] = 0;
    if (lpSubKey) utf16_to_utf8(lpSubKey, sub, sizeof sub);
    for (char *p = strtok(sub, "\\"); p; p = strtok(NULL, "\\"))
        if (*p && !append_component(path, sizeof path, p)) return ERROR_FILE_NOT_FOUND;

    regkey_t *k = calloc(1, sizeof *k);
    if (!k) return ERROR_NOT_ENOUGH_MEMORY;
    k->magic = RK_MAGIC;
    k->refs = 1;
    snprintf(k->path, sizeof k->path, "%s", path);
    pthread_mutex_lock(&keys_mu);
    int slot = -1;
    for (int i = 0; i < MAX_KEYS && slot < 0; i++)
        if (!keys[i]) slot = i;
    if (slot >= 0) keys[slot] = k;
    pthread_mutex_unlock(&keys_mu);
    if (slot < 0) { free(k); return ERROR_NOT_ENOUGH_MEMORY; }
    *phkResult = k;
    return ERROR_SUCCESS;
}

EXPORT int32_t RegCloseKey(HKEY hKey)
{
    regkey_t *k = key_ref(hKey);
    if (!k) return ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&keys_mu);
    k->closed = 1;
    k->refs--; /* the handle's own reference; key_ref's is dropped below */
    pthread_mutex_unlock(&keys_mu);
    key_unref(k);
    return ERROR_SUCCESS;
}

static uint64_t fnv(uint64_t h, const void *data, size_t n)
{
    const uint8_t *p = data;
    for (size_t i = 0; i < n; i++) { h ^= p[i]; h *= 1099511628211ull; }
    return h;
}

/* A fingerprint of what the filter watches; entries are summed so that folder order does not
 * matter. */
static uint64_t snapshot(const char *dir, int subtree, DWORD filter)
{
    uint64_t sum = 0;
    DIR *d = opendir(dir);
    if (!d) return 0x6E6F6E65ull; /* the key itself is gone */
    struct dirent *e;
    char path[4096];
    while ((e = readdir(d))) {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0) continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        struct stat st;
        if (stat(path, &st) != 0) continue;
        uint64_t h = 14695981039346656037ull;
        h = fnv(h, e->d_name, strlen(e->d_name));
        if (S_ISDIR(st.st_mode)) {
            if (filter & REG_NOTIFY_CHANGE_NAME) sum += h;
            if (subtree) sum += fnv(h, &(uint64_t){snapshot(path, 1, filter)}, 8);
        } else if ((filter & REG_NOTIFY_CHANGE_LAST_SET) && strcmp(e->d_name, "values.xml") == 0) {
            h = fnv(h, &st.st_mtim, sizeof st.st_mtim);
            h = fnv(h, &st.st_size, sizeof st.st_size);
            sum += h;
        }
    }
    closedir(d);
    return sum;
}

typedef struct {
    regkey_t *key;
    int subtree;
    DWORD filter;
    HANDLE event;
    uint64_t first;
} watch_t;

/* Waits until the watched tree differs from the first fingerprint or the key is closed. */
static void wait_change(watch_t *w)
{
    struct timespec ts = {0, POLL_MS * 1000000L};
    while (!key_closed(w->key) && snapshot(w->key->path, w->subtree, w->filter) == w->first)
        nanosleep(&ts, NULL);
}

static void *watch_thread(void *arg)
{
    watch_t *w = arg;
    wait_change(w);
    SetEvent(w->event);
    key_unref(w->key);
    free(w);
    return NULL;
}

EXPORT int32_t RegNotifyChangeKeyValue(HKEY hKey, BOOL bWatchSubtree, DWORD dwNotifyFilter, HANDLE hEvent, BOOL fAsynchronous)
{
    regkey_t *k = key_ref(hKey);
    if (!k) return ERROR_INVALID_HANDLE;
    if (fAsynchronous && !hEvent) { key_unref(k); return ERROR_INVALID_PARAMETER; }

    watch_t *w = calloc(1, sizeof *w);
    if (!w) { key_unref(k); return ERROR_NOT_ENOUGH_MEMORY; }
    w->key = k;
    w->subtree = bWatchSubtree != 0;
    w->filter = dwNotifyFilter;
    w->event = hEvent;
    w->first = snapshot(k->path, w->subtree, w->filter);

    if (!fAsynchronous) {
        wait_change(w);
        key_unref(k);
        free(w);
        return ERROR_SUCCESS;
    }

    pthread_t t;
    if (pthread_create(&t, NULL, watch_thread, w) != 0) {
        key_unref(k);
        free(w);
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    pthread_detach(t);
    return ERROR_SUCCESS;
}
