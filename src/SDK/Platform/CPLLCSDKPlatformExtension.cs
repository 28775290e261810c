/*
 * A paired device: the host entity that presents one device of a platform, and the owner of the
 * properties, actions, events and configuration node of what it presents. The platform starts it
 * once (Link, its own configuration, initialization, a first update) and hands it every change of
 * its device. A paired class links its device in Link, writes the device's state into properties
 * in Update and turns the host's actions into the device's set methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    /// <summary>
    /// A paired device as the platform hands it to the host, under the category it is shown in.
    /// </summary>
    public interface IPlatformExtension
    {
        string UxCategory { get; }
    }
}

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPlatformExtension : BaseDriverEntity, IPlatformExtension, ICPLLCOwner
    {
        /// <summary>The category of a device shown as a generic extension, not natively.</summary>
        public const string cExtension = "Extension";
        public const string cValue = "value";

        protected readonly CPLLCSDKPlatform platform;
        /// <summary>Configuration errors of the last apply, item id to message.</summary>
        protected readonly Dictionary<string, string> eDict = new Dictionary<string, string>();
        protected string _name;
        /// <summary>Set when the device could not be linked; pages then stay as they are.</summary>
        public bool _hasError;

        protected CPLLCSDKPlatformExtension(CPLLCSDKPlatform platform, SOLNOTECBaseDevice device, bool testing, string category)
        {
            this.platform = platform;
            Device = device;
            _name = device.Name;
            isTesting = testing;
            UxCategory = category;
            Settings.isTesting = testing;
            Settings.uiTitle = device.Name;
            configuration = new CPLLCIO(platform.creationArgs(), platform.implementationResources());
            ConfigurationController = new DelegateDataDrivenConfigurationController(configuration.Args, ApplyConfigurationItems);
        }

        public string UxCategory { get; protected set; }
        public SOLNOTECBaseDevice Device { get; private set; }
        public string Name => _name;
        public CPLLCSDKDeviceSettings Settings { get; } = new CPLLCSDKDeviceSettings();
        public bool isTesting { get; }
        public CPLLCSDKPlatformExtension Base => this;
        public IDictionary<string, ICPLLCProperty> Properties { get; } = new Dictionary<string, ICPLLCProperty>();
        public bool isInitialized { get; set; }
        public bool initializing { get; private set; } = true;
        public bool isLicensed => platform.isLicensed;
        public bool isEnabled { get; set; }
        public CPLLCIO configuration { get; }
        public BaseDriverEntity Entity => this;
        /// <summary>Through it the host applies this device's own configuration items.</summary>
        public DataDrivenConfigurationController ConfigurationController { get; private set; }
        public Action<string>? onConsole => platform.onConsole;

        public override string ToString() => $"{GetType().Name}: {_name} ({UxCategory})";

        public void toConsole(string message) => onConsole?.Invoke(message);

        public void onException(string where, Exception e) => platform.onException($"{_name}.{where}", e);

        public void beginExtension(bool reset)
        {
            toConsole($"{_name}.beginExtension({reset})");
            if (reset) configuration.clear();
        }

        public void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            toConsole($"{_name}.endExtension");
            CPLLCIO.fillIn(configuration.Args.Definition.Items);
            ConfigurationController = new DelegateDataDrivenConfigurationController(configuration.Args, func);
        }

        /// <summary>
        /// The properties a page draws itself with.
        /// </summary>
        public void establishPropertiesUI()
        {
            foreach (string name in new[] { SOLNOTECAttributes.atValueContent, SOLNOTECAttributes.atValueTitle, SOLNOTECAttributes.atValueTitle1, SOLNOTECAttributes.atValueQuick, SOLNOTECAttributes.atValueQuickDouble, SOLNOTECInterface.ipValueIcon })
                lock (Properties) Properties[name] = new SOLNOTECProperty<string>(this, name);
        }

        /// <summary>
        /// The properties every paired device shows: its name and whether it is online.
        /// </summary>
        public void establishPropertiesMain()
        {
            show("name", _name);
            show("online", Device.isAvailable);
        }

        /// <summary>
        /// Sets a property, creating it the first time; e.g. show("on", true).
        /// </summary>
        public void show<T>(string name, T value)
        {
            ICPLLCProperty? p;
            lock (Properties)
                if (!Properties.TryGetValue(name, out p)) Properties[name] = p = new SOLNOTECProperty<T>(this, name);
            ((SOLNOTECProperty<T>)p).Value = value;
        }

        /// <summary>
        /// Registers an action; run gets its "value" parameter as text, empty when none.
        /// </summary>
        protected void act(string name, string label, Action<string> run)
        {
            SOLNOTECAction.KV(this, name, label).onExecuted += (n, parameters) =>
            {
                toConsole($"{_name}.{n}");
                try { run(parameters.TryGetValue(cValue, out DriverEntityValue? v) ? v.ToString() : string.Empty); }
                catch (Exception e) { onException(n, e); }
            };
        }

        /// <summary>
        /// The numbers in a text such as "30" or "30,1.5"; what is not a number reads as 0.
        /// </summary>
        protected static double[] numbers(string text)
            => text.Split(',').Select(p => double.TryParse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0).ToArray();

        /// <summary>
        /// A temperature of the device in the scale the platform shows; e.g. 68 F is 20 C.
        /// </summary>
        protected double shown(double value, bool deviceCelsius) => convert(value, deviceCelsius, platform.showCelsius(deviceCelsius));

        /// <summary>
        /// A temperature in the scale the platform shows, in the device's scale.
        /// </summary>
        protected double toDevice(double value, bool deviceCelsius) => convert(value, platform.showCelsius(deviceCelsius), deviceCelsius);

        private static double convert(double value, bool fromCelsius, bool toCelsius)
        {
            if (fromCelsius == toCelsius) return value;
            return Math.Round(toCelsius ? (value - 32) * 5 / 9 : value * 9 / 5 + 32, 1);
        }

        internal void start()
        {
            try
            {
                Link();
                establishPropertiesMain();
                ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.NewDevice, "device", new Dictionary<string, DriverEntityValue?>());
                onEnd();
                onInitialize();
                refresh();
            }
            catch (Exception e)
            {
                _hasError = true;
                onException(nameof(start), e);
            }
        }

        internal void deviceChanged(SOLNOTECBaseDevice device)
        {
            Device = device;
            updateDevice(device);
            refresh();
        }

        private void refresh()
        {
            try
            {
                // The host gets the changes of one update as one change.
                using (PropertyChangeTracker.StartBatchedUpdate())
                {
                    show("online", Device.isAvailable);
                    Update();
                }
                onUpdate();
            }
            catch (Exception e) { onException(nameof(refresh), e); }
        }

        /// <summary>
        /// The setup of the paired device has ended.
        /// </summary>
        public void onEnd() => initializing = false;

        public virtual void updateDevice(SOLNOTECBaseDevice device) { }

        public virtual void Link() { }

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            eDict.Clear();
            configuration.take(values);
            return handleApplyConfigurationItemsReturn();
        }

        public ConfigurationItemErrors handleApplyConfigurationItemsReturn() => eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);

        public virtual void Update() { }

        public virtual void onInitialize() { }

        public virtual void onUpdate() { }

        public virtual void Dispose() { }
    }
}
