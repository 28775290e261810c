/*
 * Stand-in for a Hubitat hub (a device, not rebuilt here): starts the stand-in hub server on
 * 127.0.0.1 and applies hub-side changes typed on standard input.
 * Usage: dotnet run --project stubs/Hub -- --port 8089 --app 7 --token secret [--scale C]
 */
using System;
using System.Threading;

namespace HubStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8089;
            string app = "7", token = "secret", scale = "F";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--app": app = args[i + 1]; break;
                    case "--token": token = args[i + 1]; break;
                    case "--scale": scale = args[i + 1]; break;
                }
            }
            HubServer hub = HubServer.Start(port, app, token, null, scale);
            Console.WriteLine($"Hub stand-in on http://127.0.0.1:{hub.Port}/apps/api/{app}/ (token {token}), events ws://127.0.0.1:{hub.Port}/eventsocket; type: attr <id> <name> <value> | mode <name> | hsm <status> | alert <value> | drop");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (w.Length == 4 && w[0] == "attr") hub.SetAttribute(w[1], w[2], w[3]);
                    else if (w.Length >= 2 && w[0] == "mode") hub.SetMode(line.Trim().Substring(5).Trim());
                    else if (w.Length == 2 && w[0] == "hsm") hub.SetHsm(w[1]);
                    else if (w.Length == 2 && w[0] == "alert") hub.Alert(w[1]);
                    else if (w.Length == 1 && w[0] == "drop") hub.DropSockets();
                    else if (w.Length > 0) Console.WriteLine("unknown: " + line);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // Standard input is closed: keep serving until Ctrl+C ends the process.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
