/* Stand-in for coredll.dll, the Windows CE system library, for the calls of it that the program
 * reaches on this host and that nothing catches. stubs/Stubs.csproj builds it as libcoredll.so
 * beside the program; src/App.config maps "coredll.dll", "CoreDll.dll" and "coredll" to it for
 * Mono. GlobalMemoryStatus: the memory figures come from the host. ShowWindow: minimizing the
 * main window on the host's display. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/resource.h>
#include <sys/sysinfo.h>

/* MEMORYSTATUS as the device lays it out: eight 32-bit words. */
typedef struct {
    uint32_t dwLength;
    uint32_t dwMemoryLoad;
    uint32_t dwTotalPhys;
    uint32_t dwAvailPhys;
    uint32_t dwTotalPageFile;
    uint32_t dwAvailPageFile;
    uint32_t dwTotalVirtual;
    uint32_t dwAvailVirtual;
} MEMORYSTATUS;

/* A byte count in a 32-bit field: larger counts read as 0xFFFFFFFF, the overflow mark. */
static uint32_t capped(unsigned long long bytes)
{
    return bytes > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)bytes;
}

/* A "Name:   value kB" line of a /proc file, in bytes; 0 when the line is not there. */
static unsigned long long proc_kb(const char *path, const char *name)
{
    char line[256];
    unsigned long long kb = 0;
    size_t length = strlen(name);
    FILE *file = fopen(path, "r");
    if (!file)
        return 0;
    while (fgets(line, sizeof line, file))
        if (strncmp(line, name, length) == 0 && line[length] == ':') {
            sscanf(line + length + 1, "%llu", &kb);
            break;
        }
    fclose(file);
    return kb * 1024;
}

void GlobalMemoryStatus(MEMORYSTATUS *status)
{
    struct sysinfo info;
    struct rlimit limit;
    unsigned long long total = 0, avail = 0, swapTotal = 0, swapFree = 0, space, used;

    if (sysinfo(&info) == 0) {
        total = (unsigned long long)info.totalram * info.mem_unit;
        avail = (unsigned long long)(info.freeram + info.bufferram) * info.mem_unit;
        swapTotal = (unsigned long long)info.totalswap * info.mem_unit;
        swapFree = (unsigned long long)info.freeswap * info.mem_unit;
    }
    /* The kernel's estimate of memory that can be had without swapping, where it gives one. */
    if (proc_kb("/proc/meminfo", "MemAvailable"))
        avail = proc_kb("/proc/meminfo", "MemAvailable");

    /* The process's address space: its limit, less what it has mapped. */
    space = (getrlimit(RLIMIT_AS, &limit) == 0 && limit.rlim_cur != RLIM_INFINITY)
        ? (unsigned long long)limit.rlim_cur : 0xFFFFFFFFull;
    used = proc_kb("/proc/self/status", "VmSize");

    status->dwLength = sizeof(MEMORYSTATUS);
    status->dwMemoryLoad = total ? (uint32_t)((total - avail) * 100 / total) : 0;
    status->dwTotalPhys = capped(total);
    status->dwAvailPhys = capped(avail);
    status->dwTotalPageFile = capped(swapTotal);
    status->dwAvailPageFile = capped(swapFree);
    status->dwTotalVirtual = capped(space);
    status->dwAvailVirtual = capped(space > used ? space - used : 0);
}

/* ShowWindow with SW_MINIMIZE, the one command the program gives (the start menu's Minimize
 * Window, on the main window). Under Mono a window's handle is its X window, so the window is
 * iconified on the host's display, as the device's shell minimizes it; the answer is whether it
 * was visible before. libX11 is the one Mono's windows use, opened when first needed (its
 * layout of XWindowAttributes is written out here, so no X headers are needed to build). */
#define SW_MINIMIZE 6

typedef struct {
    int x, y, width, height, border_width, depth;
    void *visual;
    unsigned long root;
    int class_, bit_gravity, win_gravity, backing_store;
    unsigned long backing_planes, backing_pixel;
    int save_under;
    unsigned long colormap;
    int map_installed, map_state;
    long all_event_masks, your_event_mask, do_not_propagate_mask;
    int override_redirect;
    void *screen;
} XWindowAttributes;

static int ignore_error(void *display, void *event)
{
    return 0;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    static void *x11;
    void *(*open_display)(const char *);
    int (*close_display)(void *);
    int (*default_screen)(void *);
    int (*get_attributes)(void *, unsigned long, XWindowAttributes *);
    int (*iconify)(void *, unsigned long, int);
    int (*sync)(void *, int);
    void *(*set_error_handler)(void *);
    void *display, *previous;
    XWindowAttributes attributes;
    int visible = 0;

    if (!x11 && !(x11 = dlopen("libX11.so.6", RTLD_LAZY)))
        return 0;
    open_display = dlsym(x11, "XOpenDisplay");
    close_display = dlsym(x11, "XCloseDisplay");
    default_screen = dlsym(x11, "XDefaultScreen");
    get_attributes = dlsym(x11, "XGetWindowAttributes");
    iconify = dlsym(x11, "XIconifyWindow");
    sync = dlsym(x11, "XSync");
    set_error_handler = dlsym(x11, "XSetErrorHandler");
    if (!(display = open_display(NULL)))
        return 0;
    /* A handle that is no window gives an X error: it is not a window, so nothing is shown. */
    previous = set_error_handler((void *)ignore_error);
    if (get_attributes(display, (unsigned long)hWnd, &attributes)) {
        visible = attributes.map_state != 0; /* IsUnmapped */
        if (nCmdShow == SW_MINIMIZE)
            iconify(display, (unsigned long)hWnd, default_screen(display));
    }
    sync(display, 0);
    set_error_handler(previous);
    close_display(display);
    return visible;
}
