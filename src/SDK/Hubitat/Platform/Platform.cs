/*
 * Connects the driver to a Hubitat hub and turns each hub device into a paired device the control
 * system can use. The constructor defines the configuration items: Maker API ID, token, and the
 * light, shade, fan, sensor, security and temperature options. When the connect step is applied,
 * linkHubitat creates the SOLNOTECHubitat client once, wires its callbacks and calls Link,
 * skipping the call when address, ID and token are unchanged. The client reports devices through
 * add, which picks a paired class by device type, and through update, which rebuilds button and
 * mode lists when their contents change. Error callbacks act on their option only on the thread
 * running Link; on other threads they clear the saved link key and raise an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.DeviceApis;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Exceptions;
using SimplSharpHelperInterface;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Session;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.SDK.Platform.Interfaces.UC;

using SOLNOTEC.SDK.Object;
using Crestron.DeviceDrivers.SDK.Modules;


namespace SOLNOTEC.SDK.Hubitat.Platform
{
    public class Platform: CPLLCSDKPlatform
    {
        /// <summary>
        /// Identity passed to the base platform; its URL is also the key given to addLM.
        /// </summary>
        private static readonly BaseClass.SOLNOTECBaseDevice id =
            new BaseClass.SOLNOTECBaseDevice() { Name = "Platform", URL = "Platform" };

        // HUBITAT
        private SOLNOTECHubitat ? hubitat;
        /// <summary>
        /// Set before the client is disposed, so a link that takes _syncdevice afterwards returns
        /// without touching the client.
        /// </summary>
        private volatile bool disposing;

        /// <summary>
        /// Serializes linkHubitat, so only one link runs at a time and the client is created at
        /// most once.
        /// </summary>
        private readonly object _syncdevice = new();
        /// <summary>
        /// Key of the last successful link, built as address|makerId|token; empty means the next
        /// link must run again.
        /// </summary>
        private volatile string lastLinkKey = string.Empty;
        /// <summary>
        /// Managed thread ID of the thread inside hubitat.Link, or -1 when no link is running;
        /// inCallback compares against it.
        /// </summary>
        private volatile int linkThreadId = -1;
        /// <summary>
        /// Last seen button count per button device ID, used by update to detect a changed set of
        /// buttons.
        /// </summary>
        private readonly Dictionary<string, int> buttonCounts = new();

        /// <summary>
        /// Mode names joined with '|' as last seen; empty means no list has been recorded yet.
        /// </summary>
        private string mode_names = string.Empty;
        private readonly object _syncmode = new();

        public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, id, "Hubitat", "Hubitat Maker API")
        {
            // Failures during setup go to onException instead of escaping the constructor.
            try {
                initializePlatform(); }
            catch (Exception e) {
                onException(nameof(Platform), e); } }
        public override void Dispose()
        {
            onConsole?.Invoke("Hubitat.Dispose");

            disposing = true;
            hubitat?.Dispose();

            base.Dispose(); }
        protected override void handleDebug()
        {
            onConsole?.Invoke("Hubitat.handleDebug");

            base.handleDebug();
            // Hands the platform's current console delegate to the client, if one exists.
            hubitat?.setConsole(onConsole); }
        private void initializePlatform()
        {
            onConsole?.Invoke("Hubitat.initializePlatform");

            configuration(new(creationArgs(), implementationResources()));
            if(isDebug()) configuration().onConsole = toConsole;
            configuration().onException = onException;

            configuration().establishIP("maker.hubitat.com", 80);

            // "Connect" is the step ID that ApplyConfigurationItems checks before relinking on
            // UpdateChanges.
            configuration().addStep("Connect");

            configuration().addLM(id.URL);

            // Both strings are read back and trimmed by linkHubitat; an empty Maker API ID stops
            // the link there.
            configuration().addString("makerId", "Maker API ID", "Hubitat Maker API ID", string.Empty, true, false);
            configuration().addString("token", "API Token", "Hubitat Access Token", string.Empty, true, false);

            configuration().errorsOn("token", new[] { "token" });

            configuration().addAsLights();
            configuration().addNativeShades();
            configuration().addNativeFans();
            configuration().addNativeSensors();
            configuration().addNativeSecurity();

            configuration().addTempScale(true);

            CPLLCIO.fillIn(configuration().Args.Definition.Items);

            // Created only after all items are defined, and the same controller is assigned to
            // configuration(), so changes from either side go through ApplyConfigurationItems.
            ConfigurationController = new DelegateDataDrivenConfigurationController(configuration().Args, ApplyConfigurationItems);
            configuration().ConfigurationController = ConfigurationController; }
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"Hubitat.{nameof(ApplyConfigurationItems)}(action={action}, stepId={stepId})");

            try {
                // The final step needs no work and returns null right away.
                if(stepId == "end_step") return null;
                base.ApplyConfigurationItems(action, stepId, values);

                // A new device always links with apply=true; an update links only for the Connect
                // step, and neither links while applyErrors() holds any entries.
                bool apply = action == DataDrivenConfigurationController.ApplyConfigurationAction.NewDevice;
                if((apply || (action == DataDrivenConfigurationController.ApplyConfigurationAction.UpdateChanges
                    && stepId == "Connect")) && applyErrors().Count == 0)
                    linkHubitat(apply); }
            catch(Exception e) { onException("ApplyConfigurationItems", e); }

            return handleApplyConfigurationItemsReturn(); }
        
        /// <summary>
        /// Reads the connection settings, then under _syncdevice creates or reuses the client and
        /// runs its Link, saving the settings key only when the link succeeds.
        /// </summary>
        private void linkHubitat(bool apply)
        {
            onConsole?.Invoke($"Hubitat.{nameof(linkHubitat)}(apply={apply})");

            string address = (configuration().getString("host") ?? string.Empty).Trim();
            int port = (int)configuration().getLong("port");

            string makerid = (configuration().getString("makerId") ?? string.Empty).Trim();
            string token = (configuration().getString("token") ?? string.Empty).Trim();

            // Port 80 or a non-positive port leaves the address bare; e.g. host hub with port 8080
            // gives hub:8080, while with port 80 it gives just hub.
            string addr = port > 0 && port != 80? $"{address}:{port}": address;

            string linkKey = $"{addr}|{makerid}|{token}";

            try {
                lock(_syncdevice)
                {
                    if(disposing) return;
                    // Same address, ID and token as the last successful link, with a live client:
                    // nothing to do.
                    if(hubitat != null && linkKey == lastLinkKey) return;
                    if(makerid == string.Empty) {
                        invalidOption("makerId", "Invalid Maker API ID");
                        return; }

                    // The client and its callbacks are set up once and reused by every later link.
                    if(hubitat == null)
                    {
                        hubitat = new SOLNOTECHubitat();
                        
                        hubitat.onException = onException;
                        hubitat.onError = handleError;
                        hubitat.onInvalidIP = invalidIP;
                        hubitat.onInvalidToken = tokenInvalid;
                        hubitat.onNotFound = notFound;
                        hubitat.onAdd = add;
                        hubitat.onUpdate = update;
                        hubitat.onEnd = onEnd;

                        hubitat.setConsole(onConsole); }

                    // Cleared before linking, so a failed or interrupted link leaves no saved key
                    // and the next attempt runs again.
                    lastLinkKey = string.Empty;

                    // Marks this thread as the link thread so callbacks raised inside Link act
                    // directly; the finally block resets it even when Link throws.
                    linkThreadId = Thread.CurrentThread.ManagedThreadId;
                    bool ok;
                    try
                    {
                        ok = hubitat.Link(addr, makerid, token, apply);
                    }
                    finally
                    {
                        linkThreadId = -1;
                    }

                    // The key is saved only for a link that succeeded while the platform was not
                    // being disposed.
                    if(ok && !disposing)
                        lastLinkKey = linkKey; } }
            catch(Exception e) { onException(nameof(linkHubitat), e); } }
        /// <summary>
        /// True only on the thread currently running hubitat.Link.
        /// </summary>
        private bool inCallback()
        {
            onConsole?.Invoke($"Hubitat.{nameof(inCallback)}, Thread.ManagedThreadId={linkThreadId}");
            return Thread.CurrentThread.ManagedThreadId == linkThreadId; }
        private void whenInCallback(Action b, string message)
        {
            onConsole?.Invoke($"{nameof(whenInCallback)}, message='{message}'.");

            // Inside a link, the option-specific action runs; outside one, the saved key is
            // dropped so the next configuration apply relinks, and a generic error is raised.
            if(inCallback()) b();
            else
            {
                lastLinkKey = string.Empty;
                onError(message); } }
        private void handleError(string message)
        {
            onConsole?.Invoke($"{nameof(Platform)}.{nameof(handleError)}");
            onError(message); }
        /// <summary>
        /// Rebuilds a paired button or mode list when its set of items changed, then passes every
        /// device on to onUpdate.
        /// </summary>
        private void update(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"{nameof(Platform)}.{nameof(update)} {device.ID}");

            if(device is HubitatButtons button)
            {
                int buttonCount = button.Count;
                bool update_button;
                lock(buttonCounts)
                {
                    // Rebuilds only when a count was recorded before and differs; e.g. recorded 4
                    // and now 5 rebuilds, while a device with no recorded count just gets 5
                    // stored.
                    update_button = buttonCounts.TryGetValue(button.ID, out int count)
                        && count != buttonCount;
                    buttonCounts[button.ID] = buttonCount;
                }
                if (update_button)
                    (pairedDevice(button) as CPLLCSDKPairedButtonList)?.setItems(buttons(button));
            }

            if(device is HubitatModes modes)
            {
                string names = string.Join("|", modes.Names());
                bool update_modes;
                // An empty mode_names means nothing is recorded yet, so the first names are stored
                // without a rebuild; Home|Away becoming Home|Away|Night triggers setItems.
                lock (_syncmode) { update_modes = mode_names != string.Empty && mode_names != names; mode_names = names; }
                if(update_modes) (pairedDevice(modes) as CPLLCSDKPairedButtonList)?.setItems(buttons(modes));
            }

            onUpdate(device); }
        private void add(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"{nameof(Platform)}.{nameof(add)} device={device.ID}, name={device.Name} {device.GetType().Name}");

            try {
                // Filtered devices, and types with no paired class, are dropped without error.
                if(filterPairedDevice(device)) return;

                IPlatformExtension? pairedDevice = assignPairedDevice(device);
                if(pairedDevice == null) return;

                establishPairedDevice(pairedDevice, device, pairedDevice.UxCategory); }
            catch(Exception e) { onException(nameof(add), e); } }
        /// <summary>
        /// Returns the paired wrapper for a device by its runtime type; the first matching test
        /// wins, so order decides for a device that matches more than one test, and unmatched types
        /// return null.
        /// </summary>
        private IPlatformExtension? assignPairedDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"{nameof(assignPairedDevice)} device={device.ID}");

            if(device is HubitatLight light)
                return new CPLLCSDKPairedLight(this, light, isDebug());

            if(device is HubitatLock hubLock)
                return new CPLLCSDKPairedLock(this, hubLock, isDebug());

            if(device is HubitatCover cover)
            {
                // Garage doors become entry devices; other covers become native shades when
                // useNativeShades is set, passing whether the cover reports a position.
                if(cover.Category == BaseClass.SOLNOTECCoverCat.garagedoor)
                    return new CPLLCSDKPairedEntry(this, cover, isDebug());
                return useNativeShades
                    ? new CPLLCSDKPairedShade(this, cover, isDebug(), true, cover.hasPosition)
                    : new CPLLCSDKPairedCover(this, cover, isDebug());
            }

            if(device is HubitatFan fan)
                return new CPLLCSDKPairedFan(this, fan, isDebug());

            if(device is HubitatThermostat thermostat)
                return new CPLLCSDKPairedHVAC(this, thermostat, isDebug());

            if(device is HubitatButtons button)
            {
                // Records the starting count, so an update with the same count does not rebuild
                // the list.
                lock(buttonCounts) buttonCounts[button.ID] = button.Count;
                CPLLCSDKPairedButtonList buttonList = new(this, button, "Push Buttons", null, null, 50, isDebug(), buttons(button))
                {
                    Settings = { useSaveState = false, uiTitle = button.Name },
                };
                // Presses reported by the device go to pressed, which forwards the index to this
                // list.
                button.onPressed = pressed;
                return buttonList;
            }

            if(device is HubitatModes mode)
            {
                // Records the starting names, so update rebuilds the list only once the set of
                // modes changes.
                lock (_syncmode) mode_names = string.Join("|", mode.Names());
                CPLLCSDKPairedButtonList modeList = new(this, mode, "Set Mode", null, null, 50, isDebug(), buttons(mode))
                {
                    Settings = { useSaveState = false, uiTitle = mode.Name },
                };
                mode.onPressed = pressed;
                return modeList;
            }

            if(device is HubitatSafetyMonitor security)
                return new CPLLCSDKPairedSecurity(this, security, owner => security.securitymodel(owner), owner => security.securitypage(owner), isDebug());

            if(device is HubitatMeasure measure)
                return new CPLLCSDKPairedSensor(this, measure, isDebug(), _sensorKind(measure.Kind));

            if(device is HubitatMedia media)
                return new CPLLCSDKPairedMediaPlayer(this, media, isDebug());

            if(device is HubitatSensor sensor)
                return new CPLLCSDKPairedBinarySensor(this, sensor, isDebug(), sensor.TextOn, sensor.TextOff);

            if(device is HubitatRelay relay)
            {
                // Sirens and valves are tested before the outlet category, so neither ever becomes
                // an outlet; any other relay becomes a plain switch.
                if(relay.isSiren) return new CPLLCSDKPairedSwitch(this, relay, isDebug(), "Sirens", null, null, null, null, null, true);
                if(relay.isValve) return new CPLLCSDKPairedSwitch(this, relay, isDebug(), "Valves", null, null, null, null, null, true);
                if(relay.Category == BaseClass.SOLNOTECSwitchCat.outlet)
                    return new CPLLCSDKPairedOutlet(this, relay, isDebug());
                return new CPLLCSDKPairedSwitch(this, relay, isDebug(), null, null, null, null, null, null, false); }
        
            return null; }
        /// <summary>
        /// Turns each name into a one-item row; e.g. names A and B give [[A],[B]], in the order
        /// Names() returns them.
        /// </summary>
        private static List<string[]> buttons(HubitatButtons b)
        {
            return b.Names().Select(a => new[] { a }).ToList(); }
        private static List<string[]> buttons(HubitatModes b)
        {
            return b.Names().Select(m => new[] { m }).ToList(); }
        /// <summary>
        /// Contact, motion and water map to their SDK kinds; every other kind gives none.
        /// </summary>
        private static SOLNOTECSensorKind _sensorKind(HubitatMeasureKind k)
        {
            return k switch
            {
                HubitatMeasureKind.contact => SOLNOTECSensorKind.contactClosure,
                HubitatMeasureKind.motion => SOLNOTECSensorKind.occupancy,
                HubitatMeasureKind.water => SOLNOTECSensorKind.water,
                _ => SOLNOTECSensorKind.none
            }; }
        /// <summary>
        /// Builds a new wrapper from the device alone; the old wrapper is not reused.
        /// </summary>
        protected override IPlatformExtension pairAgain(IPlatformExtension old, SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"{nameof(Platform)}.{nameof(pairAgain)} device={device.ID}");
            return assignPairedDevice(device); }
        private void invalidIP()
        {
            whenInCallback(invalidIPAddress, "Invalid IP Address"); }
        private void tokenInvalid()
        {
            whenInCallback(invalidToken, "Invalid Token"); }
        private void notFound()
        {
            whenInCallback(makerIdNotFound, "Not Found"); }
        /// <summary>
        /// Marks the Maker API ID option invalid with the text Not Found.
        /// </summary>
        private void makerIdNotFound()
        {
            invalidOption("makerId", "Not Found"); }
        /// <summary>
        /// Forwards a press index to the paired button list; nothing happens when the device has no
        /// paired list of that type.
        /// </summary>
        private void pressed(HubitatButtons device, int at)
        {
            if(pairedDevice(device) is CPLLCSDKPairedButtonList deviceList)
                deviceList.pressedAtDevice(at); }
        private void pressed(HubitatModes device, int at)
        {
            if(pairedDevice(device) is CPLLCSDKPairedButtonList deviceList)
                deviceList.pressedAtDevice(at); } } }
