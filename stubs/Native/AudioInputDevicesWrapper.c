// Stand-in for the native audio device layer "AudioInputDevicesWrapper" (not its code): ListEndpoints
// reports the stand-in microphones, name and device id as BSTRs, through the first callback, then
// calls the second. The first is the device that the engine's Microphone stand-in names.
#include <stdint.h>
#include <string.h>

typedef void (*DeviceInfoCallback)(const uint16_t *name, const uint16_t *id);
typedef void (*CompletionCallback)(void);

// A BSTR: the text's length in bytes, then the UTF-16 text ending with a 0; it points at the text.
static const uint16_t *bstr(uint32_t *buffer, const char *text)
{
    uint16_t *chars = (uint16_t *)(buffer + 1);
    size_t n = strlen(text);
    for (size_t i = 0; i <= n; i++) chars[i] = (unsigned char)text[i];
    buffer[0] = (uint32_t)(n * 2);
    return chars;
}

void ListEndpoints(DeviceInfoCallback onDevice, CompletionCallback onCompleted)
{
    static const char *devices[][2] = {
        { "Stand-in Microphone", "standin-mic-1" },
        { "Stand-in Headset Microphone", "standin-mic-2" },
    };
    uint32_t name[32], id[32];
    for (int i = 0; i < 2; i++) onDevice(bstr(name, devices[i][0]), bstr(id, devices[i][1]));
    onCompleted();
}
