// Stand-in for the hologram display SDK (not its code): the display system reports as many displays
// as the setting STANDIN_DISPLAYS says when asked (default 0), all of one device type, with
// calibrations already loaded; the hologram camera holds its properties and a plain single-view camera. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio
{
    public enum LKGDeviceType { PortraitGen3 }

    public class Calibration
    {
        public LKGDeviceType GetDeviceType() => LKGDeviceType.PortraitGen3;
    }

    public class LKGDisplay
    {
        public Calibration calibration = new Calibration();
    }

    public static class LKGDisplaySystem
    {
        static readonly LKGDisplay display = new LKGDisplay();

        public static bool IsLoading => false;
        /// <summary>Read when asked, so a display can be plugged in or out while the program runs.</summary>
        public static int LKGDisplayCount => int.TryParse(Environment.GetEnvironmentVariable("STANDIN_DISPLAYS"), out int n) ? n : 0;
        public static LKGDisplay Get(int index) => index < LKGDisplayCount ? display : throw new ArgumentOutOfRangeException(nameof(index));
        public static Task WaitForCalibrations() => Task.CompletedTask;
        public static Task<bool> Reconnect() => Task.FromResult(true);
    }

    [Serializable]
    public class HologramCameraProperties
    {
        public float Size = 5;
    }

    public class HologramCamera : MonoBehaviour
    {
        static readonly List<HologramCamera> enabledCameras = new List<HologramCamera>();

        [SerializeField] HologramCameraProperties cameraProperties = new HologramCameraProperties();
        Camera singleViewCamera;

        /// <summary>The first enabled hologram camera.</summary>
        public static HologramCamera Instance => enabledCameras.Count > 0 ? enabledCameras[0] : null;

        public HologramCameraProperties CameraProperties => cameraProperties;
        public LKGDeviceType DeviceType => LKGDisplaySystem.LKGDisplayCount > 0 ? LKGDisplaySystem.Get(0).calibration.GetDeviceType() : LKGDeviceType.PortraitGen3;

        public Camera SingleViewCamera
        {
            get
            {
                if (!singleViewCamera)
                {
                    singleViewCamera = new GameObject("Single-View Camera").AddComponent<Camera>();
                    singleViewCamera.transform.SetParent(transform, false);
                }
                return singleViewCamera;
            }
        }

        void OnEnable() => enabledCameras.Add(this);
        void OnDisable() => enabledCameras.Remove(this);
    }

    public class UISetup : MonoBehaviour { }

    public static class MacWindowing
    {
        /// <summary>Moves and sizes the named window; there is no window here.</summary>
        public static void SetWindowRect(string windowTitle, int x, int y, uint width, uint height) { }
    }
}
