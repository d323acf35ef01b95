/*
 * Stand-in for kernel32.dll under Mono, which has none: the two INI calls IniOption
 * (DrariVik.EldaVel) makes, GetPrivateProfileString and WritePrivateProfileString, with the
 * Win32 meaning it relies on.
 * Sections and keys match whatever their case; a backslash in the path counts as '/', so
 * ".\option.ini" is option.ini in the current directory. kernel32.targets builds it into
 * libkernel32.so, and DrariVikEldaVel.dll.config maps kernel32.dll to that.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Opens the file, its path's backslashes read as '/'. */
static FILE *open_file(const char *path, const char *mode)
{
    char *name = strdup(path);
    for (char *c = name; *c; c++) {
        if (*c == '\\') *c = '/';
    }
    FILE *file = fopen(name, mode);
    free(name);
    return file;
}

/* The whole file as one string, or NULL when it can't be read; the caller frees it. */
static char *read_file(const char *path)
{
    FILE *file = open_file(path, "rb");
    if (!file) return NULL;
    fseek(file, 0, SEEK_END);
    long length = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *text = malloc(length + 1);
    text[fread(text, 1, length, file)] = '\0';
    fclose(file);
    return text;
}

/* Cuts the blanks from both ends of text, in place. */
static char *trim(char *text)
{
    while (isspace((unsigned char)*text)) text++;
    char *end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1])) *--end = '\0';
    return text;
}

/* Cuts the next line off *rest, without its line break. */
static char *next_line(char **rest)
{
    char *line = *rest;
    char *end = strchr(line, '\n');
    *rest = end ? end + 1 : line + strlen(line);
    if (end) *end = '\0';
    size_t length = strlen(line);
    if (length > 0 && line[length - 1] == '\r') line[length - 1] = '\0';
    return line;
}

/* For a "[name]" line: 1 and *in_section set to whether name is section; else 0. */
static int section_line(char *line, const char *section, int *in_section)
{
    char *start = trim(line);
    char *close = strchr(start, ']');
    if (*start != '[' || !close) return 0;
    *close = '\0';
    *in_section = strcasecmp(trim(start + 1), section) == 0;
    return 1;
}

/* For a "key=value" line whose key is key: its value; else NULL. */
static char *key_line(char *line, const char *key)
{
    char *equals = strchr(line, '=');
    if (!equals) return NULL;
    *equals = '\0';
    return strcasecmp(trim(line), key) == 0 ? trim(equals + 1) : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *returned, int size, const char *path)
{
    char *text = read_file(path);
    const char *value = NULL;
    int in_section = 0;
    for (char *rest = text; rest && *rest && !value;) {
        char *line = next_line(&rest);
        if (!section_line(line, section, &in_section) && in_section) value = key_line(line, key);
    }
    if (!value) value = def ? def : "";

    int length = 0;
    if (size > 0) {
        length = (int)strlen(value) < size - 1 ? (int)strlen(value) : size - 1;
        memcpy(returned, value, length);
        returned[length] = '\0';
    }
    free(text);
    return length;
}

/* Writes the key's line; a NULL value deletes the key, as on Win32. */
static void put_key(FILE *file, const char *key, const char *value)
{
    if (value) fprintf(file, "%s=%s\r\n", key, value);
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = read_file(path);
    FILE *file = open_file(path, "wb");
    if (!file) {
        free(text);
        return 0;
    }
    int in_section = 0, section_seen = 0, written = 0;
    for (char *rest = text; rest && *rest;) {
        char *line = next_line(&rest);
        char *scratch = strdup(line);
        int was_in_section = in_section;
        if (section_line(scratch, section, &in_section)) {
            /* Leaving the section without the key: it goes at the section's end. */
            if (was_in_section && !written) {
                put_key(file, key, value);
                written = 1;
            }
            section_seen |= in_section;
            fprintf(file, "%s\r\n", line);
        } else if (in_section && !written && key_line(scratch, key)) {
            put_key(file, key, value);
            written = 1;
        } else {
            fprintf(file, "%s\r\n", line);
        }
        free(scratch);
    }
    if (!written) {
        if (!section_seen) fprintf(file, "[%s]\r\n", section);
        put_key(file, key, value);
    }
    free(text);
    return fclose(file) == 0;
}
