/* Stand-in for coredll.dll, the Windows CE system library, for the calls of it that the program
 * reaches on this host and that nothing catches. stubs/Stubs.csproj builds it as libcoredll.so
 * beside the program; src/App.config maps "coredll.dll", "CoreDll.dll" and "coredll" to it for
 * Mono. GlobalMemoryStatus: the memory figures come from the host. ShowWindow: minimizing the
 * main window on the host's display. The GDI calls of the map's terrain layer (CreateCompatibleDC,
 * SelectObject, StretchBlt, CreatePatternBrush, Polygon, DeleteObject, DeleteDC): done with cairo
 * on the surfaces of Mono's graphics and bitmaps. */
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

/* The GDI calls of the terrain layer (Mapping/TerrainRendering), on the render thread. Under Mono
 * an HDC from Graphics.GetHdc is the libgdiplus graphics, whose first pointer-sized field after
 * its back-end tag is its cairo context (as Garvelix.Win32.BitBlt reads it), and an HBITMAP from
 * Bitmap.GetHbitmap is a libgdiplus bitmap. The work is done by cairo on their surfaces, in device
 * pixels as GDI draws (the graphics' transform and clip are not applied). A memory DC made here
 * starts with the same two fields, so BitBlt finds the surface of the bitmap selected into it;
 * a brush selected into a graphics HDC is remembered here, since the graphics can't hold it. */
#include <pthread.h>
#include <stdlib.h>

#define SRCCOPY 0x00CC0020u

typedef struct { int x, y; } POINT;

typedef struct {
    int backend;            /* as the libgdiplus graphics begins */
    void *ct;               /* cairo context on the selected bitmap's surface */
    void *graphics;         /* libgdiplus graphics of the selected bitmap, or NULL */
    void *selected;         /* the selected bitmap, or the DC's own one-pixel bitmap */
    void *own_surface;      /* that one-pixel bitmap */
} MemoryDC;

typedef struct { void *surface; } PatternBrush;  /* a copy of the brush's bitmap */

typedef struct Binding { void *dc, *brush; struct Binding *next; } Binding;

static pthread_mutex_t gdi_lock = PTHREAD_MUTEX_INITIALIZER;
static Binding *bindings;       /* brushes selected into graphics HDCs */
static char stock_brush;        /* the brush a DC holds before one is selected */
static char own_bitmap;         /* the bitmap a memory DC holds before one is selected */

static struct {
    void *(*get_target)(void *);
    void *(*create)(void *);
    void (*destroy)(void *);
    void *(*image_surface_create)(int, int, int);
    int (*image_surface_get_width)(void *);
    int (*image_surface_get_height)(void *);
    void (*surface_destroy)(void *);
    void (*surface_flush)(void *);
    void (*surface_mark_dirty)(void *);
    void (*set_operator)(void *, int);
    void (*set_source_surface)(void *, void *, double, double);
    void (*set_source_rgb)(void *, double, double, double);
    void *(*get_source)(void *);
    void (*pattern_set_extend)(void *, int);
    void (*pattern_set_filter)(void *, int);
    void (*set_fill_rule)(void *, int);
    void (*set_line_width)(void *, double);
    void (*rectangle)(void *, double, double, double, double);
    void (*move_to)(void *, double, double);
    void (*line_to)(void *, double, double);
    void (*close_path)(void *);
    void (*translate)(void *, double, double);
    void (*scale)(void *, double, double);
    void (*fill)(void *);
    void (*fill_preserve)(void *);
    void (*stroke)(void *);
    void (*paint)(void *);
    int (*GetImageGraphicsContext)(void *, void **);
    int (*DeleteGraphics)(void *);
    int (*DisposeImage)(void *);
} gdi;

#define CAIRO_FORMAT_ARGB32 0
#define CAIRO_OPERATOR_SOURCE 1
#define CAIRO_EXTEND_REPEAT 1
#define CAIRO_FILTER_NEAREST 3
#define CAIRO_FILL_RULE_EVEN_ODD 1

static int gdi_ready(void)
{
    static int ready = -1;
    void *cairo, *gdiplus;
    if (ready >= 0)
        return ready;
    ready = 0;
    if (!(cairo = dlopen("libcairo.so.2", RTLD_LAZY)) || !(gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY)))
        return 0;
#define CAIRO(name) if (!(*(void **)&gdi.name = dlsym(cairo, "cairo_" #name))) return 0
#define GDIP(name) if (!(*(void **)&gdi.name = dlsym(gdiplus, "Gdip" #name))) return 0
    CAIRO(get_target); CAIRO(create); CAIRO(destroy); CAIRO(image_surface_create);
    CAIRO(image_surface_get_width); CAIRO(image_surface_get_height); CAIRO(surface_destroy);
    CAIRO(surface_flush); CAIRO(surface_mark_dirty); CAIRO(set_operator); CAIRO(set_source_surface);
    CAIRO(set_source_rgb); CAIRO(get_source); CAIRO(pattern_set_extend); CAIRO(pattern_set_filter);
    CAIRO(set_fill_rule); CAIRO(set_line_width); CAIRO(rectangle); CAIRO(move_to); CAIRO(line_to);
    CAIRO(close_path); CAIRO(translate); CAIRO(scale); CAIRO(fill); CAIRO(fill_preserve);
    CAIRO(stroke); CAIRO(paint);
    GDIP(GetImageGraphicsContext); GDIP(DeleteGraphics); GDIP(DisposeImage);
    return ready = 1;
}

/* Objects made here carry their address in this list, to tell them from libgdiplus's. */
typedef struct Made { void *object; int brush; struct Made *next; } Made;
static Made *made;

static void remember(void *object, int brush)
{
    Made *entry = malloc(sizeof *entry);
    entry->object = object;
    entry->brush = brush;
    entry->next = made;
    made = entry;
}

static int kind(void *object) /* 0 not made here, 1 memory DC, 2 brush */
{
    Made *entry;
    for (entry = made; entry; entry = entry->next)
        if (entry->object == object)
            return entry->brush ? 2 : 1;
    return 0;
}

static void forget(void *object)
{
    Made **entry, *gone;
    for (entry = &made; *entry; entry = &(*entry)->next)
        if ((*entry)->object == object) {
            gone = *entry;
            *entry = gone->next;
            free(gone);
            return;
        }
}

/* The surface an HDC draws on: a memory DC's selected bitmap, or the libgdiplus graphics'. */
static void *dc_surface(void *hdc)
{
    void *ct = kind(hdc) == 1 ? ((MemoryDC *)hdc)->ct : ((void **)hdc)[1];
    return ct ? gdi.get_target(ct) : NULL;
}

void *CreateCompatibleDC(void *hdc)
{
    MemoryDC *dc;
    if (!gdi_ready())
        return NULL;
    pthread_mutex_lock(&gdi_lock);
    dc = calloc(1, sizeof *dc);
    dc->own_surface = gdi.image_surface_create(CAIRO_FORMAT_ARGB32, 1, 1);
    dc->ct = gdi.create(dc->own_surface);
    dc->selected = &own_bitmap;
    remember(dc, 0);
    pthread_mutex_unlock(&gdi_lock);
    return dc;
}

int DeleteDC(void *hdc)
{
    MemoryDC *dc = hdc;
    pthread_mutex_lock(&gdi_lock);
    if (kind(hdc) != 1) {
        pthread_mutex_unlock(&gdi_lock);
        return 0;
    }
    forget(dc);
    gdi.destroy(dc->ct);
    if (dc->graphics)
        gdi.DeleteGraphics(dc->graphics);
    gdi.surface_destroy(dc->own_surface);
    free(dc);
    pthread_mutex_unlock(&gdi_lock);
    return 1;
}

void *CreatePatternBrush(void *hbitmap)
{
    void *graphics = NULL, *source, *copy, *ct;
    PatternBrush *brush;
    if (!gdi_ready() || !hbitmap || gdi.GetImageGraphicsContext(hbitmap, &graphics) != 0)
        return NULL;
    source = gdi.get_target(((void **)graphics)[1]);
    gdi.surface_flush(source);
    copy = gdi.image_surface_create(CAIRO_FORMAT_ARGB32, gdi.image_surface_get_width(source), gdi.image_surface_get_height(source));
    ct = gdi.create(copy);
    gdi.set_operator(ct, CAIRO_OPERATOR_SOURCE);
    gdi.set_source_surface(ct, source, 0, 0);
    gdi.paint(ct);
    gdi.destroy(ct);
    gdi.DeleteGraphics(graphics);
    brush = malloc(sizeof *brush);
    brush->surface = copy;
    pthread_mutex_lock(&gdi_lock);
    remember(brush, 1);
    pthread_mutex_unlock(&gdi_lock);
    return brush;
}

/* Selects a bitmap into a memory DC, or a brush into any DC; gives back what was selected. */
void *SelectObject(void *hdc, void *object)
{
    void *previous = NULL, *graphics = NULL;
    Binding **binding, *bound;
    if (!gdi_ready() || !hdc || !object)
        return NULL;
    pthread_mutex_lock(&gdi_lock);
    if (kind(object) == 2 || object == &stock_brush) {
        for (binding = &bindings; *binding && (*binding)->dc != hdc; binding = &(*binding)->next)
            ;
        previous = *binding ? (*binding)->brush : &stock_brush;
        if (*binding && object == &stock_brush) {
            bound = *binding;
            *binding = bound->next;
            free(bound);
        } else if (*binding)
            (*binding)->brush = object;
        else if (object != &stock_brush) {
            bound = malloc(sizeof *bound);
            bound->dc = hdc;
            bound->brush = object;
            bound->next = bindings;
            bindings = bound;
        }
    } else if (kind(hdc) == 1) {
        MemoryDC *dc = hdc;
        if (object != &own_bitmap && gdi.GetImageGraphicsContext(object, &graphics) != 0) {
            pthread_mutex_unlock(&gdi_lock);
            return NULL;
        }
        previous = dc->selected;
        gdi.destroy(dc->ct);
        if (dc->graphics)
            gdi.DeleteGraphics(dc->graphics);
        dc->graphics = graphics;
        dc->selected = object;
        dc->ct = gdi.create(graphics ? gdi.get_target(((void **)graphics)[1]) : dc->own_surface);
    }
    pthread_mutex_unlock(&gdi_lock);
    return previous;
}

/* Deletes a brush made here, or a bitmap from Bitmap.GetHbitmap. */
int DeleteObject(void *object)
{
    PatternBrush *brush = object;
    if (!gdi_ready() || !object)
        return 0;
    pthread_mutex_lock(&gdi_lock);
    if (kind(object) == 2) {
        forget(brush);
        gdi.surface_destroy(brush->surface);
        free(brush);
        pthread_mutex_unlock(&gdi_lock);
        return 1;
    }
    pthread_mutex_unlock(&gdi_lock);
    return gdi.DisposeImage(object) == 0;
}

/* Fills the polygon with the selected brush (alternate filling, the brush's pattern from the
 * DC's origin; the stock brush is white) and outlines it with the DC's pen, one black pixel. */
int Polygon(void *hdc, const POINT *points, int count)
{
    void *surface, *ct, *brush = &stock_brush;
    Binding *binding;
    int i;
    if (!gdi_ready() || !hdc || count < 2)
        return 0;
    pthread_mutex_lock(&gdi_lock);
    for (binding = bindings; binding; binding = binding->next)
        if (binding->dc == hdc)
            brush = binding->brush;
    surface = dc_surface(hdc);
    if (!surface) {
        pthread_mutex_unlock(&gdi_lock);
        return 0;
    }
    ct = gdi.create(surface);
    for (i = 0; i < count; i++)
        (i ? gdi.line_to : gdi.move_to)(ct, points[i].x + 0.5, points[i].y + 0.5);
    gdi.close_path(ct);
    gdi.set_fill_rule(ct, CAIRO_FILL_RULE_EVEN_ODD);
    if (brush == &stock_brush)
        gdi.set_source_rgb(ct, 1, 1, 1);
    else {
        gdi.set_source_surface(ct, ((PatternBrush *)brush)->surface, 0, 0);
        gdi.pattern_set_extend(gdi.get_source(ct), CAIRO_EXTEND_REPEAT);
    }
    gdi.fill_preserve(ct);
    gdi.set_source_rgb(ct, 0, 0, 0);
    gdi.set_line_width(ct, 1);
    gdi.stroke(ct);
    gdi.destroy(ct);
    gdi.surface_flush(surface);
    pthread_mutex_unlock(&gdi_lock);
    return 1;
}

/* Copies the source rectangle onto the destination rectangle, stretched to its size (colour on
 * colour: each pixel takes its nearest source pixel). Only SRCCOPY, the one the program uses. */
int StretchBlt(void *hdcDest, int x, int y, int width, int height, void *hdcSrc,
               int xSrc, int ySrc, int widthSrc, int heightSrc, uint32_t rop)
{
    void *destination, *source, *ct;
    if (!gdi_ready() || rop != SRCCOPY || !hdcDest || !hdcSrc || widthSrc == 0 || heightSrc == 0)
        return 0;
    pthread_mutex_lock(&gdi_lock);
    destination = dc_surface(hdcDest);
    source = dc_surface(hdcSrc);
    pthread_mutex_unlock(&gdi_lock);
    if (!destination || !source)
        return 0;
    if (width == 0 || height == 0)
        return 1;
    gdi.surface_flush(source);
    ct = gdi.create(destination);
    gdi.rectangle(ct, x, y, width, height);
    gdi.translate(ct, x, y);
    gdi.scale(ct, (double)width / widthSrc, (double)height / heightSrc);
    gdi.set_operator(ct, CAIRO_OPERATOR_SOURCE);
    gdi.set_source_surface(ct, source, -xSrc, -ySrc);
    gdi.pattern_set_filter(gdi.get_source(ct), CAIRO_FILTER_NEAREST);
    gdi.fill(ct);
    gdi.destroy(ct);
    gdi.surface_flush(destination);
    return 1;
}
