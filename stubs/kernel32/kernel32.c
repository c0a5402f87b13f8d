/*
 * Stands in for kernel32.dll's CreateFile and CloseHandle, as the overlay handlers declare them,
 * on Linux under Mono. Built into libkernel32.so and loaded into mono with
 * LD_PRELOAD=<absolute path>/libkernel32.so, so that the handlers' kernel32.dll calls find it.
 * Linux has no alternate data streams: the stream PATH:SyncStatus is the file of that very name.
 * The handle comes from Mono's own file layer (System.IO.MonoIO), as Mono's FileStream wants.
 */
#include <stddef.h>
#include <stdint.h>

typedef struct _MonoObject MonoObject;
typedef struct _MonoClass MonoClass;
typedef struct _MonoImage MonoImage;
typedef struct _MonoMethod MonoMethod;

MonoImage *mono_get_corlib(void);
MonoClass *mono_class_from_name(MonoImage *image, const char *name_space, const char *name);
MonoMethod *mono_class_get_method_from_name(MonoClass *klass, const char *name, int param_count);
MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
void *mono_object_unbox(MonoObject *obj);

#define INVALID_HANDLE_VALUE ((intptr_t)-1)

enum { FILE_MODE_OPEN = 3, FILE_ACCESS_READ = 1, FILE_OPTIONS_NONE = 0 };

static MonoClass *mono_io(void)
{
    return mono_class_from_name(mono_get_corlib(), "System.IO", "MonoIO");
}

/* Opens lpFileName (UTF-16) for reading; INVALID_HANDLE_VALUE where it can't. */
intptr_t CreateFile(const uint16_t *lpFileName, int32_t dwDesiredAccess, int32_t dwShareMode,
                    void *lpSecurityAttributes, int32_t dwCreationDisposition,
                    int32_t dwFlagsAndAttributes, void *hTemplateFile)
{
    MonoMethod *open = mono_class_get_method_from_name(mono_io(), "Open", 6);
    int32_t mode = FILE_MODE_OPEN, access = FILE_ACCESS_READ, options = FILE_OPTIONS_NONE, error = 0;
    void *args[] = { (void *)lpFileName, &mode, &access, &dwShareMode, &options, &error };
    MonoObject *exc = NULL;
    MonoObject *handle = mono_runtime_invoke(open, NULL, args, &exc);
    if (exc != NULL || handle == NULL)
        return INVALID_HANDLE_VALUE;
    return *(intptr_t *)mono_object_unbox(handle);
}

int32_t CloseHandle(intptr_t hObject)
{
    MonoMethod *close = mono_class_get_method_from_name(mono_io(), "Close", 2);
    int32_t error = 0;
    void *args[] = { &hObject, &error };
    MonoObject *exc = NULL;
    MonoObject *closed = mono_runtime_invoke(close, NULL, args, &exc);
    return exc == NULL && closed != NULL && *(uint8_t *)mono_object_unbox(closed);
}
