/*
 * Launches the companion display process for the dual-monitor setup. StartMireVioExe first checks
 * that at least one LKG display is present and sends ConnectFailed over RentadexDMAIPC if there is
 * none. Otherwise it announces StartLkgApp. In the editor it then starts a local executable
 * directly; in a build it waits for display calibrations before handing off to the base
 * StartProcess. Every path calls RentadexDMAIPC.instance, so that component's Awake must already
 * have run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MireVio;
using MireVio.DualMonitorApplication;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;

public class RentadexDMAManager : DualMonitorApplicationManager
{
    public new static RentadexDMAManager instanceL => instance.GetComponent<RentadexDMAManager>();

    /// <summary>
    ///  The IPC process of the DMA.
    /// </summary>
    public Process Process { get => process; set => process = value; }


    /// <summary>
    ///  Constructor.
    /// </summary>
    public RentadexDMAManager(DualMonitorApplicationDisplay display) : base(display)
    {
        this.display = display;
    }

    /// <summary>
    /// Exceptions from waiting or starting are logged and swallowed, so a caller that does not
    /// await this task never sees the failure.
    /// </summary>
    public async Task StartProcessAfterDisplaysReady()
    {
        try
        {
            await LKGDisplaySystem.WaitForCalibrations();
            base.StartProcess();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    public bool StartMireVioExe()
    {
        // A count of zero means there is no display to drive, so the other side is told
        // ConnectFailed and nothing is launched.
        if (LKGDisplaySystem.LKGDisplayCount < 1)
        {
            Debug.Log("LKG is not running, not booting up LKGDisplay.exe");
            RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.ConnectFailed);
            return false;
        }

        if (Application.isEditor)
        {
            string localExePath = "";
            Debug.Log("Editor LKG mode: Loading from " + localExePath);
            if (!Directory.Exists(Path.GetDirectoryName(localExePath)))
            {
                Debug.LogError("LKGDisplay not found! Run a build first to test from the Unity Editor. Rentadex > Build");
                return false;
            }

            RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.StartLkgApp);
            ProcessStartInfo pStart = new ProcessStartInfo(localExePath);
            // The handle goes into the field behind the Process property.
            process = Process.Start(pStart);
            return true;
        }

        RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.StartLkgApp);
        // This call is not awaited, so true is returned as soon as the launch is scheduled, before
        // calibrations finish or any process exists.
        StartProcessAfterDisplaysReady();
        return true;
    }
}
