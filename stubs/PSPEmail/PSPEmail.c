/*
 * Stand-in for PSPEmail.dll, the host's native bridge to MAPI (not to be had). It exports what
 * SimpleMAPIMessenger and ExtendedMAPIMessenger call, with Ansi strings: a Simple MAPI handle that
 * keeps the attached files and the last error, and a send through MAPISendMail of mapi32.dll,
 * loaded at run time, with the mail client's dialog. It has no Extended MAPI.
 *
 * Build (Windows x64, or Debian's gcc-mingw-w64-x86-64):
 *   x86_64-w64-mingw32-gcc -shared -O2 -Wall -Wextra -o stubs/PSPEmail/PSPEmail.dll stubs/PSPEmail/PSPEmail.c
 */
#include <windows.h>
#include <mapi.h>
#include <stdlib.h>
#include <string.h>

#define PSPEMAIL_API __declspec(dllexport)

typedef struct SimpleMapi
{
    char **files;
    ULONG fileCount;
    ULONG lastError;
} SimpleMapi;

/* The stand-in has no Extended MAPI. */
PSPEMAIL_API int WINAPI IsExtendedMAPISupported(void)
{
    return 0;
}

/* A new handle with no files, or NULL when there is no memory for it. */
PSPEMAIL_API SimpleMapi *WINAPI SimpleMAPIInitialize(void)
{
    return (SimpleMapi *)calloc(1, sizeof(SimpleMapi));
}

/* Keeps one more file to attach; 1 on success, else 0 with the error kept. */
PSPEMAIL_API int WINAPI SimpleMAPIAttach(SimpleMapi *mapi, const char *file)
{
    char **files;
    char *copy;
    size_t length;

    if (mapi == NULL)
    {
        return 0;
    }
    if (file == NULL || *file == '\0')
    {
        mapi->lastError = MAPI_E_ATTACHMENT_NOT_FOUND;
        return 0;
    }

    length = strlen(file) + 1;
    copy = (char *)malloc(length);
    files = (char **)realloc(mapi->files, (mapi->fileCount + 1) * sizeof(char *));
    if (files != NULL)
    {
        mapi->files = files;
    }
    if (copy == NULL || files == NULL)
    {
        free(copy);
        mapi->lastError = MAPI_E_INSUFFICIENT_MEMORY;
        return 0;
    }

    memcpy(copy, file, length);
    mapi->files[mapi->fileCount++] = copy;
    return 1;
}

/* Hands the attached files to the mail client's dialog; 1 on SUCCESS_SUCCESS, else 0 with the
   error kept. */
PSPEMAIL_API int WINAPI SimpleMAPISend(SimpleMapi *mapi, HWND hWnd, const char *subject, const char *body)
{
    HMODULE library;
    LPMAPISENDMAIL sendMail;
    MapiFileDesc *descriptions;
    MapiMessage message;
    ULONG index;
    ULONG result;

    if (mapi == NULL)
    {
        return 0;
    }

    library = LoadLibraryA("mapi32.dll");
    if (library == NULL)
    {
        mapi->lastError = MAPI_E_NOT_SUPPORTED;
        return 0;
    }
    sendMail = (LPMAPISENDMAIL)(void (*)(void))GetProcAddress(library, "MAPISendMail");
    descriptions = (MapiFileDesc *)calloc(mapi->fileCount + 1, sizeof(MapiFileDesc));
    if (sendMail == NULL || descriptions == NULL)
    {
        free(descriptions);
        FreeLibrary(library);
        mapi->lastError = sendMail == NULL ? MAPI_E_NOT_SUPPORTED : MAPI_E_INSUFFICIENT_MEMORY;
        return 0;
    }

    for (index = 0; index < mapi->fileCount; index++)
    {
        descriptions[index].nPosition = (ULONG)-1;
        descriptions[index].lpszPathName = mapi->files[index];
    }
    memset(&message, 0, sizeof(message));
    message.lpszSubject = (LPSTR)subject;
    message.lpszNoteText = (LPSTR)body;
    message.nFileCount = mapi->fileCount;
    message.lpFiles = mapi->fileCount != 0 ? descriptions : NULL;

    result = sendMail(0, (ULONG_PTR)hWnd, &message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
    free(descriptions);
    FreeLibrary(library);
    if (result == SUCCESS_SUCCESS)
    {
        return 1;
    }
    mapi->lastError = result;
    return 0;
}

/* Frees the handle and its files. */
PSPEMAIL_API int WINAPI SimpleMAPITerminate(SimpleMapi *mapi)
{
    ULONG index;

    if (mapi == NULL)
    {
        return 0;
    }
    for (index = 0; index < mapi->fileCount; index++)
    {
        free(mapi->files[index]);
    }
    free(mapi->files);
    free(mapi);
    return 1;
}

/* The last MAPI error of the handle; with no handle, the failure to make one. */
PSPEMAIL_API int WINAPI SimpleMAPIGetLastError(SimpleMapi *mapi)
{
    return mapi == NULL ? MAPI_E_INSUFFICIENT_MEMORY : (int)mapi->lastError;
}
