/*
 * Stand-in for Windows, the MSVC C runtime and the C++ library, as the module calls them, on Linux.
 * Built into libwin32.so (cc -shared -fPIC). It exports only what the module calls.
 *
 * The module keeps pointers and handles in 32-bit fields, so the memory that it keeps comes from one
 * region below 2 GiB, and handles (files, FILE streams, events, searches) are small numbers.
 * A name that libc has too (malloc, fread, send ...) is renamed around the system headers, and its
 * export here calls this file's own helpers or a libc call of another name.
 */
#define _GNU_SOURCE
#define malloc crt_malloc_
#define calloc crt_calloc_
#define free crt_free_
#define abort crt_abort_
#define fread crt_fread_
#define fwrite crt_fwrite_
#define fopen crt_fopen_
#define fclose crt_fclose_
#define feof crt_feof_
#define ferror crt_ferror_
#define send crt_send_
#define recv crt_recv_
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <fcntl.h>
#include <unistd.h>
#include <pthread.h>
#include <poll.h>
#include <signal.h>
#include <time.h>
#include <dirent.h>
#include <fnmatch.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/socket.h>
#include <sys/time.h>
#undef malloc
#undef calloc
#undef free
#undef abort
#undef fread
#undef fwrite
#undef fopen
#undef fclose
#undef feof
#undef ferror
#undef send
#undef recv

typedef uint32_t DWORD;

static __thread DWORD last_error;
static __thread int wsa_error;

DWORD GetLastError(void) { return last_error; }

/* ---- memory below 2 GiB: power-of-two classes from one reserved region ---- */

static char *region, *region_top, *region_end;
static void *free_lists[32];
static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;

/* the largest free run that it finds below 2 GiB (the JIT keeps its code between 1 and 2 GiB) */
static void low_init(void)
{
    for (size_t size = 0x30000000u; size >= 0x4000000u && !region; size /= 2) {
        for (uintptr_t base = 0x10000000u; base + size <= 0x80000000u && !region; base += 0x4000000u) {
            void *p = mmap((void *)base, size, PROT_READ | PROT_WRITE,
                           MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0);
            if (p == (void *)base) {
                region = region_top = p;
                region_end = region + size;
            } else if (p != MAP_FAILED) {
                munmap(p, size);
            }
        }
    }
}

static void *low_alloc(size_t size)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, low_init);
    int cls = 4;
    while (((size_t)1 << cls) < size + 16) cls++;
    pthread_mutex_lock(&heap_lock);
    char *block = free_lists[cls];
    if (block) {
        free_lists[cls] = *(void **)(block + 16);
    } else if (region && (size_t)(region_end - region_top) >= ((size_t)1 << cls)) {
        block = region_top;
        region_top += (size_t)1 << cls;
    }
    pthread_mutex_unlock(&heap_lock);
    if (!block) return NULL;
    *(int *)block = cls;
    memset(block + 16, 0, ((size_t)1 << cls) - 16);
    return block + 16;
}

static void low_free(void *p)
{
    if (!p) return;
    char *block = (char *)p - 16;
    pthread_mutex_lock(&heap_lock);
    *(void **)p = free_lists[*(int *)block];
    free_lists[*(int *)block] = block;
    pthread_mutex_unlock(&heap_lock);
}

void *new(DWORD size) { return low_alloc(size); }
void delete(void *p) { low_free(p); }
void DeleteArray(void *p) { low_free(p); }
void *malloc(DWORD size) { return low_alloc(size); }
void *calloc(DWORD n, DWORD size) { return low_alloc((size_t)n * size); }
void free(void *p) { low_free(p); }

/* ---- std::string, 32-bit MSVC layout: 0 proxy, 4 buffer[16] or pointer, 20 size, 24 reserved ---- */

typedef struct { DWORD proxy; union { char buf[16]; DWORD ptr; } bx; DWORD size, res; } msvc_string;

msvc_string *StringConstruct(msvc_string *s, const char *text)
{
    size_t len = strlen(text);
    s->proxy = 0;
    s->size = (DWORD)len;
    if (len < 16) {
        s->res = 15;
        memcpy(s->bx.buf, text, len + 1);
    } else {
        char *p = low_alloc(len + 1);
        memcpy(p, text, len + 1);
        s->bx.ptr = (DWORD)(uintptr_t)p;
        s->res = (DWORD)len;
    }
    return s;
}

char *StringCStr(msvc_string *s) { return s->res < 16 ? s->bx.buf : (char *)(uintptr_t)s->bx.ptr; }

void StringDestroy(msvc_string *s)
{
    if (s->res >= 16) low_free((void *)(uintptr_t)s->bx.ptr);
    s->res = 15;
    s->size = 0;
    s->bx.buf[0] = 0;
}

/* a facet: 0 vtable, 4 references; the facet is handed back when none is left */
void *ReleaseFacet(void *facet)
{
    DWORD *refs = (DWORD *)((char *)facet + 4);
    if (0 < *refs && *refs < 0xFFFFFFFFu) --*refs;
    return *refs == 0 ? facet : NULL;
}

static pthread_mutex_t lockits[8];
static pthread_once_t lockits_once = PTHREAD_ONCE_INIT;

static void lockits_init(void)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    for (int i = 0; i < 8; i++) pthread_mutex_init(&lockits[i], &attr);
}

void EnterLockit(int kind) { pthread_once(&lockits_once, lockits_init); pthread_mutex_lock(&lockits[kind & 7]); }
void LeaveLockit(int kind) { pthread_mutex_unlock(&lockits[kind & 7]); }

/* ---- C runtime strings and time ---- */

char *NativeStrChr(char *s, int c) { return strchr(s, c); }
unsigned char *_mbsstr(unsigned char *s, unsigned char *p) { return (unsigned char *)strstr((char *)s, (char *)p); }
unsigned char *_mbsnbcpy(unsigned char *d, unsigned char *s, DWORD n) { return (unsigned char *)strncpy((char *)d, (char *)s, n); }

int strcpy_s(char *dst, DWORD size, const char *src)
{
    if (!dst || size == 0) return EINVAL;
    if (!src) { dst[0] = 0; return EINVAL; }
    if (strlen(src) >= size) { dst[0] = 0; return ERANGE; }
    strcpy(dst, src);
    return 0;
}

static __thread int *gmt;

int *_gmtime32(const int32_t *t)
{
    struct tm parts;
    time_t when = *t;
    if (*t < 0 || !gmtime_r(&when, &parts)) return NULL;
    if (!gmt) gmt = low_alloc(9 * sizeof(int));
    int values[9] = { parts.tm_sec, parts.tm_min, parts.tm_hour, parts.tm_mday, parts.tm_mon,
                      parts.tm_year, parts.tm_wday, parts.tm_yday, parts.tm_isdst };
    memcpy(gmt, values, sizeof values);
    return gmt;
}

static void *cookie(void)
{
    static uintptr_t value;
    if (!value) value = ((uintptr_t)getpid() << 17 ^ (uintptr_t)time(NULL) ^ (uintptr_t)&value) | 1;
    return (void *)value;
}

void *_encode_pointer(void *p) { return (void *)((uintptr_t)p ^ (uintptr_t)cookie()); }
void *_decode_pointer(void *p) { return (void *)((uintptr_t)p ^ (uintptr_t)cookie()); }
void *_encoded_null(void) { return _encode_pointer(NULL); }
void _cexit(void) { fflush(NULL); }
void abort(void) { signal(SIGABRT, SIG_DFL); raise(SIGABRT); _exit(3); }
void _endthread(void) { }
int SendMessageA(void *hwnd, DWORD msg, DWORD wparam, int lparam) { return 0; }
void Sleep(DWORD ms) { struct timespec t = { ms / 1000, (long)(ms % 1000) * 1000000 }; nanosleep(&t, NULL); }

/* ---- handles: files (also FILE streams), events, searches ---- */

enum { H_FREE, H_FILE, H_EVENT, H_FIND };

typedef struct {
    int kind, fd, eof, err, manual, signaled;
    pthread_cond_t cond;
    DIR *dir;
    char path[260], pattern[260];
} handle;

static handle handles[1024];
static pthread_mutex_t handle_lock = PTHREAD_MUTEX_INITIALIZER;

static uintptr_t handle_new(int kind, int fd)
{
    pthread_mutex_lock(&handle_lock);
    for (int i = 0; i < 1024; i++) {
        if (handles[i].kind == H_FREE) {
            memset(&handles[i], 0, sizeof handles[i]);
            handles[i].kind = kind;
            handles[i].fd = fd;
            pthread_mutex_unlock(&handle_lock);
            return (uintptr_t)(i + 1) * 4;
        }
    }
    pthread_mutex_unlock(&handle_lock);
    return 0;
}

static handle *handle_get(uintptr_t h, int kind)
{
    if (h < 4 || h > 4096 || h % 4 || handles[h / 4 - 1].kind != kind) {
        last_error = 6; /* ERROR_INVALID_HANDLE */
        return NULL;
    }
    return &handles[h / 4 - 1];
}

int CloseHandle(void *h)
{
    handle *p = handle_get((uintptr_t)h, H_FILE);
    if (!p) p = handle_get((uintptr_t)h, H_EVENT);
    if (!p) return 0;
    if (p->kind == H_FILE) close(p->fd);
    else pthread_cond_destroy(&p->cond);
    p->kind = H_FREE;
    return 1;
}

DWORD SetFilePointer(void *h, int32_t low, int32_t *high, DWORD method)
{
    handle *p = handle_get((uintptr_t)h, H_FILE);
    off_t distance = high ? (off_t)((uint64_t)(uint32_t)*high << 32 | (uint32_t)low) : low;
    off_t at = p ? lseek(p->fd, distance, method == 0 ? SEEK_SET : method == 1 ? SEEK_CUR : SEEK_END) : -1;
    if (at < 0) { last_error = 131; return 0xFFFFFFFFu; }
    if (high) *high = (int32_t)(at >> 32);
    return (DWORD)at;
}

static DWORD win_error(int e)
{
    return e == ENOENT ? 2 : e == ENOTDIR ? 3 : e == EACCES ? 5 : e == EEXIST ? 183 : 31;
}

int CreateDirectoryA(const char *path, void *sa)
{
    if (mkdir(path, 0777) == 0) return 1;
    last_error = win_error(errno);
    return 0;
}

int SetCurrentDirectoryA(const char *path)
{
    if (chdir(path) == 0) return 1;
    last_error = win_error(errno);
    return 0;
}

DWORD GetCurrentDirectoryA(DWORD size, char *buf)
{
    char here[4096];
    if (!getcwd(here, sizeof here)) return 0;
    if (strlen(here) >= size) return (DWORD)strlen(here) + 1;
    strcpy(buf, here);
    return (DWORD)strlen(here);
}

/* <path>\<first three of prefix><unique in hex>.TMP; made on disk when unique is 0 */
DWORD GetTempFileNameA(const char *path, const char *prefix, DWORD unique, char *name)
{
    size_t n = strlen(path);
    const char *sep = n && (path[n - 1] == '/' || path[n - 1] == '\\') ? "" : "/";
    if (unique) {
        sprintf(name, "%s%s%.3s%X.TMP", path, sep, prefix, unique & 0xFFFF);
        return unique & 0xFFFF;
    }
    DWORD start = (DWORD)(time(NULL) ^ getpid()) & 0xFFFF;
    for (DWORD i = 0; i < 0xFFFF; i++) {
        DWORD u = (start + i) % 0xFFFF + 1;
        sprintf(name, "%s%s%.3s%X.TMP", path, sep, prefix, u);
        int fd = open(name, O_CREAT | O_EXCL | O_WRONLY, 0666);
        if (fd >= 0) { close(fd); return u; }
        if (errno != EEXIST) break;
    }
    last_error = win_error(errno);
    return 0;
}

/* ---- sockets: the handle is the socket's descriptor ---- */

static int wsa_of(int e)
{
    return e == EAGAIN || e == EWOULDBLOCK ? 10035 : e == ECONNRESET || e == EPIPE ? 10054
         : e == ENOTCONN ? 10057 : e == EBADF || e == ENOTSOCK ? 10038 : e == EINTR ? 10004 : 10022;
}

int send(DWORD s, const char *buf, int len, int flags)
{
    ssize_t n = sendto((int)s, buf, (size_t)len, flags | MSG_NOSIGNAL, NULL, 0);
    if (n < 0) { wsa_error = wsa_of(errno); return -1; }
    return (int)n;
}

int recv(DWORD s, char *buf, int len, int flags)
{
    ssize_t n = recvfrom((int)s, buf, (size_t)len, flags, NULL, NULL);
    if (n < 0) { wsa_error = wsa_of(errno); return -1; }
    return (int)n;
}

int WSAGetLastError(void) { return wsa_error; }

/* ---- FILE streams, as handles of files ---- */

void *fopen(const char *name, const char *mode)
{
    int flags = strchr(mode, '+') ? O_RDWR : mode[0] == 'r' ? O_RDONLY : O_WRONLY;
    if (mode[0] == 'w') flags |= O_CREAT | O_TRUNC;
    if (mode[0] == 'a') flags |= O_CREAT | O_APPEND;
    int fd = open(name, flags, 0666);
    if (fd < 0) return NULL;
    uintptr_t h = handle_new(H_FILE, fd);
    if (!h) close(fd);
    return (void *)h;
}

int fclose(void *f) { return CloseHandle(f) ? 0 : -1; }

DWORD fread(void *buf, DWORD size, DWORD count, void *f)
{
    handle *p = handle_get((uintptr_t)f, H_FILE);
    size_t want = (size_t)size * count, got = 0;
    if (!p || !want) return 0;
    while (got < want) {
        ssize_t n = read(p->fd, (char *)buf + got, want - got);
        if (n == 0) { p->eof = 1; break; }
        if (n < 0) { p->err = 1; break; }
        got += (size_t)n;
    }
    return (DWORD)(got / size);
}

DWORD fwrite(const void *buf, DWORD size, DWORD count, void *f)
{
    handle *p = handle_get((uintptr_t)f, H_FILE);
    size_t want = (size_t)size * count, put = 0;
    if (!p || !want) return 0;
    while (put < want) {
        ssize_t n = write(p->fd, (const char *)buf + put, want - put);
        if (n <= 0) { p->err = 1; break; }
        put += (size_t)n;
    }
    return (DWORD)(put / size);
}

int feof(void *f) { handle *p = handle_get((uintptr_t)f, H_FILE); return p ? p->eof : 0; }
int ferror(void *f) { handle *p = handle_get((uintptr_t)f, H_FILE); return p ? p->err : 0; }
int _fileno(void *f) { handle *p = handle_get((uintptr_t)f, H_FILE); return p ? p->fd : -1; }
int _filelength(int fd) { struct stat st; return fstat(fd, &st) == 0 ? (int)st.st_size : -1; }
int _mkdir(const char *path) { return mkdir(path, 0777) == 0 ? 0 : -1; }

/* ---- _findfirst32: 0 attrib, 4 time_create, 8 time_access, 12 time_write, 16 size, 20 name[260] ---- */

typedef struct { DWORD attrib; int32_t created, accessed, written; DWORD size; char name[260]; } finddata32;

static int find_next(handle *p, finddata32 *data)
{
    struct dirent *entry;
    while ((entry = readdir(p->dir))) {
        if (fnmatch(p->pattern, entry->d_name, 0) != 0) continue;
        char full[4096];
        struct stat st;
        snprintf(full, sizeof full, "%s/%s", p->path, entry->d_name);
        if (stat(full, &st) != 0) continue;
        data->attrib = S_ISDIR(st.st_mode) ? 0x10 : 0x20;
        data->created = (int32_t)st.st_ctime;
        data->accessed = (int32_t)st.st_atime;
        data->written = (int32_t)st.st_mtime;
        data->size = (DWORD)st.st_size;
        snprintf(data->name, sizeof data->name, "%s", entry->d_name);
        return 0;
    }
    errno = ENOENT;
    return -1;
}

int _findclose(int h)
{
    handle *p = handle_get((uintptr_t)h, H_FIND);
    if (!p) return -1;
    closedir(p->dir);
    p->kind = H_FREE;
    return 0;
}

int _findfirst32(const char *spec, finddata32 *data)
{
    const char *slash = strrchr(spec, '/'), *back = strrchr(spec, '\\');
    if (back > slash) slash = back;
    const char *pattern = slash ? slash + 1 : spec;
    uintptr_t h = handle_new(H_FIND, -1);
    handle *p = handle_get(h, H_FIND);
    if (!p) return -1;
    snprintf(p->path, sizeof p->path, "%.*s", slash ? (int)(slash - spec) : 1, slash ? spec : ".");
    snprintf(p->pattern, sizeof p->pattern, "%s", strcmp(pattern, "*.*") == 0 ? "*" : pattern);
    p->dir = opendir(p->path);
    if (!p->dir) { p->kind = H_FREE; return -1; }
    if (find_next(p, data) != 0) { _findclose((int)h); return -1; }
    return (int)h;
}

int _findnext32(int h, finddata32 *data)
{
    handle *p = handle_get((uintptr_t)h, H_FIND);
    return p ? find_next(p, data) : -1;
}

typedef struct { void (*proc)(void *); void *arg; } thread_start;

static void *thread_main(void *arg)
{
    thread_start start = *(thread_start *)arg;
    low_free(arg);
    start.proc(start.arg);
    return NULL;
}

uintptr_t _beginthread(void (*proc)(void *), DWORD stack, void *arg)
{
    pthread_t thread;
    thread_start *start = low_alloc(sizeof *start);
    start->proc = proc;
    start->arg = arg;
    if (pthread_create(&thread, NULL, thread_main, start) != 0) { low_free(start); return (uintptr_t)-1; }
    pthread_detach(thread);
    return (uintptr_t)thread;
}

/* ---- Win32 files ---- */

void *CreateFileA(const char *name, DWORD access, DWORD share, void *sa, DWORD disposition, DWORD attributes, void *model)
{
    int flags = (access & 0x40000000u) ? ((access & 0x80000000u) ? O_RDWR : O_WRONLY) : O_RDONLY;
    static const int dispositions[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    flags |= disposition <= 5 ? dispositions[disposition] : 0;
    int fd = open(name, flags, 0666);
    if (fd < 0) { last_error = win_error(errno); return (void *)(intptr_t)-1; }
    uintptr_t h = handle_new(H_FILE, fd);
    if (!h) { close(fd); return (void *)(intptr_t)-1; }
    return (void *)h;
}

int ReadFile(void *h, void *buf, DWORD want, DWORD *got, void *overlapped)
{
    handle *p = handle_get((uintptr_t)h, H_FILE);
    ssize_t n = p ? read(p->fd, buf, want) : -1;
    if (got) *got = n > 0 ? (DWORD)n : 0;
    return n >= 0;
}

int WriteFile(void *h, const void *buf, DWORD want, DWORD *put, void *overlapped)
{
    handle *p = handle_get((uintptr_t)h, H_FILE);
    ssize_t n = p ? write(p->fd, buf, want) : -1;
    if (put) *put = n > 0 ? (DWORD)n : 0;
    return n >= 0;
}

DWORD GetFileType(void *h)
{
    handle *p = handle_get((uintptr_t)h, H_FILE);
    struct stat st;
    if (!p || fstat(p->fd, &st) != 0) return 0;
    return S_ISREG(st.st_mode) ? 1 : S_ISCHR(st.st_mode) ? 2 : 3;
}

void *GetCurrentProcess(void) { return (void *)(intptr_t)-1; }

int DuplicateHandle(void *from, void *h, void *to, void **copy, DWORD access, int inherit, DWORD options)
{
    handle *p = handle_get((uintptr_t)h, H_FILE);
    int fd = p ? dup(p->fd) : -1;
    uintptr_t dup_handle = fd >= 0 ? handle_new(H_FILE, fd) : 0;
    if (!dup_handle) { if (fd >= 0) close(fd); return 0; }
    *copy = (void *)dup_handle;
    return 1;
}

/* FILETIME: 100 ns since 1601; DOS date and time are taken as UTC */
int DosDateTimeToFileTime(unsigned short date, unsigned short time_of_day, uint64_t *filetime)
{
    struct tm parts = { 0 };
    parts.tm_year = (date >> 9) + 80;
    parts.tm_mon = ((date >> 5) & 15) - 1;
    parts.tm_mday = date & 31;
    parts.tm_hour = time_of_day >> 11;
    parts.tm_min = (time_of_day >> 5) & 63;
    parts.tm_sec = (time_of_day & 31) * 2;
    *filetime = ((uint64_t)timegm(&parts) + 11644473600ull) * 10000000ull;
    return 1;
}

int SetFileTime(void *h, const uint64_t *created, const uint64_t *accessed, const uint64_t *written)
{
    handle *p = handle_get((uintptr_t)h, H_FILE);
    struct timespec times[2] = { { 0, UTIME_OMIT }, { 0, UTIME_OMIT } };
    const uint64_t *given[2] = { accessed, written };
    for (int i = 0; i < 2; i++) {
        if (given[i]) {
            times[i].tv_sec = (time_t)(*given[i] / 10000000ull) - 11644473600ll;
            times[i].tv_nsec = (long)(*given[i] % 10000000ull) * 100;
        }
    }
    return p && futimens(p->fd, times) == 0;
}

/* ---- events ---- */

void *CreateEventA(void *sa, int manual, int initial, const char *name)
{
    uintptr_t h = handle_new(H_EVENT, -1);
    handle *p = handle_get(h, H_EVENT);
    if (!p) return NULL;
    p->manual = manual;
    p->signaled = initial;
    pthread_cond_init(&p->cond, NULL);
    return (void *)h;
}

int SetEvent(void *h)
{
    handle *p = handle_get((uintptr_t)h, H_EVENT);
    if (!p) return 0;
    pthread_mutex_lock(&handle_lock);
    p->signaled = 1;
    pthread_cond_broadcast(&p->cond);
    pthread_mutex_unlock(&handle_lock);
    return 1;
}

DWORD WaitForSingleObject(void *h, DWORD ms)
{
    handle *p = handle_get((uintptr_t)h, H_EVENT);
    if (!p) return 0xFFFFFFFFu;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += ms / 1000;
    until.tv_nsec += (long)(ms % 1000) * 1000000;
    if (until.tv_nsec >= 1000000000) { until.tv_sec++; until.tv_nsec -= 1000000000; }
    pthread_mutex_lock(&handle_lock);
    int timed_out = 0;
    while (!p->signaled && !timed_out) {
        if (ms == 0xFFFFFFFFu) pthread_cond_wait(&p->cond, &handle_lock);
        else timed_out = pthread_cond_timedwait(&p->cond, &handle_lock, &until) == ETIMEDOUT;
    }
    int got = p->signaled;
    if (got && !p->manual) p->signaled = 0;
    pthread_mutex_unlock(&handle_lock);
    return got ? 0 : 258;
}

/* ---- the service control manager, a host: control codes come from standard input ---- */

typedef struct { char *name; void (*proc)(DWORD, char **); } service_entry;

static void (*service_handler)(DWORD);
static DWORD service_state;
static pthread_mutex_t service_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t service_changed = PTHREAD_COND_INITIALIZER;

void *RegisterServiceCtrlHandlerA(const char *name, void (*handler)(DWORD))
{
    pthread_mutex_lock(&service_lock);
    service_handler = handler;
    pthread_cond_broadcast(&service_changed);
    pthread_mutex_unlock(&service_lock);
    return (void *)(uintptr_t)1;
}

int SetServiceStatus(void *h, const DWORD *status)
{
    static const char *names[] = { "", "SERVICE_STOPPED", "SERVICE_START_PENDING", "SERVICE_STOP_PENDING",
        "SERVICE_RUNNING", "SERVICE_CONTINUE_PENDING", "SERVICE_PAUSE_PENDING", "SERVICE_PAUSED" };
    if ((uintptr_t)h != 1 || status[1] < 1 || status[1] > 7) { last_error = 6; return 0; }
    printf("%s\n", names[status[1]]);
    fflush(stdout);
    pthread_mutex_lock(&service_lock);
    service_state = status[1];
    pthread_cond_broadcast(&service_changed);
    pthread_mutex_unlock(&service_lock);
    return 1;
}

static void *service_main(void *arg)
{
    service_entry *entry = arg;
    char *argv[2] = { entry->name, NULL };
    entry->proc(1, argv);
    return NULL;
}

/* hands one control code to the handler once the service has started; none while it stops, as Windows */
static void service_control(DWORD code)
{
    pthread_mutex_lock(&service_lock);
    while ((!service_handler || service_state == 0 || service_state == 2) && service_state != 1)
        pthread_cond_wait(&service_changed, &service_lock);
    void (*handler)(DWORD) = service_state == 1 || service_state == 3 ? NULL : service_handler;
    pthread_mutex_unlock(&service_lock);
    if (handler) handler(code);
}

int StartServiceCtrlDispatcherA(service_entry *table)
{
    pthread_t thread;
    if (!table || !table[0].proc) { last_error = 87; return 0; }
    service_state = 0;
    service_handler = NULL;
    if (pthread_create(&thread, NULL, service_main, table) != 0) { last_error = 8; return 0; }
    char line[64];
    size_t used = 0;
    int input = 1;
    for (;;) {
        pthread_mutex_lock(&service_lock);
        int stopped = service_state == 1;
        pthread_mutex_unlock(&service_lock);
        if (stopped) break;
        struct pollfd in = { 0, POLLIN, 0 };
        if (!input || poll(&in, 1, 50) <= 0) {
            if (!input) Sleep(50);
            continue;
        }
        char c;
        ssize_t n = read(0, &c, 1);
        if (n <= 0) {
            input = 0;
            service_control(1);
        } else if (c == '\n') {
            line[used] = 0;
            used = 0;
            if (line[0]) service_control((DWORD)strtoul(line, NULL, 10));
        } else if (used < sizeof line - 1) {
            line[used++] = c;
        }
    }
    pthread_join(thread, NULL);
    return 1;
}
