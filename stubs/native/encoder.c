/*
 * Stand-in for the pen maker's encoders A1800EncCode.dll (A18Encode) and A1600EncCode.dll
 * (A16Encode), which are Windows-only and not to be had. It is built once for each, with
 * NAME, EXT, OK and FAIL set on the compiler's command line (stubs/native/native.targets).
 * It reads a RIFF WAVE file and writes <same folder>/<same name>EXT beside it, holding
 * eRate/8 bytes for each second of its audio, each byte taken from its samples.
 * It is no real A18 or A16 coding: the files it writes play on no pen.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static unsigned int le32(const unsigned char *p)
{
    return p[0] | (p[1] << 8) | (p[2] << 16) | ((unsigned int)p[3] << 24);
}

int NAME(int eRate, const char *wavfile)
{
    unsigned char head[12], chunk[8], fmt[16];
    unsigned int byteRate = 0, size;
    unsigned char *data = NULL;
    FILE *in = fopen(wavfile, "rb");
    if (in == NULL) return FAIL;
    if (fread(head, 1, 12, in) != 12 || memcmp(head, "RIFF", 4) || memcmp(head + 8, "WAVE", 4))
    {
        fclose(in);
        return FAIL;
    }
    while (fread(chunk, 1, 8, in) == 8)
    {
        size = le32(chunk + 4);
        if (!memcmp(chunk, "fmt ", 4) && size >= 16 && fread(fmt, 1, 16, in) == 16)
        {
            byteRate = le32(fmt + 8);
            fseek(in, size - 16 + (size & 1), SEEK_CUR);
        }
        else if (!memcmp(chunk, "data", 4) && byteRate > 0)
        {
            data = malloc(size ? size : 1);
            if (data != NULL) size = (unsigned int)fread(data, 1, size, in);
            break;
        }
        else
        {
            fseek(in, size + (size & 1), SEEK_CUR);
        }
    }
    fclose(in);
    if (data == NULL) return FAIL;

    char outfile[4096];
    const char *dot = strrchr(wavfile, '.');
    const char *slash = strrchr(wavfile, '/');
    size_t stem = (dot != NULL && (slash == NULL || dot > slash)) ? (size_t)(dot - wavfile) : strlen(wavfile);
    if (stem + strlen(EXT) >= sizeof(outfile))
    {
        free(data);
        return FAIL;
    }
    memcpy(outfile, wavfile, stem);
    strcpy(outfile + stem, EXT);

    FILE *out = fopen(outfile, "wb");
    if (out == NULL)
    {
        free(data);
        return FAIL;
    }
    unsigned long long count = (unsigned long long)size * (unsigned int)(eRate / 8) / byteRate;
    for (unsigned long long i = 0; i < count; i++)
    {
        fputc(data[i * size / count], out);
    }
    fclose(out);
    free(data);
    return OK;
}
