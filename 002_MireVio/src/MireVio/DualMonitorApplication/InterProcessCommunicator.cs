using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio.DualMonitorApplication
{
    /// <summary>
    /// Text messages between the two windows over loopback TCP, one message a line (UTF-8).
    /// Listens on receiverPort and sends to senderPort, connecting again when the link drops.
    /// Received messages are raised on the main thread, in Update.
    /// </summary>
    public class InterProcessCommunicator : MonoBehaviour
    {
        public enum Role
        {
            /// <summary>Both listens and sends.</summary>
            FullStackClient
        }

        /// <summary>How long a message waits for the other window before it is dropped.</summary>
        private const int SEND_GIVE_UP_MS = 5000;
        private const int RECONNECT_DELAY_MS = 200;
        private const int FLUSH_ON_CLOSE_MS = 1000;

        public int senderPort;
        public int receiverPort;
        public Role role;

        public event Action<string> OnMessageReceived;

        private readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
        private readonly BlockingCollection<string> outgoing = new BlockingCollection<string>();
        private readonly CancellationTokenSource closing = new CancellationTokenSource();
        private TcpListener listener;
        private Thread sender;

        /// <summary>
        /// Starts in Start, after the owner has set the ports in Awake.
        /// </summary>
        private void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, receiverPort);
            listener.Start();
            _ = AcceptClients(closing.Token);

            sender = new Thread(SendMessages) { IsBackground = true, Name = "IPC sender" };
            sender.Start();
        }

        private void Update()
        {
            while (received.TryDequeue(out string message))
            {
                try
                {
                    OnMessageReceived?.Invoke(message);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Queues a message for the other window.
        /// </summary>
        public void SendData(string data)
        {
            if (!outgoing.IsAddingCompleted)
                outgoing.Add(data);
        }

        private void OnDestroy()
        {
            // Messages queued just before closing (e.g. on quit) still get a moment to go out.
            outgoing.CompleteAdding();
            sender?.Join(FLUSH_ON_CLOSE_MS);
            closing.Cancel();
            listener?.Stop();
        }

        private async Task AcceptClients(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => ReceiveLines(client, token));
                }
            }
            catch (Exception e)
            {
                if (!token.IsCancellationRequested)
                    Debug.LogException(e);
            }
        }

        private void ReceiveLines(TcpClient client, CancellationToken token)
        {
            using (client)
            using (token.Register(client.Close))
            {
                try
                {
                    var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        received.Enqueue(line);
                }
                catch (Exception e)
                {
                    if (!token.IsCancellationRequested)
                        Debug.LogWarning("IPC connection lost: " + e.Message);
                }
            }
        }

        private void SendMessages()
        {
            TcpClient client = null;
            StreamWriter writer = null;
            foreach (string message in outgoing.GetConsumingEnumerable())
            {
                DateTime giveUp = DateTime.UtcNow.AddMilliseconds(SEND_GIVE_UP_MS);
                while (true)
                {
                    try
                    {
                        // The other side never writes on this link, so "readable" means it has
                        // closed (e.g. the window was restarted): connect again rather than lose
                        // the message.
                        if (client != null && client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0)
                        {
                            client.Dispose();
                            client = null;
                        }
                        if (client == null)
                        {
                            client = new TcpClient();
                            client.Connect(IPAddress.Loopback, senderPort);
                            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                        }
                        writer.WriteLine(message);
                        break;
                    }
                    catch (Exception e)
                    {
                        client?.Dispose();
                        client = null;
                        if (outgoing.IsAddingCompleted || DateTime.UtcNow > giveUp)
                        {
                            Debug.LogWarning($"IPC message dropped, port {senderPort} unreachable ({e.Message}): {message}");
                            break;
                        }
                        Thread.Sleep(RECONNECT_DELAY_MS);
                    }
                }
            }
            client?.Dispose();
        }
    }
}
