/*
 * Stand-in for gdi32.dll (Windows can't run here): memory DCs that remember the object selected
 * into them. Bitmaps come from Mono's Bitmap.GetHbitmap, which hands out a libgdiplus image, so
 * DeleteObject frees them with GdipDisposeImage.
 */
#include <dlfcn.h>
#include <stdlib.h>

typedef struct { void *selected; } DC;

void *CreateCompatibleDC(void *hdc) { return calloc(1, sizeof(DC)); }

int DeleteDC(void *hdc)
{
	if (hdc == NULL) return 0;
	free(hdc);
	return 1;
}

void *SelectObject(void *hdc, void *obj)
{
	DC *dc = hdc;
	void *old;
	if (dc == NULL) return NULL;
	old = dc->selected;
	dc->selected = obj;
	return old;
}

int DeleteObject(void *obj)
{
	static int (*dispose)(void *);
	if (obj == NULL) return 0;
	if (dispose == NULL) {
		void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);
		if (gdiplus == NULL || (dispose = (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage")) == NULL)
			return 0;
	}
	return dispose(obj) == 0;
}
