/*
 * Stand-in for the Windows API functions (user32.dll, winmm.dll) that the program P/Invokes, for
 * Mono on other systems: App.config maps both libraries to this one. A plain stand-in: it lets the
 * calls succeed; nothing is drawn, locked or played.
 */
#include <stddef.h>

/* user32: there is no system menu to edit, so callers insert nothing. */
void *GetSystemMenu(void *hWnd, int bRevert)
{
	(void)hWnd;
	(void)bRevert;
	return NULL;
}

/* user32: reports failure, as there is no menu to insert into. */
int InsertMenu(void *hMenu, unsigned int position, unsigned int flags, int id, const void *title)
{
	(void)hMenu;
	(void)position;
	(void)flags;
	(void)id;
	(void)title;
	return 0;
}

/* user32: the beep is silent. */
int MessageBeep(unsigned int type)
{
	(void)type;
	return 1;
}

/* user32: redrawing is not held back; reports success. */
int LockWindowUpdate(void *hWnd)
{
	(void)hWnd;
	return 1;
}

/* user32: no window messages are registered; 0 is the documented failure value. */
unsigned int RegisterWindowMessage(const void *name)
{
	(void)name;
	return 0;
}

/* winmm: the sound is not played; reports success. */
int PlaySound(const void *name, void *module, unsigned int flags)
{
	(void)name;
	(void)module;
	(void)flags;
	return 1;
}
