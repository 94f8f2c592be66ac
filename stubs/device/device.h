/* Stand-in for the Windows CE device: the shared declarations of libcedevice.so (see README). */
#ifndef CEDEVICE_H
#define CEDEVICE_H
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_DATA 13
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED_SPI 120
#define ERROR_ALREADY_EXISTS 183
#define ERROR_MORE_DATA 234
#define WAIT_TIMEOUT 258

typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;
typedef struct { int32_t left, top, right, bottom; } RECT;

/* util.c */
char *u16_to_u8(const uint16_t *s);
uint16_t *u8_to_u16(const char *s, size_t *length);
size_t u16_len(const uint16_t *s);
char *device_path(const char *path);
int make_dirs(const char *hostPath);
void copy_u8(char *buffer, int size, const char *text);
int copy_u16(uint16_t *buffer, int size, const char *text);

/* registry.c */
int registry_set(uint32_t root, const char *subKey, const char *name, uint32_t type, const void *data, uint32_t size);
int registry_get(uint32_t root, const char *subKey, const char *name, uint32_t *type, void *data, uint32_t *size);

/* system.c: device-wide values that the setup calls set and read (indices of DeviceSetup.Value) */
extern int device_values[32];
enum { GESTURES_OFF = 13, HARD_RESETS = 14, SOFT_RESETS = 15, CLEAN_REBOOT_FLAG = 16 };

#endif
