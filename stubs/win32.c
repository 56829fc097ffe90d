/* Stand-ins for Windows' user32.dll (FindWindow) and Shell32.dll (ShellExecute), built as
   libuser32.so and libShell32.so, and for the estimating program, built as peWinExt.exe. */
#include <stdio.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

/* The id of a top-level window of class className (and named windowName, if given), else 0. */
int FindWindow(const char *className, const char *windowName)
{
	Display *d = XOpenDisplay(NULL);
	Window root, parent, *windows = NULL;
	unsigned int count = 0, i;
	int found = 0;
	if (!d)
		return 0;
	XQueryTree(d, DefaultRootWindow(d), &root, &parent, &windows, &count);
	for (i = 0; i < count && !found; i++)
	{
		XClassHint hint;
		char *name = NULL;
		if (!XGetClassHint(d, windows[i], &hint))
			continue;
		if (strcmp(hint.res_class, className) == 0
			&& (!windowName || (XFetchName(d, windows[i], &name) && strcmp(name, windowName) == 0)))
			found = (int)windows[i];
		XFree(hint.res_name);
		XFree(hint.res_class);
		if (name)
			XFree(name);
	}
	if (windows)
		XFree(windows);
	XCloseDisplay(d);
	return found;
}

/* Opens nothing: prints what it was asked to open, and answers success (above 32). */
long ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters,
	const char *directory, int showCmd)
{
	printf("ShellExecute %s %s\n", operation, file);
	fflush(stdout);
	return 42;
}

/* The estimating program: a window of class PrecisionFrame, titled with its first argument,
   up until the program is ended. */
int main(int argc, char **argv)
{
	Display *d = XOpenDisplay(NULL);
	XClassHint hint = { "peWinExt", "PrecisionFrame" };
	XEvent event;
	Window w;
	if (!d)
		return 1;
	w = XCreateSimpleWindow(d, DefaultRootWindow(d), 0, 0, 400, 300, 1, 0, WhitePixel(d, 0));
	XSetClassHint(d, w, &hint);
	XStoreName(d, w, argc > 1 ? argv[1] : "");
	XMapWindow(d, w);
	for (;;)
		XNextEvent(d, &event);
}
