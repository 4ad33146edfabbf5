/*
 * Stand-in for KERNEL32.DLL's GetPrivateProfileString, which does not exist off Windows.
 * ScenarioParser.IniFile calls it through DllImport("KERNEL32.DLL"); the build compiles this file
 * into libKERNEL32.DLL.so next to the assemblies, where .NET looks for that library.
 *
 * It copies the value of one key of one section of an INI file, at most nSize-1 characters and a
 * terminating NUL, or the default when the file, section or key is absent. Section and key names
 * are compared without case and the value is trimmed of surrounding blanks. It returns the number
 * of characters copied, not counting the NUL.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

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

static unsigned int copy_value(const char *value, char *returned, unsigned int size)
{
    size_t length = strlen(value);
    if (size == 0)
        return 0;
    if (length > size - 1)
        length = size - 1;
    memcpy(returned, value, length);
    returned[length] = '\0';
    return (unsigned int)length;
}

unsigned int GetPrivateProfileString(const char *appName, const char *keyName, const char *defaultValue,
                                     char *returned, unsigned int size, const char *fileName)
{
    char line[4096];
    int inSection = 0;
    FILE *file = fopen(fileName, "r");
    if (file != NULL)
    {
        while (fgets(line, sizeof line, file) != NULL)
        {
            char *text = trim(line);
            char *equal;
            if (*text == '[')
            {
                char *close = strchr(text, ']');
                if (close != NULL)
                    *close = '\0';
                inSection = strcasecmp(trim(text + 1), appName) == 0;
                continue;
            }
            equal = strchr(text, '=');
            if (!inSection || equal == NULL || *text == ';')
                continue;
            *equal = '\0';
            if (strcasecmp(trim(text), keyName) == 0)
            {
                fclose(file);
                return copy_value(trim(equal + 1), returned, size);
            }
        }
        fclose(file);
    }
    return copy_value(defaultValue != NULL ? defaultValue : "", returned, size);
}
