/*
 * Stand-in for the desktop's file association, loaded with LD_PRELOAD. Mono's Process.Start asks
 * whether a page may run (access X_OK), forks and runs it. Here the answer is yes once the page
 * handed over before has been shown, and the run of a page runs xdg-open <page> from PATH
 * instead, so pages reach it one by one in the order they are handed over.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

static int page_asked;
static pid_t last_page;

static int is_page(const char *path)
{
	size_t n = path ? strlen(path) : 0;
	return n > 5 && strcmp(path + n - 5, ".html") == 0;
}

int access(const char *path, int mode)
{
	int (*real)(const char *, int) = dlsym(RTLD_NEXT, "access");
	if (mode != X_OK || !is_page(path))
		return real(path, mode);
	siginfo_t info;
	// WNOWAIT leaves the child for Mono to reap.
	if (last_page > 0)
		waitid(P_PID, last_page, &info, WEXITED | WNOWAIT);
	page_asked = 1;
	return 0;
}

pid_t fork(void)
{
	pid_t (*real)(void) = dlsym(RTLD_NEXT, "fork");
	int page = page_asked;
	page_asked = 0;
	pid_t pid = real();
	if (page && pid > 0)
		last_page = pid;
	return pid;
}

int execve(const char *path, char *const argv[], char *const envp[])
{
	int (*real)(const char *, char *const[], char *const[]) = dlsym(RTLD_NEXT, "execve");
	char *open[] = { "xdg-open", (char *)path, NULL };
	return is_page(path) ? execvpe("xdg-open", open, envp) : real(path, argv, envp);
}
