/* Stand-in for the native macOS PageTurnMicCapture bundle: there is no microphone here. One
 * device at 48000 Hz; a started capture advances its position with the clock and fills a ring
 * of ringSeconds with a generated 440 Hz tone; PTCap_Read copies what the ring still holds. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define DEVICE_NAME "Stand-in Microphone"
#define DEVICE_RATE 48000

static float *ring;
static int ring_frames;
static int running;
static int64_t written;      /* frames put into the ring so far */
static double started_at;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static int copy_name(char *out, int cap)
{
    if (cap <= 0) return 0;
    strncpy(out, DEVICE_NAME, cap - 1);
    out[cap - 1] = 0;
    return (int)strlen(out);
}

/* Fills the ring up to the frames the clock says have been captured. */
static void capture(void)
{
    if (!running) return;
    int64_t target = (int64_t)((now() - started_at) * DEVICE_RATE);
    for (; written < target; written++)
        ring[written % ring_frames] = 0.5f * sinf(2.0f * 3.14159265f * 440.0f * (float)written / DEVICE_RATE);
}

int PTCap_DeviceCount(void) { return 1; }
int PTCap_DeviceName(int index, char *out, int cap) { return index == 0 ? copy_name(out, cap) : 0; }
int PTCap_DeviceRate(int index) { return index == 0 ? DEVICE_RATE : 0; }
int PTCap_DefaultDeviceName(char *out, int cap) { return copy_name(out, cap); }

int PTCap_Start(const char *name, int ringSeconds)
{
    if (name && name[0] && strcmp(name, DEVICE_NAME) != 0) return 0;
    if (ringSeconds <= 0) return 0;
    free(ring);
    ring_frames = ringSeconds * DEVICE_RATE;
    ring = calloc(ring_frames, sizeof(float));
    written = 0;
    started_at = now();
    running = 1;
    return 1;
}

int64_t PTCap_Position(void) { capture(); return written; }
int PTCap_Rate(void) { return ring ? DEVICE_RATE : 0; }
int PTCap_RingFrames(void) { return ring_frames; }
int PTCap_IsRunning(void) { return running; }
int PTCap_ConfigChanged(void) { return 0; }

/* Copies frames [fromAbs, fromAbs + count) that are still in the ring; returns how many. */
int PTCap_Read(float *dst, int64_t fromAbs, int count)
{
    capture();
    if (!ring || fromAbs < 0 || fromAbs < written - ring_frames) return 0;
    int n = 0;
    for (; n < count && fromAbs + n < written; n++)
        dst[n] = ring[(fromAbs + n) % ring_frames];
    return n;
}

void PTCap_Stop(void) { capture(); running = 0; }
