/*
 * A configuration node: the items a platform or a paired device defines for the host's setup,
 * grouped in steps, and the values last applied to them. Reads fall back to an item's default.
 * Live items show read-only texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCIO
    {
        public const string cHost = "host";
        public const string cPort = "port";
        public const string cAsLights = "asLights";
        public const string cNativeShades = "nativeShades";
        public const string cNativeFans = "nativeFans";
        public const string cNativeSensors = "nativeSensors";
        public const string cNativeSecurity = "nativeSecurity";
        public const string cTempScale = "tempScale";
        public const string cHub = "Hub";
        public const string cCelsius = "Celsius";
        public const string cFahrenheit = "Fahrenheit";

        private readonly Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>();
        private readonly Dictionary<string, string[]> errorTargets = new Dictionary<string, string[]>();
        private string? step;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;

        public CPLLCIO(DriverControllerCreationArgs creation, DriverImplementationResources resources)
        {
            Creation = creation;
            Resources = resources;
        }

        public DriverControllerCreationArgs Creation { get; }
        public DriverImplementationResources Resources { get; }
        public DataDrivenConfigurationArgs Args { get; } = new DataDrivenConfigurationArgs();
        public DataDrivenConfigurationController? ConfigurationController { get; set; }

        private List<ConfigurationItem> items => Args.Definition.Items;

        private ConfigurationItem add(string id, string label, string type, DriverEntityValue? defaultValue, string? description = null)
        {
            onConsole?.Invoke($"CPLLCIO.add {id} {type}");
            ConfigurationItem item = new ConfigurationItem { Id = id, Label = label, Type = type, DefaultValue = defaultValue, Description = description, Step = step };
            lock (values)
            {
                items.RemoveAll(i => i.Id == id);
                items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// The address and port items of the device to link to.
        /// </summary>
        public void establishIP(string defaultHost, int defaultPort)
        {
            add(cHost, "IP Address", "string", defaultHost, "Address of the hub").Required = true;
            add(cPort, "Port", "long", (long)defaultPort, "Port of the hub");
        }

        /// <summary>
        /// Starts a step of the setup; the items added next belong to it.
        /// </summary>
        public void addStep(string id)
        {
            add(id, id, "step", null);
            step = id;
        }

        /// <summary>
        /// A read-only item showing the licence state of the product named by key.
        /// </summary>
        public void addLM(string key) => add("license", "License", "info", "Not licensed", $"License of {key}").ReadOnly = true;

        public void addString(string id, string label, string? description, string defaultValue, bool required, bool readOnly = false)
        {
            ConfigurationItem item = add(id, label, "string", defaultValue, description);
            item.Required = required;
            item.ReadOnly = readOnly;
        }

        /// <summary>
        /// The items an error of item id is shown on; by default the item itself.
        /// </summary>
        public void errorsOn(string id, string[] ids) { lock (values) errorTargets[id] = ids; }

        public string[] errorsFor(string id) { lock (values) return errorTargets.TryGetValue(id, out string[]? ids) ? ids : new[] { id }; }

        public void addAsLights() => add(cAsLights, "Switches as Lights", "bool", false, "Show plain switches as lights");
        public void addNativeShades() => add(cNativeShades, "Native Shades", "bool", true, "Show shades as shades, not as covers");
        public void addNativeFans() => add(cNativeFans, "Native Fans", "bool", true, "Show fans as fans, not as extensions");
        public void addNativeSensors() => add(cNativeSensors, "Native Sensors", "bool", true, "Show sensors as sensors, not as extensions");
        public void addNativeSecurity() => add(cNativeSecurity, "Native Security", "bool", true, "Show the safety monitor as a security system, not as an extension");

        /// <summary>
        /// The scale temperatures are shown in; with followHub the hub's own scale is offered first.
        /// </summary>
        public void addTempScale(bool followHub)
        {
            ConfigurationItem item = add(cTempScale, "Temperature Scale", "choice", followHub ? cHub : cFahrenheit);
            if (followHub) item.Choices.Add(cHub);
            item.Choices.Add(cFahrenheit);
            item.Choices.Add(cCelsius);
        }

        /// <summary>
        /// Shows a read-only text under title, adding its item the first time.
        /// </summary>
        public void setLive(string title, string text)
        {
            bool known;
            lock (values) known = items.Any(i => i.Id == title);
            if (!known) add(title, title, "info", null).ReadOnly = true;
            lock (values) values[title] = text;
        }

        /// <summary>
        /// Keeps applied values; values not given keep what they had.
        /// </summary>
        public void take(IDictionary<string, DriverEntityValue?> applied)
        {
            lock (values) foreach (var v in applied) values[v.Key] = v.Value;
        }

        /// <summary>
        /// Drops every item and value, to define them anew.
        /// </summary>
        public void clear()
        {
            lock (values) { items.Clear(); values.Clear(); step = null; }
        }

        private object? get(string id)
        {
            lock (values)
            {
                if (values.TryGetValue(id, out DriverEntityValue? v) && v?.Value != null) return v.Value;
                return items.FirstOrDefault(i => i.Id == id)?.DefaultValue?.Value;
            }
        }

        public string? getString(string id) => get(id) is object v ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;

        public long getLong(string id) => long.TryParse(getString(id), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : 0;

        public bool getBool(string id) => bool.TryParse(getString(id), out bool v) && v;

        /// <summary>
        /// Completes items defined in short: a missing label is the id, a missing description the
        /// label, and a missing step the step of the item before.
        /// </summary>
        public static void fillIn(List<ConfigurationItem> items)
        {
            string? step = null;
            foreach (ConfigurationItem item in items)
            {
                if (string.IsNullOrEmpty(item.Label)) item.Label = item.Id;
                item.Description ??= item.Label;
                if (item.Type == "step") step = item.Id;
                else item.Step ??= step;
            }
        }
    }
}
