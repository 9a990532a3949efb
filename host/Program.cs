// The start program: does the Unity player's part. It registers the scenes that the scripts load by
// name, loads the first one, runs frames and reads one command a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using StandIn;

namespace Host
{
    public static class HostProgram
    {
        public static int Main(string[] args)
        {
            string role = "2d";
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--role") role = args[i + 1];
            Boot.Start(role);
            // The OpenAI API host that scripts name goes to the backend stand-in unless STANDIN_HOST_MAP says otherwise.
            if (Settings.HostMap.Length == 0) Settings.HostMap = "api.openai.com=" + new Uri(MireVio.Blocks.MireVioWebRequests.Servers.endpoint).Authority;

            var input = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) input.Add(line);
                input.Add("quit");
            }) { IsBackground = true };
            reader.Start();

            while (!Engine.HasQuit)
            {
                Engine.Frame();
                if (input.TryTake(out var command)) Commands.Run(command);
            }
            return 0;
        }
    }
}
