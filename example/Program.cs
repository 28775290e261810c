/*
 * The start: does the host's part for the driver. It creates the platform with the host
 * stand-in's creation args, applies the settings a user types in the host's setup (given as
 * id=value arguments), lists the paired devices with their state and prints every change and
 * event as it comes. A typed line runs a paired device's action: "<device id> <action> [value]";
 * "list" lists again, "connect id=value ..." applies changed settings, "quit" ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform;
using Platform = SOLNOTEC.SDK.Hubitat.Platform.Platform;

namespace Example
{
    /// <summary>
    /// Console host for the Hubitat platform. Main owns the platform for the whole run, and the
    /// helpers below only read from it or configure it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Startup settings come from args. After that, each console line is handled until input
        /// ends or a line trims to "quit". The platform is disposed when Main returns.
        /// </summary>
        public static void Main(string[] args)
        {
            using Platform platform = new Platform(new DriverControllerCreationArgs { Id = "hubitat" }, new DriverImplementationResources());
            platform.ErrorRaised += e => System.Console.WriteLine($"error: {e}");
            // Startup settings are applied as a new device. apply prints any setting the
            // controller rejects, and listing then goes ahead anyway.
            apply(platform, DataDrivenConfigurationController.ApplyConfigurationAction.NewDevice, args);
            // Holds the devices whose events are already hooked, so listing again never subscribes
            // a device twice and never prints duplicate change lines.
            HashSet<CPLLCSDKPlatformExtension> watched = new HashSet<CPLLCSDKPlatformExtension>();
            list(platform, watched);
            System.Console.WriteLine("type: <device id> <action> [value] (quote an action with spaces) | list | connect id=value ... | quit");
            string? line;
            // ReadLine returns null at end of input, which ends the loop as "quit" does.
            while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // A quoted action name may hold spaces: hsm "Arming Mode" Armed Away.
                string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
                // A blank line yields no words and is skipped.
                if (words.Length == 0) continue;
                if (words[0] == "list") { list(platform, watched); continue; }
                // "connect" splits the raw line on spaces rather than using words, so quotes have
                // no effect here. It then lists again to show and hook any devices the new
                // settings paired.
                if (words[0] == "connect") { apply(platform, DataDrivenConfigurationController.ApplyConfigurationAction.UpdateChanges, line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray()); list(platform, watched); continue; }
                // The device id must match exactly, case included.
                CPLLCSDKPlatformExtension? device = devices(platform).FirstOrDefault(d => d.Device.ID == words[0]);
                if (device == null || words.Length < 2) { System.Console.WriteLine($"no device {words[0]}, or no action"); continue; }
                Dictionary<string, DriverEntityValue> parameters = new Dictionary<string, DriverEntityValue>();
                // Words after the action are joined back with single spaces. For hsm "Arming Mode"
                // Armed Away, the action is Arming Mode and the value is "Armed Away".
                if (words.Length > 2) parameters[CPLLCSDKPlatformExtension.cValue] = string.Join(" ", words.Skip(2));
                if (!device.ExecuteAction(words[1], parameters))
                    System.Console.WriteLine($"{device.Name} has no action {words[1]}; it has: {string.Join(", ", device.Actions.Keys)}");
            }
        }

        /// <summary>
        /// Each id=value pair becomes one setting, and a later duplicate id overwrites an earlier
        /// one.
        /// </summary>
        private static void apply(Platform platform, DataDrivenConfigurationController.ApplyConfigurationAction action, string[] settings)
        {
            Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>();
            // Split with a limit of 2 keeps later '=' signs in the value, so "token=a=b" gives
            // value "a=b". Words without '=' are dropped.
            foreach (string[] kv in settings.Select(a => a.Split('=', 2)).Where(kv => kv.Length == 2))
                values[kv[0]] = long.TryParse(kv[1], out long n) ? n : bool.TryParse(kv[1], out bool b) ? b : kv[1];
            // Typing tries long, then bool, then text: "port=80" gives 80, "secure=true" gives
            // true, and "host=hub" stays text. A null result means there are no errors to print.
            ConfigurationItemErrors? errors = platform.ConfigurationController!.ApplyConfiguration(action, "Connect", values);
            foreach (var e in errors?.Errors ?? new Dictionary<string, string>()) System.Console.WriteLine($"setting {e.Key}: {e.Value}");
        }

        /// <summary>
        /// Only paired devices of this extension type are shown or accept actions; any other paired
        /// object is skipped.
        /// </summary>
        private static IEnumerable<CPLLCSDKPlatformExtension> devices(Platform platform) => platform.PairedDevices.OfType<CPLLCSDKPlatformExtension>();

        private static void list(Platform platform, HashSet<CPLLCSDKPlatformExtension> watched)
        {
            // Ordinal ordering compares ids as text, so "10" lists before "9".
            foreach (CPLLCSDKPlatformExtension d in devices(platform).OrderBy(d => d.Device.ID, StringComparer.Ordinal))
            {
                System.Console.WriteLine($"[{d.Device.ID}] {d.Name} ({d.UxCategory}): {text(d.Values)}; actions: {string.Join(", ", d.Actions.Keys)}");
                // Add returns false for a device already watched, so only its state line is
                // printed again.
                if (!watched.Add(d)) continue;
                d.PropertiesChanged += (e, changes) => System.Console.WriteLine($"[{d.Device.ID}] {d.Name}: {text(changes)}");
                d.EventRaised += (e, id, message) => System.Console.WriteLine($"[{d.Device.ID}] {d.Name} event {id}: {message}");
            }
        }

        /// <summary>
        /// The "content" entry is left out of printed values, and a null value prints as nothing
        /// after '='.
        /// </summary>
        private static string text(IReadOnlyDictionary<string, DriverEntityValue?> values)
            => string.Join(", ", values.Where(v => v.Key != "content").Select(v => $"{v.Key}={v.Value}"));
    }
}
