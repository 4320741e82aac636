/*
 * Stand-in for dwmapi.dll (Windows can't run here): composition is on and the display refreshes
 * at 60 Hz on the monotonic clock that the kernel32 stand-in reports; DwmFlush waits until the
 * next refresh tick.
 */
#include <stdint.h>
#include <string.h>
#include <time.h>

#define FREQUENCY 1000000000LL
#define PERIOD (FREQUENCY / 60)

static int64_t now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (int64_t)ts.tv_sec * FREQUENCY + ts.tv_nsec;
}

#pragma pack(push, 1)
typedef struct {
	uint32_t cbSize;
	uint32_t rateRefreshNumerator, rateRefreshDenominator;
	uint64_t qpcRefreshPeriod;
	uint32_t rateComposeNumerator, rateComposeDenominator;
	uint64_t qpcVBlank, cRefresh;
	uint32_t cDXRefresh;
	uint64_t qpcCompose;
} DWM_TIMING_INFO_HEAD;
#pragma pack(pop)

int DwmIsCompositionEnabled(int *enabled) { *enabled = 1; return 0; }
int DwmEnableMMCSS(int enable) { return 0; }

int DwmGetCompositionTimingInfo(void *hwnd, DWM_TIMING_INFO_HEAD *info)
{
	int64_t t = now();
	if (info == NULL || info->cbSize < sizeof(DWM_TIMING_INFO_HEAD))
		return 0x80070057; /* E_INVALIDARG */
	memset((char *)info + sizeof(info->cbSize), 0, sizeof(DWM_TIMING_INFO_HEAD) - sizeof(info->cbSize));
	info->rateRefreshNumerator = info->rateComposeNumerator = 60;
	info->rateRefreshDenominator = info->rateComposeDenominator = 1;
	info->qpcRefreshPeriod = PERIOD;
	info->cRefresh = t / PERIOD;
	info->qpcVBlank = info->cRefresh * PERIOD;
	info->qpcCompose = info->qpcVBlank + PERIOD;
	return 0;
}

int DwmFlush(void)
{
	int64_t next = (now() / PERIOD + 1) * PERIOD;
	struct timespec ts = { next / FREQUENCY, next % FREQUENCY };
	while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &ts, NULL) != 0)
		;
	return 0;
}
