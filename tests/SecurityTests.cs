// The safety monitor paired as a security system: its page, its alarm actions and the rules the page rests on.
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Hubitat.Platform;
using SOLNOTEC.SDK.Platform;

namespace Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// The safety monitor is armed twice through its page, and then a hub alert of "intrusion"
        /// must show up in three places: the changed event, the quick icon and the alarm text.
        /// </summary>
        [Fact]
        public void ThePageArmsTheSafetyMonitorAndShowsItsAlarms()
        {
            using Host h = new Host(true);
            // The choices are one pipe-separated string, in the order the page offers them.
            Assert.Equal("Disarmed|Armed Away|Armed Stay|Armed Night", h.Value("hsm", "Arming ModeChoices"));
            Assert.Equal("Disarmed", h.Value("hsm", "Arming Mode"));
            h.Run("hsm", "Arming Mode", "Armed Night");
            // Each arming step is waited for before the next is run, so the two hub commands are
            // recorded in a known order for the Commands check below.
            Host.Until(() => (string?)h.Value("hsm", "securityText1") == "State: Armed Night");
            h.Run("hsm", "Arming Mode", "Armed Away");
            Host.Until(() => (string?)h.Value("hsm", "securityText1") == "State: Armed Away");
            // Commands holds the hub paths in the order they were sent: Armed Night maps to
            // armNight and Armed Away to armAway.
            Assert.Equal(new[] { "/hsm/armNight", "/hsm/armAway" }, h.Hub.Commands);
            string? alarm = null;
            // The handler is attached before the alert is raised. It keeps only ceChanged events,
            // and the last text wins.
            h.Device("hsm").EventRaised += (e, id, text) => { if (id == SOLNOTECTelemetry.ceChanged) alarm = text; };
            h.Hub.Alert("intrusion");
            // The event text and the icon are awaited together, so the test passes whichever of
            // them arrives first.
            Host.Until(() => alarm == "ceAlarmTriggered" && (string?)h.Value("hsm", "quick") == "Alarm10");
            Assert.Equal("Burglar Alarm", h.Value("hsm", "securityText2"));
        }

        [Fact]
        public void AlarmActionsRaiseAndClearAlarmsWhenLicensed()
        {
            using Host h = new Host(true);
            // The medical alarm action is absent even on this host, while the fire alarm and clear
            // actions below are offered.
            Assert.DoesNotContain("securityMedicalAlarm", h.Device("hsm").Actions.Keys);
            h.Run("hsm", "securityFireAlarm");
            Assert.Equal("Fire Alarm", h.Value("hsm", "securityText2"));
            // Clearing puts securityText2 back to "Hubitat", the text shown when no alarm is
            // named.
            h.Run("hsm", "securityClearAlarms");
            Assert.Equal("Hubitat", h.Value("hsm", "securityText2"));

            using Host unlicensed = new Host();
            // On this host neither the fire action nor the hub's armedAway takes hold, as the two
            // checks at the end show.
            unlicensed.Run("hsm", "securityFireAlarm");
            unlicensed.Hub.SetHsm("armedAway");
            unlicensed.Hub.SetAttribute("5", "lock", "unlocked");
            // The lock change does arrive, so hub events are being processed. That makes the
            // Disarmed check below show the HSM state was ignored, not still in transit.
            Host.Until(() => unlicensed.Value("5", "locked") is false);
            Assert.False(((HubitatSafetyMonitor)unlicensed.Device("hsm").Device).Capabilities.securitySystem.isFireAlarmActive);
            Assert.Equal("Disarmed", unlicensed.Value("hsm", "Arming Mode"));
        }

        /// <summary>
        /// A bare security device on a licensed Platform, with no hub. Its arming callbacks record
        /// into Sent what the page asked for.
        /// </summary>
        private sealed class Panel
        {
            public readonly Platform Platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources()) { isLicensed = true };
            public readonly SOLNOTECSecuritySystemDevice Device = new SOLNOTECSecuritySystemDevice { ID = "panel", Name = "Panel", isAvailable = true };
            public readonly List<string> Sent = new List<string>();
            public readonly CPLLCSDKPairedSecurity Paired;

            public Panel(List<SOLNOTECSecuritySystemArmingOperation>? operations = null, List<string>? custom = null)
            {
                SOLNOTECSecuritySystem s = System;
                s.supportedArmingOperations = operations;
                s.customArmingOperations = custom;
                s.armingMode = SOLNOTECSecuritySystemArmingMode.Disarmed;
                // Standard modes are recorded by enum name, such as StayInstant, and custom modes
                // by their given name.
                s.onSetArmingMode = (op, code) => Sent.Add(op.ToString());
                s.onSetCustomArmingMode = (name, code) => Sent.Add(name);
                Paired = new CPLLCSDKPairedSecurity(Platform, Device, o => Device.securitymodel(o), o => Device.securitypage(o), false);
                Platform.establishPairedDevice(Paired, Device, Paired.UxCategory);
            }

            public SOLNOTECSecuritySystem System => Device.Capabilities.securitySystem;

            /// <summary>
            /// Runs onUpdate first, so the value read reflects any change made directly to System
            /// or Device since the last read.
            /// </summary>
            public object? Reported(string name)
            {
                Platform.onUpdate(Device);
                return Host.Value(Paired, name);
            }
        }

        [Fact]
        public void TheModesOfferedFollowTheSupportedOperations()
        {
            // Only Disarm and StayInstant are supported, so Away and Night are not offered as
            // standard modes. The duplicate "Night" appears once in the choices and the empty
            // custom name not at all.
            Panel p = new Panel(new List<SOLNOTECSecuritySystemArmingOperation> { SOLNOTECSecuritySystemArmingOperation.Disarm, SOLNOTECSecuritySystemArmingOperation.StayInstant }, new List<string> { "Night", "Night", "" });
            Assert.Equal("Disarmed|Armed Stay|Night", Host.Value(p.Paired, "Arming ModeChoices"));
            // Armed Stay goes to onSetArmingMode as StayInstant. Night is a custom mode, so it
            // goes to onSetCustomArmingMode by name.
            p.Paired.ExecuteAction("Arming Mode", new Dictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> { ["value"] = "Armed Stay" });
            p.Paired.ExecuteAction("Arming Mode", new Dictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> { ["value"] = "Night" });
            Assert.Equal(new[] { "StayInstant", "Night" }, p.Sent);
            p.Platform.Dispose();
        }

        [Fact]
        public void APendingRequestIsKeptUntilThePanelMoves()
        {
            // With null operation lists the panel still accepts Armed Away, and the request is
            // only recorded; the panel's own mode stays Disarmed.
            Panel p = new Panel();
            p.Paired.ExecuteAction("Arming Mode", new Dictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> { ["value"] = "Armed Away" });
            // The panel has not moved yet, so the page reports the pending request instead of
            // Disarmed.
            Assert.Equal("Armed Away", p.Reported("Arming Mode"));
            // Once the panel moves, its real mode replaces the request even though it differs from
            // Armed Away.
            p.System.armingMode = SOLNOTECSecuritySystemArmingMode.Stay;
            Assert.Equal("Armed Stay", p.Reported("Arming Mode"));
            // The later Disarmed is reported too, so the old request is not brought back.
            p.System.armingMode = SOLNOTECSecuritySystemArmingMode.Disarmed;
            Assert.Equal("Disarmed", p.Reported("Arming Mode"));
            p.Platform.Dispose();
        }

        [Fact]
        public void IconsFollowTheirPriority()
        {
            Panel p = new Panel();
            SOLNOTECSecuritySystem s = p.System;
            // Priority runs alarm, then entry delay, then exit delay, then the arming mode. Each
            // flag is cleared in turn to expose the next icon.
            s.isAlarmActive = s.isEntryDelayActive = s.isExitDelayActive = true;
            Assert.Equal("Alarm10", p.Reported("quick"));
            s.isAlarmActive = false;
            Assert.Equal("EntryDelay_10", p.Reported("quick"));
            s.isEntryDelayActive = false;
            Assert.Equal("ExitDelay", p.Reported("quick"));
            s.isExitDelayActive = false;
            Assert.Equal("Disarmed", p.Reported("quick"));
            // An unavailable device shows iconFalse whatever its state.
            p.Device.isAvailable = false;
            Assert.Equal(SOLNOTECAttributes.iconFalse, p.Reported("quick"));
            p.Platform.Dispose();
        }
    }
}
