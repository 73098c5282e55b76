/*
 * Stand-in for the Windows API functions that clprintmini imports (winspool.drv, kernel32), which
 * Mono can't find on Linux: the program's .config maps those libraries to this one. The printers
 * are CUPS's; a printer's per-user DEVMODE (level 9) is kept in this process.
 */
#include <cups/cups.h>
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PRINTER_ATTRIBUTE_DEFAULT 0x4

/* As PRINTER_INFO_2 and PRINTER_INFO_9 are laid out in adobe1.cs. */
typedef struct
{
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    uint32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

typedef struct
{
    void *pDevMode;
} PRINTER_INFO_9;

typedef struct user_devmode
{
    char *printer;
    void *devmode;
    size_t size;
    struct user_devmode *next;
} user_devmode;

static user_devmode *devmodes;

static user_devmode *find_devmode(const char *printer)
{
    user_devmode *d;

    for (d = devmodes; d; d = d->next)
        if (!strcasecmp(d->printer, printer))
            return d;
    d = calloc(1, sizeof *d);
    d->printer = strdup(printer);
    d->next = devmodes;
    devmodes = d;
    return d;
}

/* A DEVMODEW holds its own size (dmSize) and that of the driver's data after it (dmDriverExtra). */
static size_t devmode_size(const void *devmode)
{
    const uint16_t *words = (const uint16_t *)((const char *)devmode + 64);

    return (size_t)words[2] + words[3];
}

/* Makes the named printer the user's default, as lpoptions -d does. */
int SetDefaultPrinter(const char *name)
{
    cups_dest_t *dests, *dest;
    int count = cupsGetDests(&dests), i, ok = 0;

    dest = name ? cupsGetDest(name, NULL, count, dests) : NULL;
    if (dest)
    {
        for (i = 0; i < count; i++)
            dests[i].is_default = 0;
        dest->is_default = 1;
        ok = cupsSetDests2(CUPS_HTTP_DEFAULT, count, dests) == 0;
    }
    cupsFreeDests(count, dests);
    return ok;
}

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    cups_dest_t *dest = name ? cupsGetNamedDest(CUPS_HTTP_DEFAULT, name, NULL) : NULL;

    *handle = NULL;
    if (!dest)
        return 0;
    *handle = strdup(dest->name);
    cupsFreeDests(1, dest);
    return 1;
}

int ClosePrinter(void *handle)
{
    free(handle);
    return handle != NULL;
}

void *GlobalLock(void *memory)
{
    return memory;
}

int GlobalUnlock(void *memory)
{
    return 0;
}

/* A handle here is the memory itself, as Mono's Marshal.AllocHGlobal gives it (malloc). */
void *GlobalFree(void *memory)
{
    free(memory);
    return NULL;
}

/* Copies a string to the end part of the buffer, which grows down from *top. */
static char *put_string(char **top, const char *value)
{
    size_t length = strlen(value ? value : "") + 1;

    *top -= length;
    memcpy(*top, value ? value : "", length);
    return *top;
}

static int count_jobs(const char *printer)
{
    cups_job_t *jobs;
    int count = cupsGetJobs(&jobs, printer, 0, CUPS_WHICHJOBS_ACTIVE);

    cupsFreeJobs(count, jobs);
    return count < 0 ? 0 : count;
}

int GetPrinterW(void *handle, int level, void *buffer, int size, int *needed)
{
    const char *printer = handle;
    user_devmode *user = find_devmode(printer);
    cups_dest_t *dest;
    const char *port, *driver, *comment, *location, *state;
    char *top;
    size_t total;

    if (level == 9)
    {
        *needed = (int)(sizeof(PRINTER_INFO_9) + user->size);
        if (!buffer || size < *needed)
            return 0;
        ((PRINTER_INFO_9 *)buffer)->pDevMode = user->devmode ? memcpy((char *)buffer + sizeof(PRINTER_INFO_9), user->devmode, user->size) : NULL;
        return 1;
    }
    if (level != 2 || !(dest = cupsGetNamedDest(CUPS_HTTP_DEFAULT, printer, NULL)))
        return 0;

    port = cupsGetOption("device-uri", dest->num_options, dest->options);
    driver = cupsGetOption("printer-make-and-model", dest->num_options, dest->options);
    comment = cupsGetOption("printer-info", dest->num_options, dest->options);
    location = cupsGetOption("printer-location", dest->num_options, dest->options);
    state = cupsGetOption("printer-state", dest->num_options, dest->options);
    total = sizeof(PRINTER_INFO_2) + user->size + strlen(dest->name) + 1;
    total += strlen(port ? port : "") + strlen(driver ? driver : "") + strlen(comment ? comment : "") + strlen(location ? location : "") + 4;
    *needed = (int)total;
    if (!buffer || (size_t)size < total)
    {
        cupsFreeDests(1, dest);
        return 0;
    }

    PRINTER_INFO_2 *info = memset(buffer, 0, sizeof(PRINTER_INFO_2));
    top = (char *)buffer + total;
    info->pPrinterName = put_string(&top, dest->name);
    info->pPortName = put_string(&top, port);
    info->pDriverName = put_string(&top, driver);
    info->pComment = put_string(&top, comment);
    info->pLocation = put_string(&top, location);
    info->pDevMode = user->devmode ? memcpy((char *)buffer + sizeof(PRINTER_INFO_2), user->devmode, user->size) : NULL;
    info->Attributes = dest->is_default ? PRINTER_ATTRIBUTE_DEFAULT : 0;
    /* CUPS's printer-state 5 is stopped, which Windows calls paused (status 1). */
    info->Status = state && atoi(state) == 5 ? 1 : 0;
    info->cJobs = (uint32_t)count_jobs(dest->name);
    cupsFreeDests(1, dest);
    return 1;
}

int SetPrinterW(void *handle, int level, void *buffer, int command)
{
    user_devmode *user;
    void *devmode;

    if (!handle || level != 9 || !buffer)
        return 0;
    user = find_devmode(handle);
    devmode = ((PRINTER_INFO_9 *)buffer)->pDevMode;
    free(user->devmode);
    user->devmode = NULL;
    user->size = 0;
    if (devmode)
    {
        user->size = devmode_size(devmode);
        user->devmode = memcpy(malloc(user->size), devmode, user->size);
    }
    return 1;
}

static char *trim(char *text)
{
    char *end;

    while (isspace((unsigned char)*text))
        text++;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

/* Reads key=value from the [section] of an INI file; the default when either is missing. */
int GetPrivateProfileString(const char *section, const char *key, const char *fallback, char *result, int size, const char *path)
{
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[4096], *text, *equals, *value = NULL;
    int in_section = 0;

    while (file && !value && fgets(line, sizeof line, file))
    {
        text = trim(line);
        if (*text == '[')
        {
            text[strcspn(text, "]")] = '\0';
            in_section = !strcasecmp(trim(text + 1), section);
        }
        else if (in_section && *text != ';' && (equals = strchr(text, '=')))
        {
            *equals = '\0';
            if (!strcasecmp(trim(text), key))
                value = trim(equals + 1);
        }
    }
    if (file)
        fclose(file);
    if (size <= 0)
        return 0;
    snprintf(result, (size_t)size, "%s", value ? value : (fallback ? fallback : ""));
    return (int)strlen(result);
}
