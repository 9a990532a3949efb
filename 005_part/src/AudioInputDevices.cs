/*
 * Asks the native AudioInputDevicesWrapper library to list audio input endpoints, gathering each
 * reported name and id into a shared static list through callbacks. Get clears that list and the
 * completion flag, starts the native listing, then returns a task that spins until the completion
 * callback sets the flag or two seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;

public class AudioInputDevices
{
    public static List<InputDevice> inputDevices = new List<InputDevice>();
    
    public static bool isInitialized = false;
    
    /// <summary>
    /// The native side passes each device as two BSTR strings, name first and id second.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private delegate void DeviceInfoCallback([MarshalAs(UnmanagedType.BStr)]string deviceName, [MarshalAs(UnmanagedType.BStr)] string deviceId);
    
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void CompletionCallback();

    [DllImport("AudioInputDevicesWrapper", EntryPoint = "ListEndpoints")]
    private static extern void ListEndpoints(DeviceInfoCallback deviceInfoCallback, CompletionCallback completionCallback);

    public static void OnDeviceFound(string deviceName, string deviceId)
    {
        // The constructor takes the id first, so the callback's argument order is reversed here.
        inputDevices.Add(new InputDevice(deviceId, deviceName));
    }

    public static void OnListEndpointsCompleted()
    {
        isInitialized = true;
    }

    public static Task<List<InputDevice>> Get()
    {
        // Start each call with a new list and the completion flag cleared, so devices and the
        // completion of an earlier lookup are not mixed in.
        inputDevices = new List<InputDevice>();
        isInitialized = false;
        DeviceInfoCallback deviceInfoCallback = OnDeviceFound;
        CompletionCallback listCompleted = OnListEndpointsCompleted;
        ListEndpoints(deviceInfoCallback, listCompleted);

        DateTime startTime = DateTime.Now;
        
        return Task.Run(() =>
        {
            while (!isInitialized)
            {
                // On timeout an error is logged and the task returns whatever devices arrived so
                // far, which may be an empty list.
                if (DateTime.Now.Subtract(startTime).TotalSeconds > 2)
                {
                    Debug.LogError("Failed to get input devices.");
                    break;
                }
            }
            return inputDevices;
        });
    }

    /// <summary>
    /// The id and name are fixed at construction.
    /// </summary>
    public class InputDevice
    {
        public string uid { get; }
        public string name { get;  }

        public InputDevice(string deviceUID, string deviceName)
        {
            uid = deviceUID;
            name = deviceName;
        }
    }
}
