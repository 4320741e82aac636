/*
 * Stand-in for kernel32.dll (Windows can't run here): the calls Ixrodor.Win32.Kernel32 makes.
 * The performance counter is the real monotonic clock in nanoseconds; thread calls succeed.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

uint32_t SetThreadExecutionState(uint32_t flags) { return 0x80000000u; }
int SetThreadPriority(void *thread, int priority) { return 1; }
void *GetCurrentThread(void) { return (void *)(intptr_t)-2; }
