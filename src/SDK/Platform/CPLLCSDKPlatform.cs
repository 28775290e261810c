/*
 * The host's driver of a platform: it holds the platform's configuration and the values
 * the user applied, the debug state from a debug switch it starts, the errors of an apply and the
 * errors raised outside one, the licence state, and the paired devices it hands the host, each
 * pushed the changes of its device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPlatform : IDisposable
    {
        private readonly DriverControllerCreationArgs args;
        private readonly DriverImplementationResources resources;
        private readonly SOLNOTECDebugSwitch debug;
        private CPLLCIO? io;
        /// <summary>Errors of the apply in progress, item id to message.</summary>
        private readonly Dictionary<string, string> eDict = new Dictionary<string, string>();
        /// <summary>Paired devices by the id of their device.</summary>
        private readonly Dictionary<string, CPLLCSDKPlatformExtension> paired = new Dictionary<string, CPLLCSDKPlatformExtension>();

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice identity, string manufacturer, string model)
        {
            this.args = args;
            this.resources = resources;
            Identity = identity;
            Manufacturer = manufacturer;
            Model = model;
            debug = new SOLNOTECDebugSwitch(GetType().Assembly, model, false) { onException = onException, onChanged = _ => handleDebug() };
            debug.Start();
            handleDebug();
        }

        public SOLNOTECBaseDevice Identity { get; }
        public string Manufacturer { get; }
        public string Model { get; }
        public DataDrivenConfigurationController? ConfigurationController { get; protected set; }
        /// <summary>Set while debug logging is on.</summary>
        public Action<string>? onConsole { get; private set; }
        /// <summary>The last error raised outside an apply.</summary>
        public string LastError { get; private set; } = string.Empty;
        public event Action<string>? ErrorRaised;

        /// <summary>
        /// The licence state. Nothing in the driver sets it.
        /// </summary>
        public bool isLicensed { get; internal set; }

        public IReadOnlyList<IPlatformExtension> PairedDevices { get { lock (paired) return paired.Values.ToList<IPlatformExtension>(); } }

        public bool useAsLights => configuration().getBool(CPLLCIO.cAsLights);
        public bool useNativeShades => configuration().getBool(CPLLCIO.cNativeShades);
        public bool useNativeFans => configuration().getBool(CPLLCIO.cNativeFans);
        public bool useNativeSensors => configuration().getBool(CPLLCIO.cNativeSensors);
        public bool useNativeSecurity => configuration().getBool(CPLLCIO.cNativeSecurity);

        /// <summary>
        /// Whether temperatures are shown in Celsius, for a device that reports in Celsius when hubCelsius.
        /// </summary>
        public bool showCelsius(bool hubCelsius)
        {
            string? scale = configuration().getString(CPLLCIO.cTempScale);
            return scale == CPLLCIO.cCelsius || (scale != CPLLCIO.cFahrenheit && hubCelsius);
        }

        public CPLLCIO configuration() => io!;
        public void configuration(CPLLCIO value) => io = value;
        public DriverControllerCreationArgs creationArgs() => args;
        public DriverImplementationResources implementationResources() => resources;
        public bool isDebug() => debug.isOn;
        public Dictionary<string, string> applyErrors() => eDict;

        public void toConsole(string message) => debug.Log(message);

        public void onException(string where, Exception e)
        {
            CrestronConsole.PrintLine($"{Model}: exception in {where}: {e.Message}");
            onConsole?.Invoke($"{where}: {e}");
        }

        /// <summary>
        /// An error outside an apply: kept as LastError and raised to the host.
        /// </summary>
        public void onError(string message)
        {
            CrestronConsole.PrintLine($"{Model}: {message}");
            LastError = message;
            ErrorRaised?.Invoke(message);
        }

        /// <summary>
        /// Marks item id, or the items errorsOn names for it, with message in the apply's answer.
        /// </summary>
        public void invalidOption(string id, string message)
        {
            onConsole?.Invoke($"invalidOption {id}: {message}");
            lock (eDict) foreach (string item in configuration().errorsFor(id)) eDict[item] = message;
        }

        public void invalidIPAddress() => invalidOption(CPLLCIO.cHost, "Invalid IP Address");

        public void invalidToken() => invalidOption("token", "Invalid Token");

        protected virtual void handleDebug()
        {
            onConsole = isDebug() ? toConsole : null;
            if (io != null) io.onConsole = onConsole;
        }

        /// <summary>
        /// Keeps the applied values; the errors found while applying them are answered by
        /// handleApplyConfigurationItemsReturn.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            lock (eDict) eDict.Clear();
            configuration().take(values);
            return null;
        }

        public ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            lock (eDict) return eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);
        }

        public IPlatformExtension? pairedDevice(SOLNOTECBaseDevice device)
        {
            lock (paired) return paired.TryGetValue(device.ID, out CPLLCSDKPlatformExtension? p) ? p : null;
        }

        /// <summary>
        /// True when the device needs no new pairing: a device already paired under its id is
        /// paired again through pairAgain, replacing the paired device it had.
        /// </summary>
        public bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            CPLLCSDKPlatformExtension? old;
            lock (paired) if (!paired.TryGetValue(device.ID, out old)) return false;
            onConsole?.Invoke($"filterPairedDevice {device.ID} pairs again");
            lock (paired) paired.Remove(device.ID);
            old.Dispose();
            IPlatformExtension? again = pairAgain(old, device);
            if (again != null) establishPairedDevice(again, device, again.UxCategory);
            return true;
        }

        protected virtual IPlatformExtension? pairAgain(IPlatformExtension old, SOLNOTECBaseDevice device) => null;

        /// <summary>
        /// Hands the paired device to the host under its category and starts it.
        /// </summary>
        public void establishPairedDevice(IPlatformExtension extension, SOLNOTECBaseDevice device, string category)
        {
            onConsole?.Invoke($"establishPairedDevice {device.ID} as {category}");
            CPLLCSDKPlatformExtension e = (CPLLCSDKPlatformExtension)extension;
            lock (paired) paired[device.ID] = e;
            e.start();
        }

        /// <summary>
        /// Pushes a device's change to its paired device.
        /// </summary>
        public void onUpdate(SOLNOTECBaseDevice device)
        {
            CPLLCSDKPlatformExtension? p;
            lock (paired) paired.TryGetValue(device.ID, out p);
            p?.deviceChanged(device);
        }

        /// <summary>
        /// A round of reports has ended.
        /// </summary>
        public void onEnd()
        {
            onConsole?.Invoke($"{Model}: {PairedDevices.Count} paired devices");
        }

        public virtual void Dispose()
        {
            foreach (IPlatformExtension p in PairedDevices) ((CPLLCSDKPlatformExtension)p).Dispose();
            debug.Dispose();
        }
    }
}
