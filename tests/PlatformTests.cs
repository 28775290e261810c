// The jobs run through Platform as the host runs it, against the hub stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using HubStandIn;
using SOLNOTEC.SDK.Hubitat.Platform;
using SOLNOTEC.SDK.Platform;
using static Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction;

namespace Tests
{
    /// <summary>
    /// Each test builds its own Host (a fresh hub on a free port plus a linked platform), so hub
    /// commands and attributes never carry over between tests.
    /// </summary>
    public class PlatformTests
    {
        /// <summary>
        /// Returns the message filed under one configuration item, or null when there are no errors
        /// at all or none for that item.
        /// </summary>
        private static string? Error(ConfigurationItemErrors? errors, string id) => errors != null && errors.Errors.TryGetValue(id, out string? m) ? m : null;

        [Fact]
        public void ConnectPairsEveryDeviceOfTheHub()
        {
            using Host h = new Host();
            Assert.Null(h.Errors);
            // 22 is counted from the ids the tests use: 1 to 17, plus 18 and 19, plus the extra
            // entries "2-readings", "modes" and "hsm".
            Assert.Equal(22, h.Platform.PairedDevices.Count);
            Assert.Equal("Kitchen Bulb", h.Device("1").Name);
            Assert.Equal(true, h.Value("1", "online"));

            // The hub's own scale is read at the link.
            using HubServer celsius = HubServer.Start(0, Host.App, Host.Token, null, "C");
            using Platform p = new Platform(new DriverControllerCreationArgs { Id = "celsius" }, new DriverImplementationResources());
            // Configure is called directly, not through Host, so there is no wait for the event
            // socket. The hub's scale is expected to be readable right after linking, on
            // thermostat 9.
            Assert.Null(Host.Configure(p, NewDevice, ("host", "127.0.0.1"), ("port", celsius.Port), ("makerId", Host.App), ("token", Host.Token)));
            Assert.Equal("C", Host.Value(p.PairedDevices.OfType<CPLLCSDKPlatformExtension>().Single(d => d.Device.ID == "9"), "scale"));
        }

        [Fact]
        public void ConnectMarksTheItemOfEachRefusal()
        {
            using Host h = new Host();
            // Host.Apply puts the extra settings after host, port, makerId and token. Configure
            // writes them into the dictionary in order, so the later value overrides the base one.
            Assert.Equal("Invalid Token", Error(h.Apply(UpdateChanges, ("token", "wrong")), "token"));
            Assert.Equal("Not Found", Error(h.Apply(UpdateChanges, ("makerId", "8")), "makerId"));
            Assert.Equal("Invalid Maker API ID", Error(h.Apply(UpdateChanges, ("makerId", "")), "makerId"));
            // When nothing listens on the port, the refusal is filed under the host item, not the
            // port item.
            Assert.Equal("Invalid IP Address", Error(h.Apply(UpdateChanges, ("port", Host.FreePort())), "host"));
            // Applying just the base settings again must link without errors, and the lock must
            // come back online.
            Assert.Null(h.Apply(UpdateChanges));
            Host.Until(() => h.Value("5", "online") is true);
        }

        [Fact]
        public void ConnectToNoAnswerWaitsWhenAskedTo()
        {
            using Platform p = new Platform(new Crestron.DeviceDrivers.SDK.DriverControllerCreationArgs(), new Crestron.DeviceDrivers.SDK.DriverImplementationResources());
            // A hub that does not answer yields no configuration errors on a new device; the
            // failure only shows in LastError as a retry.
            Assert.Null(Host.Configure(p, NewDevice, ("host", "127.0.0.1"), ("port", Host.FreePort()), ("makerId", "7"), ("token", "secret")));
            Assert.Contains("retrying", p.LastError);
        }

        [Fact]
        public void UnchangedSettingsDoNotRelink()
        {
            using Host h = new Host();
            int dropped = 0;
            // Counts drops of the lock's online property to false, which is how a relink is seen
            // from outside.
            h.Device("5").PropertiesChanged += (e, c) => { if (c.TryGetValue("online", out var v) && v?.Value is false) dropped++; };
            Assert.Null(h.Apply(UpdateChanges));
            Assert.Equal(0, dropped);
            h.Apply(UpdateChanges, ("token", "wrong"));
            Assert.Equal(1, dropped);
        }

        [Fact]
        public void AnErrorOutsideTheLinkIsRaised()
        {
            Host h = new Host();
            int port = h.Hub.Port;
            h.Hub.Dispose();
            using HubServer other = HubServer.Start(port, Host.App, "renewed");
            List<string> errors = new List<string>();
            h.Platform.ErrorRaised += errors.Add;
            h.Run("5", "unlock");
            Host.Until(() => errors.Contains("Invalid Token"));
            h.Platform.Dispose();
        }

        [Fact]
        public void EachDeviceIsPairedAsItsFamily()
        {
            using Host h = new Host();
            // Maps each device id to the class and UX category it is expected to be paired as.
            // Several Sensor ids share one class and differ only in the readings shown.
            var families = new Dictionary<string, (Type, string)>
            {
                ["1"] = (typeof(CPLLCSDKPairedLight), "Light"), ["2"] = (typeof(CPLLCSDKPairedSwitch), "Switch"),
                ["3"] = (typeof(CPLLCSDKPairedSwitch), "Sirens"), ["4"] = (typeof(CPLLCSDKPairedSwitch), "Valves"),
                ["5"] = (typeof(CPLLCSDKPairedLock), "Lock"), ["6"] = (typeof(CPLLCSDKPairedShade), "Shade"),
                ["7"] = (typeof(CPLLCSDKPairedEntry), "Entry"), ["8"] = (typeof(CPLLCSDKPairedFan), "Fan"),
                ["9"] = (typeof(CPLLCSDKPairedHVAC), "Thermostat"), ["10"] = (typeof(CPLLCSDKPairedButtonList), "Buttons"),
                ["11"] = (typeof(CPLLCSDKPairedSensor), "Contact Sensor"), ["12"] = (typeof(CPLLCSDKPairedSensor), "Occupancy Sensor"),
                ["13"] = (typeof(CPLLCSDKPairedSensor), "Water Sensor"), ["14"] = (typeof(CPLLCSDKPairedBinarySensor), "Sensor"),
                ["15"] = (typeof(CPLLCSDKPairedSensor), "Sensor"), ["16"] = (typeof(CPLLCSDKPairedSensor), "Sensor"),
                ["17"] = (typeof(CPLLCSDKPairedMediaPlayer), "Media Player"), ["2-readings"] = (typeof(CPLLCSDKPairedSensor), "Sensor"),
                ["modes"] = (typeof(CPLLCSDKPairedButtonList), "Buttons"), ["hsm"] = (typeof(CPLLCSDKPairedSecurity), "Security"),
            };
            foreach (var f in families) Assert.Equal(f.Value, (h.Device(f.Key).GetType(), h.Device(f.Key).UxCategory));

            using Host generic = new Host(false, ("nativeShades", false), ("nativeFans", false), ("nativeSensors", false), ("nativeSecurity", false));
            foreach (string id in new[] { "6", "8", "11", "14", "hsm" }) Assert.Equal(CPLLCSDKPlatformExtension.cExtension, generic.Device(id).UxCategory);
            Assert.IsType<CPLLCSDKPairedCover>(generic.Device("6"));
        }

        [Fact]
        public void LightsAreDriven()
        {
            using Host h = new Host();
            h.Run("1", "setLevel", "30,1.5");
            Host.Until(() => h.Value("1", "level") is 30L && h.Value("1", "on") is true);
            h.Run("1", "setColorTemperature", "3000");
            Host.Until(() => h.Value("1", "colorTemperature") is 3000L);
            // Pure red is sent as hue 0, saturation 100 and level 100 ("setColor/0,100,100"), so
            // the saturation read back is 100.
            h.Run("1", "setRGB", "255,0,0");
            Host.Until(() => h.Value("1", "saturation") is 100L);
            h.Run("1", "raise");
            h.Run("1", "off");
            Host.Until(() => h.Value("1", "on") is false);
            // An exact list: the Host constructor changed the lock only at the hub, so it sent no
            // commands. "raise" goes out as startLevelChange/up.
            Assert.Equal(new[] { "/devices/1/setLevel/30,1.5", "/devices/1/setColorTemperature/3000", "/devices/1/setColor/0,100,100", "/devices/1/startLevelChange/up", "/devices/1/off" }, h.Hub.Commands);
        }

        [Fact]
        public void RelaysAreLightsWhenAsked()
        {
            using Host h = new Host(false, ("asLights", true));
            Assert.Equal("Light", h.Device("2").UxCategory);
            Assert.Equal("Sirens", h.Device("3").UxCategory);
            h.Run("2", "setLevel", "100");
            Host.Until(() => h.Value("2", "on") is true && h.Value("2", "level") is 100L);
            Assert.Equal("on", h.Hub.Attribute("2", "switch"));
        }

        [Fact]
        public void LocksAreDriven()
        {
            using Host h = new Host();
            Assert.Equal(true, h.Value("5", "locked"));
            h.Run("5", "unlock");
            Host.Until(() => h.Value("5", "locked") is false);
        }

        [Fact]
        public void ShadesAreDriven()
        {
            using Host h = new Host();
            h.Run("6", "setPosition", "40");
            // A shade at position 40 is expected to report "opened", not a partial state.
            Host.Until(() => h.Value("6", "position") is 40L && (string?)h.Value("6", "state") == "opened");
            h.Run("6", "open");
            Host.Until(() => h.Value("6", "position") is 100L && (string?)h.Value("6", "state") == "opened");
            h.Run("6", "setTilt", "20");
            h.Run("6", "stop");
            // The tilt command is only asserted after the later stop command has reached the hub.
            // This relies on the commands reaching the hub in the order they were run.
            Host.Until(() => h.Hub.Commands.Contains("/devices/6/stop"));
            Assert.Contains("/devices/6/setTiltLevel/20", h.Hub.Commands);
        }

        [Fact]
        public void GarageDoorsAreEntries()
        {
            using Host h = new Host();
            h.Run("7", "open");
            Host.Until(() => (string?)h.Value("7", "state") == "opened");
            Assert.False(h.Device("7").Actions.ContainsKey("setPosition"));
        }

        [Fact]
        public void FansAreDriven()
        {
            using Host h = new Host();
            h.Run("8", "setSpeed", "2");
            Host.Until(() => h.Value("8", "speed") is 2L && h.Value("8", "on") is true);
            // Fan speed 2 is expected to appear at the hub as the thermostat fan mode "medium".
            Assert.Equal("medium", h.Hub.Attribute("8", "thermostatFanMode"));
            h.Run("8", "setDirection", "reverse");
            Host.Until(() => (string?)h.Value("8", "direction") == "reverse");
            h.Run("8", "setPreset", "Auto");
            Host.Until(() => (string?)h.Value("8", "preset") == "Auto");
            h.Run("8", "off");
            Host.Until(() => h.Value("8", "on") is false);
        }

        [Fact]
        public void ThermostatsAreDriven()
        {
            using Host h = new Host();
            Assert.Equal(70.0, h.Value("9", "temperature"));
            Assert.Equal(45.0, h.Value("9", "humidity"));
            h.Run("9", "setMode", "Heat");
            h.Run("9", "setFanMode", "On");
            h.Run("9", "setHeat", "70");
            h.Run("9", "setCool", "76");
            Host.Until(() => (string?)h.Value("9", "mode") == "Heat" && (string?)h.Value("9", "fanMode") == "On" && h.Value("9", "cool") is 76.0);
            Assert.Equal("70", h.Hub.Attribute("9", "heatingSetpoint"));
        }

        [Fact]
        public void TemperaturesFollowTheScaleOption()
        {
            using Host h = new Host(false, ("tempScale", "Celsius"));
            // 71.5 °F becomes (71.5 - 32) × 5/9 ≈ 21.94, shown as 21.9.
            Assert.Equal(21.9, h.Value("16", "temperature"));
            Assert.Equal(20.0, h.Value("9", "heat"));
            h.Run("9", "setHeat", "21");
            // 21 °C is sent as 21 × 9/5 + 32 = 69.8 °F, because the hub keeps its own scale.
            Host.Until(() => h.Hub.Attribute("9", "heatingSetpoint") == "69.8");
        }

        [Fact]
        public void PushButtonsGoBothWays()
        {
            using Host h = new Host();
            CPLLCSDKPlatformExtension buttons = h.Device("10");
            List<string> pressed = new List<string>();
            int rebuilt = 0;
            buttons.EventRaised += (e, id, text) => pressed.Add($"{id}:{text}");
            buttons.DefinitionChanged += e => rebuilt++;
            h.Run("10", "Push Buttons.press", "1");
            Host.Until(() => h.Hub.Commands.Contains("/devices/10/push/2"));
            h.Hub.SetAttribute("10", "pushed", "3");
            Host.Until(() => pressed.Count > 0);
            Assert.Equal(new[] { "Push Buttons.pressed:2" }, pressed);
            h.Hub.SetAttribute("10", "numberOfButtons", "4");
            h.Hub.SetAttribute("10", "numberOfButtons", "5");
            Host.Until(() => (string?)h.Value("10", "Push Buttons.items") == "1|2|3|4|5");
            // Two button-count updates are expected to cause a single definition rebuild, and the
            // list to end up with 5 items.
            Assert.Equal(1, rebuilt);
        }

        [Fact]
        public void LocationModesAreListedAndSet()
        {
            using Host h = new Host();
            Assert.Equal("Home|Away|Night", h.Value("modes", "Set Mode.items"));
            Assert.Equal("Home", h.Value("modes", "Set Mode.current"));
            h.Run("modes", "Set Mode.press", "1");
            Host.Until(() => (string?)h.Value("modes", "Set Mode.current") == "Away");
            h.Hub.SetMode("Night");
            Host.Until(() => (string?)h.Value("modes", "Set Mode.current") == "Night");
        }

        [Fact]
        public void SensorsShowTheirReadings()
        {
            using Host h = new Host();
            Assert.Equal(71.5, h.Value("16", "temperature"));
            // Pressure is expected to come through as the string "1013", while the other readings
            // are longs.
            Assert.Equal(new object?[] { 40L, 300L, "1013", 600L, 20L }, new[] { "humidity", "lightLevel", "pressure", "carbonDioxide", "airQuality" }.Select(n => h.Value("16", n)));
            Assert.Equal(("Closed", 90L), (h.Value("11", "state"), h.Value("11", "battery")));
            Assert.Equal("Vacant", h.Value("12", "state"));
            Assert.Equal(("Dry", false), (h.Value("13", "state"), h.Value("13", "active")));
            Assert.Equal(120.5, h.Value("15", "power"));
            // Switch 2's power readings appear as a separate "2-readings" device named after the
            // switch with "(measurements)" added.
            Assert.Equal("Coffee Outlet (measurements)", h.Device("2-readings").Name);
            h.Hub.SetAttribute("11", "contact", "open");
            h.Hub.SetAttribute("2", "power", "12.5");
            h.Run("15", "resetEnergy");
            Host.Until(() => (string?)h.Value("11", "state") == "Open" && h.Value("2-readings", "power") is 12.5 && h.Value("15", "energy") is 0.0);
        }

        [Fact]
        public void BinarySensorsShowTheirState()
        {
            using Host h = new Host();
            CPLLCSDKPairedBinarySensor smoke = (CPLLCSDKPairedBinarySensor)h.Device("14");
            Assert.Equal(("Off", 87L), (h.Value("14", "state"), h.Value("14", "battery")));
            Assert.Empty(smoke.Actions);
            Assert.Equal(true, h.Value("18", "on"));
            Assert.Equal(("Contacts Closed", true), (h.Value("19", "state"), h.Value("19", "on")));
            string? changed = null;
            smoke.EventRaised += (e, id, text) => changed = text;
            h.Hub.SetAttribute("14", "smoke", "detected");
            Host.Until(() => h.Value("14", "on") is true && changed == "On");
            // setDisplay is expected to change the stored configuration text, which is then read
            // back as "Smoke".
            smoke.setDisplay("On Text", "Smoke");
            Assert.Equal("Smoke", smoke.configuration.getString("On Text"));
        }

        [Fact]
        public void MediaPlayersAreDriven()
        {
            using Host h = new Host();
            Assert.Equal("", h.Value("17", "title"));
            h.Run("17", "play");
            Host.Until(() => (string?)h.Value("17", "state") == "playing" && (string?)h.Value("17", "title") == "Song");
            h.Run("17", "next");
            Host.Until(() => h.Hub.Commands.Contains("/devices/17/nextTrack"));
        }

        [Fact]
        public void SwitchesSirensAndValvesAreDriven()
        {
            using Host h = new Host();
            h.Run("2", "on");
            h.Run("3", "on");
            h.Run("4", "on");
            Host.Until(() => h.Value("2", "on") is true && h.Value("3", "on") is true && h.Value("4", "on") is true);
            // Turning on a siren or valve is expected to set the hub's own attributes, sound
            // "siren" and valve "open".
            Assert.Equal(("siren", "open"), (h.Hub.Attribute("3", "sound"), h.Hub.Attribute("4", "valve")));
            h.Run("3", "off");
            h.Run("4", "off");
            Host.Until(() => h.Value("3", "on") is false && h.Value("4", "on") is false);
            Assert.Equal("closed", h.Hub.Attribute("4", "valve"));
        }

        [Fact]
        public void ADroppedSocketMakesDevicesUnavailableUntilReopened()
        {
            using Host h = new Host();
            h.Hub.DropSockets();
            Host.Until(() => h.Value("5", "online") is false && h.Value("hsm", "online") is false);
            Assert.Equal(0, h.Hub.Sockets);
            h.Hub.SetAttribute("5", "lock", "unlocked");
            Host.Until(() => h.Value("5", "online") is true, 20);
            Assert.Equal(false, h.Value("5", "locked"));
        }

        [Fact]
        public void DisposeStopsTheLink()
        {
            // Not in a using block, so the platform is not disposed twice.
            Host h = new Host();
            h.Platform.Dispose();
            // After Dispose the action is still listed, so Run's assertion passes. The test
            // expects the command to go nowhere.
            h.Run("5", "unlock");
            h.Hub.SetAttribute("5", "lock", "unlocked");
            // An absence cannot be waited for with Until, so a fixed pause gives a command or
            // event time to arrive before checking that none did.
            Thread.Sleep(300);
            Assert.Empty(h.Hub.Commands);
            Assert.Equal(true, h.Value("5", "locked"));
            h.Hub.Dispose();
        }
    }
}
