/* Stand-in for the IOKit and Foundation native calls the program makes on macOS.
   The platform serial number is the text of /etc/machine-id; the user's Library folder is ~/Library.
   Strings go in and out as UTF-8 C strings. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char *kPlatformExpert = "IOPlatformExpertDevice";

void *IOServiceMatching(const char *name)
{
    return strdup(name);
}

unsigned int IOServiceGetMatchingService(unsigned int masterPort, void *matching)
{
    unsigned int found = matching != NULL && strcmp((const char *)matching, kPlatformExpert) == 0;
    free(matching);
    return found;
}

void *IORegistryEntryCreateCFProperty(unsigned int entry, const char *key, void *allocator, unsigned int options)
{
    char line[256];
    FILE *file;
    if (entry == 0 || strcmp(key, "IOPlatformSerialNumber") != 0 || (file = fopen("/etc/machine-id", "r")) == NULL) {
        return NULL;
    }
    if (fgets(line, sizeof line, file) == NULL) {
        fclose(file);
        return NULL;
    }
    fclose(file);
    line[strcspn(line, "\r\n")] = '\0';
    return line[0] == '\0' ? NULL : strdup(line);
}

int IOObjectRelease(unsigned int object)
{
    return 0;
}

/* NSLibraryDirectory = 5, NSUserDomainMask = 1: the one pair the program asks for. */
void *NSSearchPathForDirectoriesInDomains(unsigned long directory, unsigned long domainMask, int expandTilde)
{
    const char *home = getenv("HOME");
    char *path;
    if (directory != 5 || domainMask != 1 || home == NULL) {
        return NULL;
    }
    path = malloc(strlen(home) + sizeof "/Library");
    strcpy(path, home);
    strcat(path, "/Library");
    return path;
}
