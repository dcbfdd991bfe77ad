/*
 * Stand-in for the three kernel32 calls that ZenlaTor.PInvokeWin32Api makes (CreateFileW, ReadFile,
 * CloseHandle), for running off Windows. There are no NTFS streams here: the stream "file:name" is
 * the ordinary file literally named "file:name" beside "file". Paths come as UTF-16 and may use
 * backslashes, which become slashes. Only reading is supported. Built into libkernel32.so beside
 * ElriVik.exe by src/ElriVik.csproj.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

static char *utf16_to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length] != 0)
    {
        length++;
    }
    char *result = malloc(length * 3 + 1);
    char *out = result;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t code = text[i];
        if (code >= 0xD800 && code <= 0xDBFF && text[i + 1] >= 0xDC00 && text[i + 1] <= 0xDFFF)
        {
            code = 0x10000 + ((code - 0xD800) << 10) + (text[i + 1] - 0xDC00);
            i++;
        }
        if (code == '\\')
        {
            *out++ = '/';
        }
        else if (code < 0x80)
        {
            *out++ = (char)code;
        }
        else if (code < 0x800)
        {
            *out++ = (char)(0xC0 | (code >> 6));
            *out++ = (char)(0x80 | (code & 0x3F));
        }
        else if (code < 0x10000)
        {
            *out++ = (char)(0xE0 | (code >> 12));
            *out++ = (char)(0x80 | ((code >> 6) & 0x3F));
            *out++ = (char)(0x80 | (code & 0x3F));
        }
        else
        {
            *out++ = (char)(0xF0 | (code >> 18));
            *out++ = (char)(0x80 | ((code >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((code >> 6) & 0x3F));
            *out++ = (char)(0x80 | (code & 0x3F));
        }
    }
    *out = 0;
    return result;
}

void *CreateFileW(const uint16_t *fileName, uint32_t desiredAccess, uint32_t shareMode, void *securityAttributes,
                  uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateFile)
{
    char *path = utf16_to_utf8(fileName);
    int fd = open(path, O_RDONLY);
    free(path);
    return fd < 0 ? INVALID_HANDLE_VALUE : (void *)(intptr_t)fd;
}

int ReadFile(void *file, void *buffer, uint32_t bytesToRead, uint32_t *bytesRead, void *overlapped)
{
    ssize_t count = read((int)(intptr_t)file, buffer, bytesToRead);
    *bytesRead = count < 0 ? 0 : (uint32_t)count;
    return count >= 0;
}

int CloseHandle(void *handle)
{
    return close((int)(intptr_t)handle) == 0;
}
