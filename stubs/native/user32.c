/*
 * Stand-in for the Windows host's user32.dll and for the gdi32.dll entry GetClipBox, built as
 * libuser32.so for Mono on Linux. Holds only the functions the library calls:
 * GetDC/ReleaseDC hand out a libgdiplus graphics on a small bitmap, GetClipBox reports that
 * graphics' visible bounds, SetParent reparents the child's X window into the new parent's
 * with XReparentWindow, SendMessage does nothing, GetSystemMetrics knows SM_SWAPBUTTON, and
 * GetAsyncKeyState reads the mouse buttons from the X server with XQueryPointer.
 */
#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>

typedef struct
{
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int SuppressBackgroundThread;
    int SuppressExternalCodecs;
} GdiplusStartupInput;

typedef struct
{
    int X;
    int Y;
    int Width;
    int Height;
} GpRect;

typedef struct
{
    int32_t left;
    int32_t top;
    int32_t right;
    int32_t bottom;
} RECT;

extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
extern int GdipGetImageGraphicsContext(void *image, void **graphics);
extern int GdipDeleteGraphics(void *graphics);
extern int GdipGetVisibleClipBoundsI(void *graphics, GpRect *rect);

#define PixelFormat32bppARGB 0x0026200A

#define ERROR 0
#define NULLREGION 1
#define SIMPLEREGION 2

#define VK_LBUTTON 0x01
#define VK_RBUTTON 0x02

#define Button1Mask (1u << 8)
#define Button3Mask (1u << 10)

static pthread_once_t gdiplusOnce = PTHREAD_ONCE_INIT;
static void *bitmap;

static void StartGdiplus(void)
{
    GdiplusStartupInput input = { 1, NULL, 0, 0 };
    uintptr_t token;

    if (GdiplusStartup(&token, &input, NULL) == 0)
    {
        GdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &bitmap);
    }
}

/* The device context of any window, the screen's included, is a graphics on one shared bitmap. */
void *GetDC(void *hWnd)
{
    void *graphics = NULL;

    (void)hWnd;
    pthread_once(&gdiplusOnce, StartGdiplus);
    if (bitmap == NULL || GdipGetImageGraphicsContext(bitmap, &graphics) != 0)
    {
        return NULL;
    }

    return graphics;
}

int ReleaseDC(void *hWnd, void *hDC)
{
    (void)hWnd;
    if (hDC == NULL)
    {
        return 0;
    }

    return GdipDeleteGraphics(hDC) == 0 ? 1 : 0;
}

/* The stand-in can't see whether a window is covered: the box is the whole drawing surface. */
int GetClipBox(void *hdc, RECT *lprc)
{
    GpRect bounds;

    if (hdc == NULL || lprc == NULL || GdipGetVisibleClipBoundsI(hdc, &bounds) != 0)
    {
        return ERROR;
    }

    lprc->left = bounds.X;
    lprc->top = bounds.Y;
    lprc->right = bounds.X + bounds.Width;
    lprc->bottom = bounds.Y + bounds.Height;
    return bounds.Width > 0 && bounds.Height > 0 ? SIMPLEREGION : NULLREGION;
}

intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd;
    (void)msg;
    (void)wParam;
    (void)lParam;
    return 0;
}

/* SM_SWAPBUTTON is the only metric asked for: the mouse buttons are not swapped. */
int GetSystemMetrics(int nIndex)
{
    (void)nIndex;
    return 0;
}

typedef void *(*XOpenDisplayFunc)(const char *name);
typedef unsigned long (*XDefaultRootWindowFunc)(void *display);
typedef int (*XQueryPointerFunc)(void *display, unsigned long window, unsigned long *rootReturn,
    unsigned long *childReturn, int *rootX, int *rootY, int *windowX, int *windowY, unsigned int *mask);
typedef int (*XQueryTreeFunc)(void *display, unsigned long window, unsigned long *rootReturn,
    unsigned long *parentReturn, unsigned long **childrenReturn, unsigned int *childCount);
typedef int (*XGetGeometryFunc)(void *display, unsigned long drawable, unsigned long *rootReturn,
    int *x, int *y, unsigned int *width, unsigned int *height, unsigned int *border, unsigned int *depth);
typedef int (*XReparentWindowFunc)(void *display, unsigned long window, unsigned long parent, int x, int y);
typedef int (*XFreeFunc)(void *data);
typedef int (*XFlushFunc)(void *display);

static pthread_once_t x11Once = PTHREAD_ONCE_INIT;
static pthread_mutex_t x11Lock = PTHREAD_MUTEX_INITIALIZER;
static void *display;
static unsigned long rootWindow;
static XQueryPointerFunc queryPointer;
static XQueryTreeFunc queryTree;
static XGetGeometryFunc getGeometry;
static XReparentWindowFunc reparentWindow;
static XFreeFunc xFree;
static XFlushFunc flush;

static void OpenDisplay(void)
{
    void *x11 = dlopen("libX11.so.6", RTLD_NOW | RTLD_LOCAL);
    XOpenDisplayFunc openDisplay;
    XDefaultRootWindowFunc defaultRootWindow;

    if (x11 == NULL)
    {
        return;
    }

    openDisplay = (XOpenDisplayFunc)dlsym(x11, "XOpenDisplay");
    defaultRootWindow = (XDefaultRootWindowFunc)dlsym(x11, "XDefaultRootWindow");
    queryPointer = (XQueryPointerFunc)dlsym(x11, "XQueryPointer");
    queryTree = (XQueryTreeFunc)dlsym(x11, "XQueryTree");
    getGeometry = (XGetGeometryFunc)dlsym(x11, "XGetGeometry");
    reparentWindow = (XReparentWindowFunc)dlsym(x11, "XReparentWindow");
    xFree = (XFreeFunc)dlsym(x11, "XFree");
    flush = (XFlushFunc)dlsym(x11, "XFlush");
    if (openDisplay == NULL || defaultRootWindow == NULL || queryPointer == NULL || queryTree == NULL
        || getGeometry == NULL || reparentWindow == NULL || xFree == NULL || flush == NULL)
    {
        return;
    }

    display = openDisplay(NULL);
    if (display != NULL)
    {
        rootWindow = defaultRootWindow(display);
    }
}

/* Only the mouse buttons are known: the high bit is set while the button is held down. */
short GetAsyncKeyState(int vKey)
{
    unsigned long root;
    unsigned long child;
    int rootX;
    int rootY;
    int windowX;
    int windowY;
    unsigned int mask = 0;
    unsigned int button;

    if (vKey == VK_LBUTTON)
    {
        button = Button1Mask;
    }
    else if (vKey == VK_RBUTTON)
    {
        button = Button3Mask;
    }
    else
    {
        return 0;
    }

    pthread_once(&x11Once, OpenDisplay);
    if (display == NULL)
    {
        return 0;
    }

    pthread_mutex_lock(&x11Lock);
    queryPointer(display, rootWindow, &root, &child, &rootX, &rootY, &windowX, &windowY, &mask);
    pthread_mutex_unlock(&x11Lock);

    return (mask & button) != 0 ? (short)0x8000 : 0;
}

/* The X parent of a window, or 0 when the X server can't tell; root receives the root window. */
static unsigned long ParentOf(unsigned long window, unsigned long *root)
{
    unsigned long parent;
    unsigned long *children = NULL;
    unsigned int childCount;

    if (queryTree(display, window, root, &parent, &children, &childCount) == 0)
    {
        return 0;
    }

    if (children != NULL)
    {
        xFree(children);
    }

    return parent;
}

/*
 * Mono's Control.Handle is the control's inner (client) X window; its X parent is the outer window
 * that Mono moves and sizes. That outer window is laid into the new parent window where it stands
 * now. Returns the outer window's previous parent, or NULL when nothing was done.
 */
void *SetParent(void *hWndChild, void *hWndNewParent)
{
    unsigned long root;
    unsigned long outer;
    unsigned long oldParent = 0;
    int x;
    int y;
    unsigned int width;
    unsigned int height;
    unsigned int border;
    unsigned int depth;

    pthread_once(&x11Once, OpenDisplay);
    if (display == NULL || hWndChild == NULL || hWndNewParent == NULL)
    {
        return NULL;
    }

    pthread_mutex_lock(&x11Lock);
    outer = ParentOf((unsigned long)(uintptr_t)hWndChild, &root);
    if (outer != 0 && outer != root
        && getGeometry(display, outer, &root, &x, &y, &width, &height, &border, &depth) != 0)
    {
        oldParent = ParentOf(outer, &root);
        reparentWindow(display, outer, (unsigned long)(uintptr_t)hWndNewParent, x, y);
        flush(display);
    }

    pthread_mutex_unlock(&x11Lock);
    return (void *)(uintptr_t)oldParent;
}
