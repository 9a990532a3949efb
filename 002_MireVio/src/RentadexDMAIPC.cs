using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MireVio;
using MireVio.DualMonitorApplication;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;
using Random = UnityEngine.Random;

public class RentadexDMAIPC : DualMonitorApplicationBaseIPC
{
    /// <summary>
    ///  Singleton instance.
    /// </summary>
    public static RentadexDMAIPC instance;
    public bool isDualMonitorAppRunning = false;
    public delegate void MessageReceivedDelegate(IpcMessage message, string data = null);
    public MessageReceivedDelegate OnMessageEvent;
    public MessageReceivedDelegate OnMessageReceived;

    /// <summary>
    /// Shape of the shared ports file; the sender port is written and read under the JSON key
    /// "_id".
    /// </summary>
    public struct Ports
    {
        [JsonProperty("_id")] 
        public int senderPort;
        public int receiverPort;
    }

    private string FILE_NAME = "ports";
    private string msg = "";

    private string directory = "ipc";

    /// <summary>
    /// Returns (sender, receiver) as saved by the 2D window, or the component's own ports when no
    /// file exists yet.
    /// </summary>
    public (int, int) GetPorts()
    {
        var fullPath = Application.persistentDataPath + "/" + directory + "/" + FILE_NAME;
 if (File.Exists(fullPath))
 {
     byte[] encryptedData = File.ReadAllBytes(fullPath);
     // The file holds plain UTF-8 JSON; no decryption step is applied despite the variable name.
     var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Ports>(System.Text.Encoding.UTF8.GetString(encryptedData));
     Debug.Log("get sender and receiver port from " + fullPath);
     return (data.senderPort, data.receiverPort);
 } else
 {
     return (ipc.senderPort, ipc.receiverPort);

 }
    }
    /// <summary>
    /// Overwrites the shared ports file each time, so the display process always reads the pair
    /// from the latest 2D window start.
    /// </summary>
    public void SavePorts(int _senderPort, int _receiverPort)
    {
        string ipcFolder = Application.persistentDataPath + "/" + directory;
        string fullPath = ipcFolder + "/" + FILE_NAME;
     

        Ports ports = new Ports();
        ports.senderPort = _senderPort;
        ports.receiverPort = _receiverPort;

        string serializedPredictions = JsonConvert.SerializeObject(ports);
        if (!Directory.Exists(ipcFolder))
        {
            Directory.CreateDirectory(ipcFolder);
        }
        File.WriteAllBytes(fullPath, System.Text.Encoding.UTF8.GetBytes(serializedPredictions));
        msg = serializedPredictions + "save sender and receiver port to "+fullPath;
    }
    public class FreePortFinder
    {
        /// <summary>
        /// Returns the first port in [startPort, endPort] that a loopback listener can bind. The
        /// listener is stopped at once, so another process can still take the port before it is
        /// used.
        /// </summary>
        public static int FindFreePort(int startPort, int endPort)
        {
            // Iterate over the specified port range
            for (int port = startPort; port <= endPort; port++)
            {
                //check if this port is used by other application
                TcpListener tcpListener = null;
                try
                {
                    // Try to create a TCP listener on the current port
                     tcpListener = new TcpListener(IPAddress.Loopback, port);
                    tcpListener.Start();
                    // If successful, the port is free, return it
                    return port;
                }
                catch (SocketException)
                {
                    // If an exception is thrown, the port is already in use
                    // Move to the next port in the range
                    continue;
                }
                finally
                {
                    // Make sure to stop the TCP listener if it was created
                    tcpListener?.Stop();
                }
            }

            // If no free ports are found in the specified range, throw an exception
            throw new Exception("No free ports available in the specified range.");
        }
    }




    /// <summary>
    ///  Called when the DMA is created.
    /// </summary>
    public override void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        ipc = GetComponent<InterProcessCommunicator>();
        if (automaticallyHandleIPC)
        {
            if (display == DualMonitorApplicationDisplay.Window2D)
            {
                // Random base spreads ranges across launches. Example: base 6500 gives receiver
                // range 6500-7500 and sender range 4500-5500, so the two never overlap.
                int fromPort = UnityEngine.Random.Range(6000, 7100);
                int toPort = fromPort+1000;

                ipc.receiverPort = FreePortFinder.FindFreePort(fromPort,toPort);
                ipc.senderPort = FreePortFinder.FindFreePort(fromPort-2000, fromPort-1000);
                //save the port to a file so that the lkg 2d monitor app could retrieve it
                SavePorts(ipc.senderPort, ipc.receiverPort);
                Debug.Log(ipc.receiverPort+ " 2d recevier , sender "+ipc.senderPort);

            }
            else
            {
                
                //retrieve the port from a file
                (ipc.receiverPort, ipc.senderPort) = GetPorts();
                Debug.Log(ipc.receiverPort+ " 3d recevier , sender "+ipc.senderPort);


            }
            ipc.role = InterProcessCommunicator.Role.FullStackClient;
        }
        ipc.OnMessageReceived += IpcReceiveMessage;
    }

    public override void OnDestroy()
    {
        ipc.OnMessageReceived -= IpcReceiveMessage;
    }
    public void IpcReceiveMessage(string message)
    {
        switch (message)
        {
   
            default:
                //when message contains the separator, split it into event and data
                if (message.Contains("@@"))
                {
                    var splittedMsg = message.Split("@@");
                    var msg = (IpcMessage)Enum.Parse(typeof(IpcMessage), splittedMsg[0]);
                    // Only the first data segment after the separator is kept; text after a second
                    // "@@" is dropped.
                    var data = splittedMsg[1];
                    Log("<= ReceiveMessage - event:" + splittedMsg[0] + " data:" + data);
                    ReceiveMessage(msg, data);
                }
                //it doesn't have data
                else
                {
                    Log("<= ReceiveMessag - event:" + message);
                    IpcMessage msg3 = (IpcMessage)Enum.Parse(typeof(IpcMessage), message);
                    ReceiveMessage(msg3);
                }

                break;
        }
    }
    /// <summary>
    /// Updates running state before notifying listeners, so handlers see the new
    /// isDualMonitorAppRunning value.
    /// </summary>
    public void ReceiveMessage(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.OnLkgQuit:
                isDualMonitorAppRunning = false;
                break;

            case IpcMessage.OnLkgReady:

                isDualMonitorAppRunning = true;

                break;
            case IpcMessage.quit:
                Application.Quit();
                break;
        }

        OnMessageReceived?.Invoke(message, data);
        OnMessageEvent?.Invoke(message, data);

    }

    /// <summary>
    /// Messages are only put on the wire once the other side is known to be running, but local
    /// listeners are always notified.
    /// </summary>
    public void IpcSendMessage(IpcMessage message, string data = null)
    {
        Log(string.Format("=> SendMessage - event:{0} data:{1}", message, data));

        // we know LKG is up and running when we send this message.
        if (message == IpcMessage.OnLkgReady)
        {
            isDualMonitorAppRunning = true;
        }

        if (isDualMonitorAppRunning)
        {
            if (data == null)
                ipc.SendData(string.Format("{0}", message));
            else
                ipc.SendData(string.Format("{0}@@{1}", message, data));
        }

        OnMessageEvent?.Invoke(message, data);
    }

    private void Log(string msg)
    {
        // Usage updates are frequent and are kept out of the log.
        if (msg.Contains("UserUsageUpdated"))
            return;
        if (Application.isEditor) { Debug.Log("<color=blue>[DMA]</color> " + msg); }
        else { Debug.Log("[IPC] " + msg); }
    }
}
