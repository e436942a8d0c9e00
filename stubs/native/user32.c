/*
 * Stand-in for the Windows host's user32.dll and for the gdi32.dll entry GetClipBox, built as
 * libuser32.so for Mono on Linux. Holds only the functions the library calls:
 * GetDC/ReleaseDC hand out a libgdiplus graphics on a small bitmap, GetClipBox reports that
 * graphics' visible bounds, SetParent/SendMessage do nothing (Mono keeps its own window tree),
 * GetSystemMetrics knows SM_SWAPBUTTON, and GetAsyncKeyState reads the mouse buttons from the
 * X server with XQueryPointer.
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

void *SetParent(void *hWndChild, void *hWndNewParent)
{
    (void)hWndChild;
    (void)hWndNewParent;
    return NULL;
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

static pthread_once_t x11Once = PTHREAD_ONCE_INIT;
static pthread_mutex_t x11Lock = PTHREAD_MUTEX_INITIALIZER;
static void *display;
static unsigned long rootWindow;
static XQueryPointerFunc queryPointer;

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
    if (openDisplay == NULL || defaultRootWindow == NULL || queryPointer == NULL)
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
