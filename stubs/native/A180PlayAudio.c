/*
 * Stand-in for the pen maker's player A180PlayAudio.dll, which plays A18 files on the sound
 * device under Windows and is not to be had. A play here is silent: it lasts the file's size
 * at 2000 bytes a second.
 */
#include <stdio.h>
#include <time.h>

static int playing = 0;
static double playEnd = 0;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

int A180FileLength(const char *a180file)
{
    FILE *f = fopen(a180file, "rb");
    if (f == NULL) return -1;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fclose(f);
    return (int)size;
}

int A180Playback(const char *a180file)
{
    int size = A180FileLength(a180file);
    if (size < 0) return 0;
    playEnd = now() + size / 2000.0;
    playing = 1;
    return 1;
}

int A180IsPlayFinished(void)
{
    return (!playing || now() >= playEnd) ? 1 : 0;
}

void A180Close(void)
{
    playing = 0;
}
