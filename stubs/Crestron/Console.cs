/*
 * Stand-in for the host SDK (Crestron Home): the control system's console. Lines go to standard
 * output; a console command is answered with the reply the host registered for it.
 */
using System.Collections.Generic;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        private static readonly Dictionary<string, string> replies = new Dictionary<string, string>();

        public static void PrintLine(string message) => System.Console.WriteLine(message);

        /// <summary>
        /// Sets what the control system answers to a console command.
        /// </summary>
        public static void RegisterReply(string command, string reply) { lock (replies) replies[command] = reply; }

        public static bool SendControlSystemCommand(string command, ref string response)
        {
            lock (replies)
            {
                if (replies.TryGetValue(command, out string? reply)) { response = reply; return true; }
            }
            response = string.Empty;
            return false;
        }
    }
}
