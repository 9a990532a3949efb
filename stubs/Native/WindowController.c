/* Stand-in for the native window controller library (not its code): the display window's request
   for microphone access is granted at once. Returns a 4-byte boolean, as the C# import reads it. */
int request_mic_access_synchronous(void)
{
    return 1;
}
