/*
 * Stand-in for the Windows shell's user32.dll on machines that are not Windows,
 * built as libuser32.so beside WallpaperRotator.exe. It holds only the members
 * the program calls:
 *  - SystemParametersInfo(SPI_SETDESKWALLPAPER) records the wallpaper's path,
 *    one line, in the file that WALLPAPER_FILE names (default ~/.wallpaper);
 *    it draws nothing.
 *  - RegisterHotKey grabs the key on the X display's root window; a watcher
 *    thread posts WM_HOTKEY to the window on each press, the way Mono's X11
 *    driver takes a posted message.
 */
#include <X11/Xlib.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SPI_SETDESKWALLPAPER 20
#define WM_HOTKEY 0x0312
#define MOD_ALT 1
#define MOD_CONTROL 2
#define MOD_SHIFT 4
#define MOD_WIN 8
#define MAX_HOTKEYS 64

int SystemParametersInfo(int action, int param, const char *value, int flags)
{
	char path[4096];
	const char *file = getenv("WALLPAPER_FILE");
	FILE *f;

	if (action != SPI_SETDESKWALLPAPER)
		return 0;
	if (file == NULL) {
		snprintf(path, sizeof path, "%s/.wallpaper", getenv("HOME") ? getenv("HOME") : ".");
		file = path;
	}
	if ((f = fopen(file, "w")) == NULL)
		return 0;
	fprintf(f, "%s\n", value);
	fclose(f);
	return 1;
}

struct hotkey {
	void *hwnd;
	int id;
	unsigned modifiers, vk;
	KeyCode keycode;
	unsigned state;
};

static struct hotkey hotkeys[MAX_HOTKEYS];
static int hotkey_count;
static Display *display;
static Atom post_message_atom;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static XErrorHandler previous_handler;
static int grab_failed;

/* An error on this stand-in's connection (another client holds the grab) only fails that registration */
static int on_error(Display *d, XErrorEvent *e)
{
	if (d == display) {
		grab_failed = 1;
		return 0;
	}
	return previous_handler ? previous_handler(d, e) : 0;
}

static void post_hotkey(struct hotkey *h)
{
	XEvent ev;

	memset(&ev, 0, sizeof ev);
	ev.xclient.type = ClientMessage;
	ev.xclient.window = (Window)h->hwnd;
	ev.xclient.message_type = post_message_atom;
	ev.xclient.format = 32;
	ev.xclient.data.l[0] = (long)h->hwnd;
	ev.xclient.data.l[1] = WM_HOTKEY;
	ev.xclient.data.l[2] = h->id;
	ev.xclient.data.l[3] = 0;
	XSendEvent(display, (Window)h->hwnd, False, 0, &ev);
	XFlush(display);
}

static void *watch(void *unused)
{
	struct pollfd p;
	XEvent ev;
	unsigned state;
	int i;

	p.fd = ConnectionNumber(display);
	p.events = POLLIN;
	for (;;) {
		poll(&p, 1, 100);
		pthread_mutex_lock(&lock);
		while (XPending(display)) {
			XNextEvent(display, &ev);
			if (ev.type != KeyPress)
				continue;
			state = ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
			for (i = 0; i < hotkey_count; i++)
				if (hotkeys[i].keycode == ev.xkey.keycode && hotkeys[i].state == state)
					post_hotkey(&hotkeys[i]);
		}
		pthread_mutex_unlock(&lock);
	}
	return NULL;
}

int RegisterHotKey(void *hwnd, int id, unsigned modifiers, unsigned vk)
{
	static pthread_t watcher;
	struct hotkey *h;
	int i, ok = 0;

	pthread_mutex_lock(&lock);
	if (display == NULL) {
		if ((display = XOpenDisplay(NULL)) == NULL)
			goto done;
		post_message_atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
		previous_handler = XSetErrorHandler(on_error);
		pthread_create(&watcher, NULL, watch, NULL);
	}
	for (i = 0; i < hotkey_count; i++)
		if (hotkeys[i].modifiers == modifiers && hotkeys[i].vk == vk)
			goto done;
	if (hotkey_count == MAX_HOTKEYS)
		goto done;

	h = &hotkeys[hotkey_count];
	h->hwnd = hwnd;
	h->id = id;
	h->modifiers = modifiers;
	h->vk = vk;
	/* The keys offered, A-Z and 0-9, have the same codes as their X keysyms */
	h->keycode = XKeysymToKeycode(display, vk);
	h->state = (modifiers & MOD_ALT ? Mod1Mask : 0) | (modifiers & MOD_CONTROL ? ControlMask : 0)
		| (modifiers & MOD_SHIFT ? ShiftMask : 0) | (modifiers & MOD_WIN ? Mod4Mask : 0);
	if (h->keycode == 0)
		goto done;

	grab_failed = 0;
	XGrabKey(display, h->keycode, h->state, DefaultRootWindow(display), False, GrabModeAsync, GrabModeAsync);
	XSync(display, False);
	if (!grab_failed) {
		hotkey_count++;
		ok = 1;
	}
done:
	pthread_mutex_unlock(&lock);
	return ok;
}
