/*
 * Reads the control system's firmware version with a console command, matches the reply and caches
 * it for the life of the process. version and atLeast both take the lock and call refresh, which
 * stops after one success. After three failed tries it allows at most one more try per minute.
 * atLeast compares major and then minor, and returns the caller's unknown value while no version
 * is known.
 */
using Crestron.SimplSharp;
using System;
using System.Text.RegularExpressions;

namespace SOLNOTEC.License
{
    public static class SOLNOTECHomeVersion
    {
        public static Action<string> onConsole;
        public static Action<string, Exception> onException;
        /// <summary>
        /// Parsed from the same match as versionText, and meaningful only once versionText is
        /// non-empty.
        /// </summary>
        private static int majorVersion;
        private static int minorVersion;
        /// <summary>
        /// attempts counts every lookup and is never reset; lastAttempt holds the
        /// Environment.TickCount of the latest one.
        /// </summary>
        private static int attempts;
        private static int lastAttempt;
        private readonly static object sync = new object();
        private static string versionText = string.Empty;

        public static string version()
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0056\u003a\u0076\u0065\u0072\u0073\u0069\u006f\u006e\u0020\u003d\u003d\u003d");
            }
            lock (sync)
            {
                refresh();
                return versionText;
            }
        }

        /// <summary>
        /// With firmware 2.7, atLeast(2, 5) and atLeast(2, 7) are true, and atLeast(3, 0) is false.
        /// </summary>
        public static bool atLeast(int major, int minor, bool unknown = false)
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0056\u003a\u0061\u0074\u004c\u0065\u0061\u0073\u0074\u0020" + major + "\u002e" + minor + "\u0020\u003d\u003d\u003d");
            }
            lock (sync)
            {
                refresh();
                if (versionText == string.Empty)
                {
                    return unknown;
                }
                return majorVersion > major || (majorVersion == major && minorVersion >= minor);
            }
        }

        /// <summary>
        /// Must run under sync; both public callers hold it.
        /// </summary>
        private static void refresh()
        {
            if (versionText != string.Empty)
            {
                return;
            }
            // The first three tries run on every call; after that a try runs only once 60 seconds
            // have passed since the last. Subtracting TickCount values still works when the
            // counter wraps.
            if (attempts >= 3 && Environment.TickCount - lastAttempt < 60 * 1000)
            {
                return;
            }
            attempts++;
            lastAttempt = Environment.TickCount;
            if (onConsole != null)
            {
                onConsole("\u0048\u0056\u003a\u006c\u006f\u006f\u006b\u0075\u0070\u0020\u0061\u0074\u0074\u0065\u006d\u0070\u0074\u0020" + attempts + "\u0020\u003d\u003d\u003d");
            }
            try
            {
                String response = String.Empty;
                bool ok = CrestronConsole.SendControlSystemCommand(SOLNOTECLicenseFiles.version, ref response);
                Match m = parse(response);
                if (onConsole != null)
                {
                    onConsole("\u0048\u0056\u003a\u0072\u0065\u0073\u0070\u006f\u006e\u0073\u0065\u0020\u004f\u006b\u003d" + ok + "\u0020\u006d\u0061\u0074\u0063\u0068\u003d" + m.Success + "\u0020\u003d\u003d\u003d");
                }
                // A reply with no match leaves versionText empty, so a later call tries again
                // under the same limit.
                if (!m.Success)
                {
                    return;
                }
                // Group 1 is the whole "major.minor" text, and groups 2 and 3 are its digits. A
                // run of digits too long for Int32 throws and ends in the catch below.
                majorVersion = Int32.Parse(m.Groups[2].Value);
                minorVersion = Int32.Parse(m.Groups[3].Value);
                versionText = m.Groups[1].Value;
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("\u0048\u0056\u003a\u006c\u006f\u006f\u006b\u0075\u0070", ex);
                }
            }
        }

        /// <summary>
        /// Tries the gen3 prefix, then gen4, each escaped as literal text and followed by a space
        /// and digits.digits. The first success wins; if neither matches, the last failed match is
        /// returned. A null response counts as empty.
        /// </summary>
        private static Match parse(string response)
        {
            if (onConsole != null)
            {
                onConsole("\u0048\u0056\u003a\u0070\u0061\u0072\u0073\u0065\u0020\u003d\u003d\u003d");
            }
            Match match = Match.Empty;
            foreach (String generation in new string[] { SOLNOTECLicenseFiles.gen3, SOLNOTECLicenseFiles.gen4 })
            {
                match = Regex.Match(response ?? string.Empty, Regex.Escape(generation) + "\u0020((\\d+)\\.(\\d+))");
                if (match.Success)
                {
                    break;
                }
            }
            return match;
        }
    }
}
