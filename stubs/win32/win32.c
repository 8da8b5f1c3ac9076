/* Stand-in for the kernel32.dll and user32.dll calls of 017_TableService under Mono (its App.config maps both here
 * with <dllmap>). Named events work across processes: an event is a small file in $TMPDIR (or /tmp) holding its state,
 * and every open handle keeps a shared lock on it, so the event exists while a live process holds a handle to it.
 * Window calls find no window and do nothing. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <time.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

/* state[0]: signalled, state[1]: manual reset */
typedef struct { int fd; } event_t;

static int event_open(const char *name, int create)
{
    char path[4096];
    const char *dir = getenv("TMPDIR");
    size_t n;
    if (name == NULL)
        return -1;
    if (dir == NULL || *dir == 0)
        dir = "/tmp";
    n = (size_t)snprintf(path, sizeof path, "%s/win32-event-%u-", dir, (unsigned)getuid());
    for (; *name && n + 1 < sizeof path; name++)
        path[n++] = (*name == '/' || *name == '\\') ? '_' : *name;
    path[n] = 0;
    return open(path, create ? O_RDWR | O_CREAT | O_CLOEXEC : O_RDWR | O_CLOEXEC, 0600);
}

static void *event_handle(int fd)
{
    event_t *e = malloc(sizeof *e);
    e->fd = fd;
    return e;
}

/* Takes the shared lock of a handle; returns 1 when no other handle held the event. */
static int event_hold(int fd)
{
    int alone = flock(fd, LOCK_EX | LOCK_NB) == 0;
    flock(fd, LOCK_SH);
    return alone;
}

void *CreateEvent(void *attributes, int manualReset, int initialState, const char *name)
{
    int fd = event_open(name, 1);
    if (fd < 0)
        return NULL;
    if (flock(fd, LOCK_EX | LOCK_NB) == 0) {
        /* nobody holds it: a new event (a file left by ended processes is reused) */
        char state[2] = { (char)(initialState != 0), (char)(manualReset != 0) };
        if (pwrite(fd, state, 2, 0) != 2) {
            close(fd);
            return NULL;
        }
    }
    flock(fd, LOCK_SH);
    return event_handle(fd);
}

void *OpenEvent(uint32_t desiredAccess, int inheritHandle, const char *name)
{
    int fd = event_open(name, 0);
    if (fd < 0)
        return NULL;
    if (event_hold(fd)) {
        /* the file is left from processes that ended: the event no longer exists */
        close(fd);
        return NULL;
    }
    return event_handle(fd);
}

static int event_set(void *handle, char value)
{
    event_t *e = handle;
    return e != NULL && e->fd >= 0 && pwrite(e->fd, &value, 1, 0) == 1;
}

int SetEvent(void *handle)
{
    return event_set(handle, 1);
}

int ResetEvent(void *handle)
{
    return event_set(handle, 0);
}

/* A wait also ends when the runtime shuts down (Environment.Exit), which waits for the calls of other threads to return;
 * on Windows, ending the process ends the waiting thread. */
uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
    event_t *e = handle;
    struct timespec pause = { 0, 20 * 1000 * 1000 };
    uint32_t waited = 0;
    char state[2];
    int (*shutting_down)(void) = (int (*)(void))dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
    for (;;) {
        if (e == NULL || e->fd < 0 || pread(e->fd, state, 2, 0) != 2 || (shutting_down != NULL && shutting_down()))
            return WAIT_FAILED;
        if (state[0]) {
            if (!state[1])
                event_set(handle, 0);
            return WAIT_OBJECT_0;
        }
        if (milliseconds != INFINITE && waited >= milliseconds)
            return WAIT_TIMEOUT;
        nanosleep(&pause, NULL);
        waited += 20;
    }
}

/* The handle's memory stays, so a thread still waiting on it sees a failed wait. */
int CloseHandle(void *handle)
{
    event_t *e = handle;
    if (e == NULL || e->fd < 0)
        return 0;
    close(e->fd);
    e->fd = -1;
    return 1;
}

/* user32: there are no windows here */
void *FindWindow(const char *className, const char *windowName) { return NULL; }
void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowTitle) { return NULL; }
int ShowWindow(void *hwnd, int cmdShow) { return 0; }
int PostMessage(void *hwnd, uint32_t msg, int wParam, int lParam) { return 0; }
int SetLayeredWindowAttributes(void *hwnd, uint32_t colorKey, uint8_t alpha, uint32_t flags) { return 0; }
int EnumThreadWindows(int threadId, void *enumProc, void *lParam) { return 1; }
uint32_t GetWindowThreadProcessId(void *hwnd, int *processId) { return 0; }
int ShutdownBlockReasonCreate(void *hwnd, const uint16_t *reason) { return 0; }
int ShutdownBlockReasonDestroy(void *hwnd) { return 0; }

int GetWindowText(void *hwnd, char *text, int count)
{
    if (text != NULL && count > 0)
        text[0] = 0;
    return 0;
}
