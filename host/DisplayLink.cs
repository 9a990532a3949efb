// The 2D window's parts of the display link, as its scene file holds them: the connect side button,
// the Connect and Disconnect popups' buttons, and the status indicators (and the Interrupt button, shown
// while the character talks) that follow the IPC messages.
using System.Collections.Generic;
using UnityEngine;
using static IpcMessage;

namespace Host
{
    public static class DisplayLink
    {
        static readonly IpcMessage[] linkEnds = { OnLkgQuit, QuitLkgApp };
        static readonly IpcMessage[] characterEnds = { PauseConversation, OnLkgQuit, QuitLkgApp, On2DSceneUnloaded, OnLkgUnloadCharacter };

        public static void Build2D(GameObject canvas)
        {
            var connect = TwoDScene.SideButton(canvas.transform.Find("Select Page/Side Buttons").gameObject, "Connect");
            connect.Add<ConnectButton>(new { button = connect });
            var popups = canvas.transform.Find("PopUps");
            TwoDScene.Texts(popups.Find("Connect").gameObject, "Connect the display?", "The character moves to the hologram display.", "Connect", "Cancel");
            popups.Find("Connect/Yes").gameObject.Add<ClickToConnect>();
            TwoDScene.Texts(popups.Find("Disconnect").gameObject, "Disconnect the display?", "The character comes back to this window.", "Disconnect", "Cancel");
            popups.Find("Disconnect/Yes").gameObject.Add<ButtonIPCMessageSender>(new { MessageSentOnClick = OnDisconnect });

            var status = Build.Node("Display Status", canvas.transform.Find("Select Page").gameObject);
            Indicator(status, "Connecting", new[] { StartLkgApp }, new[] { OnLkgReady, ConnectFailed }, linkEnds);
            Indicator(status, "Connected", new[] { OnLkgReady }, linkEnds);
            Indicator(status, "No Display Found", new[] { ConnectFailed }, new[] { StartLkgApp, OnLkgReady });
            Indicator(status, "Listening", new[] { CharacterListening }, new[] { CharacterTalking }, characterEnds);
            Indicator(status, "Talking", new[] { CharacterTalking }, new[] { CharacterListening }, characterEnds);
            canvas.transform.Find("Select Page/Conversation Controls/Interrupt").gameObject.Add<StatusIndicatorHandler>(new { onMessages = new List<IpcMessage> { CharacterTalking }, offMessages = new List<IpcMessage>(characterEnds) { CharacterListening } });
        }

        /// <summary>Writes a command line to the display program's console (the microphone is the machine's: `say` goes to both).</summary>
        public static string Send(string line)
        {
            var process = Object.FindObjectOfType<RentadexDMAManager>()?.Process;
            if (process == null || process.HasExited) return "host: no display program";
            process.StandardInput.WriteLine(line);
            return "";
        }

        static void Indicator(GameObject parent, string label, IpcMessage[] on, params IpcMessage[][] off)
        {
            var offMessages = new List<IpcMessage>();
            foreach (var list in off) offMessages.AddRange(list);
            Build.Text(label, parent, label).gameObject.Add<StatusIndicatorHandler>(new { onMessages = new List<IpcMessage>(on), offMessages });
        }
    }
}
