/*
 * Stand-in for Windows' user32.dll: SendInput only. Where SantaKey is not built on Windows the
 * build compiles this file into libuser32.so beside SantaKey.exe, where Mono finds it for
 * DllImport("user32.dll"). It writes to standard output what a focused text box would receive:
 * each Unicode key down as its character in UTF-8 (a surrogate pair joined), VK_RETURN as a line
 * break and VK_TAB as a tab.
 */
#include <stdint.h>
#include <stdio.h>

#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 0x0002
#define KEYEVENTF_UNICODE 0x0004
#define VK_TAB 0x09
#define VK_RETURN 0x0D

typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;

static uint32_t high_surrogate;

static void put_utf8(uint32_t c)
{
    if (c < 0x80) {
        putchar(c);
    } else if (c < 0x800) {
        putchar(0xC0 | c >> 6);
        putchar(0x80 | (c & 0x3F));
    } else if (c < 0x10000) {
        putchar(0xE0 | c >> 12);
        putchar(0x80 | (c >> 6 & 0x3F));
        putchar(0x80 | (c & 0x3F));
    } else {
        putchar(0xF0 | c >> 18);
        putchar(0x80 | (c >> 12 & 0x3F));
        putchar(0x80 | (c >> 6 & 0x3F));
        putchar(0x80 | (c & 0x3F));
    }
}

uint32_t SendInput(uint32_t count, const INPUT *inputs, int32_t size)
{
    if (size != (int32_t)sizeof(INPUT))
        return 0;
    for (uint32_t i = 0; i < count; i++) {
        const KEYBDINPUT *ki = &inputs[i].u.ki;
        if (inputs[i].type != INPUT_KEYBOARD || (ki->dwFlags & KEYEVENTF_KEYUP))
            continue;
        if (ki->dwFlags & KEYEVENTF_UNICODE) {
            if (ki->wScan >= 0xD800 && ki->wScan < 0xDC00) {
                high_surrogate = ki->wScan;
            } else if (ki->wScan >= 0xDC00 && ki->wScan < 0xE000 && high_surrogate) {
                put_utf8(0x10000 + ((high_surrogate - 0xD800) << 10) + (ki->wScan - 0xDC00));
                high_surrogate = 0;
            } else {
                put_utf8(ki->wScan);
            }
        } else if (ki->wVk == VK_RETURN) {
            putchar('\n');
        } else if (ki->wVk == VK_TAB) {
            putchar('\t');
        }
    }
    fflush(stdout);
    return count;
}
