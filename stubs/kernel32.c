/*
 * Stand-in for Windows' kernel32, not the real library: the one call that Installer.cs imports.
 * There is no Windows file system to ask, so it reports failure (0) and the caller keeps the folder
 * it has. It is exported under its plain name, which is the one Mono asks for here.
 */
unsigned int GetFinalPathNameByHandle(void *file, unsigned short *path, unsigned int size, unsigned int flags) { return 0; }
