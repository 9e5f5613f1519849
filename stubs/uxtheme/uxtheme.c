/*
 * Stands in for uxtheme.dll (Windows visual styles), whose SetWindowTheme the arrow tree view of
 * the database library calls when its window is made. X11 windows under Mono have no visual
 * styles to switch, so the call only reports success (S_OK).
 */
int SetWindowTheme(void *hwnd, const void *subAppName, const void *subIdList)
{
	return 0;
}
