/*
 * Stand-in for user32.dll (Windows can't run here): a desktop with no other windows. The screen
 * DC is one fixed handle and window enumeration finds nothing. UpdateLayeredWindow checks its
 * arguments and succeeds; it and SetWindowPos record the rectangle of the window they are given,
 * so GetWindowRect knows those windows and fails for any other.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <wchar.h>

typedef struct { int32_t cx, cy; } SIZE;
typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef int (*WNDENUMPROC)(void *hwnd, intptr_t lparam);

static char screen, desktop;

#define MAX_WINDOWS 64
static struct { void *hwnd; RECT rect; } windows[MAX_WINDOWS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Returns the window's record, adding it when add is set and there is room; call under lock. */
static RECT *find(void *hwnd, int add)
{
	int i;
	for (i = 0; i < MAX_WINDOWS && windows[i].hwnd != NULL; i++)
		if (windows[i].hwnd == hwnd) return &windows[i].rect;
	if (!add || i == MAX_WINDOWS) return NULL;
	windows[i].hwnd = hwnd;
	return &windows[i].rect;
}

static void place(void *hwnd, const POINT *pos, const SIZE *size)
{
	RECT *rect;
	pthread_mutex_lock(&lock);
	if ((rect = find(hwnd, 1)) != NULL) {
		if (pos != NULL) {
			rect->right += pos->x - rect->left; rect->bottom += pos->y - rect->top;
			rect->left = pos->x; rect->top = pos->y;
		}
		if (size != NULL) { rect->right = rect->left + size->cx; rect->bottom = rect->top + size->cy; }
	}
	pthread_mutex_unlock(&lock);
}

void *GetDC(void *hwnd) { return &screen; }
int ReleaseDC(void *hwnd, void *hdc) { return hdc != NULL; }

int UpdateLayeredWindow(void *hwnd, void *hdcDst, POINT *pptDst, SIZE *psize, void *hdcSrc,
	POINT *pptSrc, uint32_t crKey, void *pblend, uint32_t flags)
{
	if (hwnd == NULL || hdcSrc == NULL || psize == NULL || psize->cx <= 0 || psize->cy <= 0
		|| pptSrc == NULL || pblend == NULL)
		return 0;
	place(hwnd, pptDst, psize);
	return 1;
}

int EnumWindows(WNDENUMPROC proc, intptr_t lparam) { return 1; }
int EnumChildWindows(void *parent, WNDENUMPROC proc, intptr_t lparam) { return 1; }
int IsWindowVisible(void *hwnd) { return 0; }
int GetWindowTextLength(void *hwnd) { return 0; }

int GetWindowTextW(void *hwnd, wchar_t *text, int maxCount)
{
	if (text != NULL && maxCount > 0) text[0] = 0;
	return 0;
}

int GetWindowRect(void *hwnd, RECT *rect)
{
	RECT *known;
	pthread_mutex_lock(&lock);
	if ((known = find(hwnd, 0)) != NULL) *rect = *known;
	pthread_mutex_unlock(&lock);
	if (known == NULL) errno = 1400; /* ERROR_INVALID_WINDOW_HANDLE */
	return known != NULL;
}

void *GetDesktopWindow(void) { return &desktop; }
int BringWindowToTop(void *hwnd) { return 1; }
int IsIconic(void *hwnd) { return 0; }
int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, uint32_t flags)
{
	POINT pos = { x, y };
	SIZE size = { cx, cy };
	if (hwnd == NULL) return 0;
	place(hwnd, (flags & 0x2) ? NULL : &pos, (flags & 0x1) ? NULL : &size); /* SWP_NOMOVE, SWP_NOSIZE */
	return 1;
}
