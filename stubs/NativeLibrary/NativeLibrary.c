/*
 * Stand-in for NativeLibrary.dll, the native Windows library that clears the Internet cache,
 * which can't be had here. src/Ixledor.Library.csproj builds it with gcc into libNativeLibrary.so.
 * The cache is kept in the folder named by WEBCACHE_DIR, else the current folder: the text file
 * `entries` holds one cached URL a line, `cookies` one cookie's URL a line.
 * Each call returns how many lines it dropped; the other lines stay, in their order.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Calls from several threads of one program take turns on the files. */
static pthread_mutex_t FilesLock = PTHREAD_MUTEX_INITIALIZER;

/* Drops the lines of the file that equal uri, or that begin with it when under is set. */
static int DropLines(const char *file, const char *uri, int under)
{
    const char *dir = getenv("WEBCACHE_DIR");
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", dir ? dir : ".", file);

    pthread_mutex_lock(&FilesLock);
    FILE *in = fopen(path, "r");
    if (in == NULL)
    {
        pthread_mutex_unlock(&FilesLock);
        return 0;
    }

    char *kept = NULL, *line = NULL;
    size_t keptSize = 0, lineSize = 0, uriLength = strlen(uri);
    FILE *out = open_memstream(&kept, &keptSize);
    ssize_t length;
    int dropped = 0;
    while ((length = getline(&line, &lineSize, in)) != -1)
    {
        size_t textLength = length > 0 && line[length - 1] == '\n' ? length - 1 : length;
        if (strncmp(line, uri, uriLength) == 0 && (under || textLength == uriLength))
            dropped++;
        else
            fwrite(line, 1, length, out);
    }
    fclose(in);
    fclose(out);
    free(line);

    if (dropped > 0)
    {
        out = fopen(path, "w");
        fwrite(kept, 1, keptSize, out);
        fclose(out);
    }
    pthread_mutex_unlock(&FilesLock);
    free(kept);
    return dropped;
}

int Remove(const char *uri)
{
    return DropLines("entries", uri, 0);
}

int RemoveEntriesUnder(const char *uri)
{
    return DropLines("entries", uri, 1);
}

int RemoveCookiesUnder(const char *uri)
{
    return DropLines("cookies", uri, 1);
}

int RemoveAllUnder(const char *uri)
{
    return RemoveEntriesUnder(uri) + RemoveCookiesUnder(uri);
}
