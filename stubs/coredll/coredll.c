/*
 * Stand-in for coredll, the Windows CE system library of the device, built into libcoredll.so
 * beside TouchLaunch.exe. It holds only the functions the program calls:
 * - ShowWindow(hWnd, SW_MINIMIZE) iconifies the form's top-level X window;
 * - the chain Icontools.GetIcon runs to turn a shortcut's icon into an .ico: SHGetFileInfo,
 *   GetDC, CreateDIBSection, CreateCompatibleDC, SelectObject, DrawIconEx, GetStockObject,
 *   GetPaletteEntries, DeleteObject, DeleteDC, ReleaseDC, DestroyIcon.
 * The icon of a file is a plain rounded square in a colour taken from the file's name, drawn at
 * the size of the bitmap it is drawn into, with a transparent margin in its mask.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

#define SW_MINIMIZE 6
#define DI_MASK 1
#define DI_IMAGE 2
#define DEFAULT_PALETTE 15
#define MAX_OBJECTS 1024

typedef struct {
    uint32_t biSize;
    int32_t biWidth;
    int32_t biHeight;
    uint16_t biPlanes;
    uint16_t biBitCount;
    uint32_t biCompression;
    uint32_t biSizeImage;
    int32_t biXPelsPerMeter;
    int32_t biYPelsPerMeter;
    uint32_t biClrUsed;
    uint32_t biClrImportant;
} BITMAPINFOHEADER;

enum kind { FREE, SCREEN_DC, MEMORY_DC, DIB, ICON, PALETTE };

/* Handles are indexes into this table, so they fit in 32 bits. */
static struct object {
    enum kind kind;
    int width, height, bits; /* DIB */
    unsigned char *pixels;   /* DIB */
    int selected;            /* MEMORY_DC: the object selected into it */
    int colour;              /* ICON: palette index */
} objects[MAX_OBJECTS];

static int palette[256];

static int new_object(enum kind kind)
{
    for (int h = 1; h < MAX_OBJECTS; h++) {
        if (objects[h].kind == FREE) {
            memset(&objects[h], 0, sizeof objects[h]);
            objects[h].kind = kind;
            return h;
        }
    }
    return 0;
}

static struct object *object(intptr_t h, enum kind kind)
{
    if (h <= 0 || h >= MAX_OBJECTS || objects[h].kind != kind)
        return NULL;
    return &objects[h];
}

static int free_object(intptr_t h, enum kind kind)
{
    struct object *o = object(h, kind);
    if (o == NULL)
        return 0;
    free(o->pixels);
    memset(o, 0, sizeof *o);
    return 1;
}

/* ---- ShowWindow ---- */

static int ignore_x_error(Display *display, XErrorEvent *event)
{
    (void)display;
    (void)event;
    return 0;
}

/* hWnd is the form's X client window; the window manager handles its parent. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    if (nCmdShow != SW_MINIMIZE)
        return 0;
    Display *display = XOpenDisplay(NULL);
    if (display == NULL)
        return 0;
    int (*previous)(Display *, XErrorEvent *) = XSetErrorHandler(ignore_x_error);
    Window window = (Window)(uintptr_t)hWnd, root, parent, *children = NULL;
    unsigned int count;
    if (XQueryTree(display, window, &root, &parent, &children, &count)) {
        if (children != NULL)
            XFree(children);
        if (parent != root)
            window = parent;
    }
    Status done = XIconifyWindow(display, window, DefaultScreen(display));
    XSync(display, False);
    XSetErrorHandler(previous);
    XCloseDisplay(display);
    return done != 0;
}

/* ---- palette ---- */

/* 16 basic colours, a 6x6x6 colour cube, then 24 greys; each entry is red | green << 8 | blue << 16. */
static void fill_palette(void)
{
    static const int basic[16][3] = {
        {0, 0, 0}, {128, 0, 0}, {0, 128, 0}, {128, 128, 0}, {0, 0, 128}, {128, 0, 128},
        {0, 128, 128}, {192, 192, 192}, {128, 128, 128}, {255, 0, 0}, {0, 255, 0},
        {255, 255, 0}, {0, 0, 255}, {255, 0, 255}, {0, 255, 255}, {255, 255, 255}};
    int i = 0;
    for (; i < 16; i++)
        palette[i] = basic[i][0] | basic[i][1] << 8 | basic[i][2] << 16;
    for (int r = 0; r < 6; r++)
        for (int g = 0; g < 6; g++)
            for (int b = 0; b < 6; b++, i++)
                palette[i] = (r * 51) | (g * 51) << 8 | (b * 51) << 16;
    for (int k = 0; i < 256; i++, k++) {
        int grey = 8 + k * 10;
        palette[i] = grey | grey << 8 | grey << 16;
    }
}

intptr_t GetStockObject(int fnObject)
{
    static int stock_palette = 0;
    if (fnObject != DEFAULT_PALETTE)
        return 0;
    if (stock_palette == 0) {
        fill_palette();
        stock_palette = new_object(PALETTE);
    }
    return stock_palette;
}

unsigned int GetPaletteEntries(intptr_t hpal, unsigned int iStartIndex, unsigned int nEntries, int *lppe)
{
    if (object(hpal, PALETTE) == NULL || iStartIndex >= 256)
        return 0;
    if (nEntries > 256 - iStartIndex)
        nEntries = 256 - iStartIndex;
    memcpy(lppe, palette + iStartIndex, nEntries * sizeof(int));
    return nEntries;
}

/* ---- icons ---- */

/* The colour comes from the file's name: a cube colour bright enough to stand out. */
unsigned int SHGetFileInfo(const char *pszPath, unsigned int dwFileAttributes, unsigned char *psfi,
                           unsigned int cbFileInfo, unsigned int uFlags)
{
    (void)dwFileAttributes;
    (void)uFlags;
    const char *name = strrchr(pszPath, '/');
    const char *back = strrchr(pszPath, '\\');
    if (back != NULL && (name == NULL || back > name))
        name = back;
    name = (name == NULL) ? pszPath : name + 1;
    uint32_t hash = 2166136261u;
    for (const char *c = name; *c; c++)
        hash = (hash ^ (unsigned char)*c) * 16777619u;
    int h = new_object(ICON);
    if (h == 0 || cbFileInfo < 4)
        return 0;
    int r = 1 + hash % 5, g = 1 + (hash / 5) % 5, b = 1 + (hash / 25) % 5;
    objects[h].colour = 16 + r * 36 + g * 6 + b;
    int32_t handle = h;
    memcpy(psfi, &handle, 4);
    return 1;
}

int DestroyIcon(intptr_t hIcon)
{
    return free_object(hIcon, ICON);
}

/* Inside the square: a margin of an eighth on every side, corners cut off. */
static int inside_icon(int x, int y, int size)
{
    int margin = size / 8, corner = size / 6;
    int left = x - margin, top = y - margin, right = size - 1 - margin - x, bottom = size - 1 - margin - y;
    if (left < 0 || top < 0 || right < 0 || bottom < 0)
        return 0;
    int dx = (left < right ? left : right), dy = (top < bottom ? top : bottom);
    return dx + dy >= corner / 2;
}

/* Draws the icon at the size of the DIB selected into hdc: DI_IMAGE writes palette indices into
   an 8-bit DIB, DI_MASK writes the 1-bit mask (1 is transparent). DIB rows run bottom-up. */
int DrawIconEx(intptr_t hdc, int xLeft, int yTop, intptr_t hIcon, int cxWidth, int cyWidth,
               unsigned int istepIfAniCur, int hbrFlickerFreeDraw, int diFlags)
{
    (void)istepIfAniCur;
    (void)hbrFlickerFreeDraw;
    struct object *dc = object(hdc, MEMORY_DC);
    struct object *icon = object(hIcon, ICON);
    struct object *dib = dc ? object(dc->selected, DIB) : NULL;
    if (icon == NULL || dib == NULL)
        return 0;
    int size = cxWidth > 0 ? cxWidth : dib->width;
    if (cyWidth > 0 && cyWidth < size)
        size = cyWidth;
    int stride = ((dib->width * dib->bits + 31) & ~31) >> 3;
    for (int y = 0; y < size; y++) {
        int row = dib->height - 1 - (yTop + y);
        if (row < 0 || row >= dib->height)
            continue;
        unsigned char *line = dib->pixels + row * stride;
        for (int x = 0; x < size; x++) {
            int px = xLeft + x;
            if (px < 0 || px >= dib->width)
                continue;
            int in = inside_icon(x, y, size);
            if ((diFlags & DI_IMAGE) && dib->bits == 8)
                line[px] = in ? (unsigned char)icon->colour : 0;
            else if ((diFlags & DI_MASK) && dib->bits == 1) {
                unsigned char bit = (unsigned char)(0x80 >> (px & 7));
                if (in)
                    line[px >> 3] &= (unsigned char)~bit;
                else
                    line[px >> 3] |= bit;
            }
        }
    }
    return 1;
}

/* ---- device contexts and bitmaps ---- */

intptr_t GetDC(intptr_t hWnd)
{
    (void)hWnd;
    return new_object(SCREEN_DC);
}

int ReleaseDC(intptr_t hWnd, intptr_t hDC)
{
    (void)hWnd;
    return free_object(hDC, SCREEN_DC);
}

intptr_t CreateCompatibleDC(intptr_t hdc)
{
    (void)hdc;
    return new_object(MEMORY_DC);
}

int DeleteDC(intptr_t hDC)
{
    return free_object(hDC, MEMORY_DC);
}

intptr_t CreateDIBSection(intptr_t hdc, const BITMAPINFOHEADER *pbmi, unsigned int iUsage, void **ppvBits,
                          intptr_t hSection, unsigned int dwOffset)
{
    (void)hdc;
    (void)iUsage;
    (void)hSection;
    (void)dwOffset;
    *ppvBits = NULL;
    int height = pbmi->biHeight < 0 ? -pbmi->biHeight : pbmi->biHeight;
    if (pbmi->biWidth <= 0 || height == 0 || (pbmi->biBitCount != 1 && pbmi->biBitCount != 8))
        return 0;
    int h = new_object(DIB);
    if (h == 0)
        return 0;
    int stride = ((pbmi->biWidth * pbmi->biBitCount + 31) & ~31) >> 3;
    objects[h].width = pbmi->biWidth;
    objects[h].height = height;
    objects[h].bits = pbmi->biBitCount;
    objects[h].pixels = calloc((size_t)stride * height, 1);
    *ppvBits = objects[h].pixels;
    return h;
}

intptr_t SelectObject(intptr_t hdc, intptr_t hgdiobj)
{
    struct object *dc = object(hdc, MEMORY_DC);
    if (dc == NULL)
        return 0;
    intptr_t previous = dc->selected;
    dc->selected = (int)hgdiobj;
    return previous;
}

int DeleteObject(intptr_t hGdiObj)
{
    return free_object(hGdiObj, DIB);
}
