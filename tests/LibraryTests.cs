// The library calls and the device rules the jobs rest on.
using System;
using System.IO;
using System.Reflection;
using Crestron.DeviceDrivers.SDK;
using Crestron.SimplSharp;
using HubStandIn;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Hubitat.Platform;
using SOLNOTEC.SDK.Platform;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void CheckLoginTellsApprovalRefusalAndNoAnswer()
        {
            using HubServer hub = HubServer.Start(0, Host.App, Host.Token);
            SOLNOTECHubitat hubitat = new SOLNOTECHubitat();
            string address = $"127.0.0.1:{hub.Port}";
            Assert.True(hubitat.checkLogin(address, Host.App, Host.Token));
            Assert.False(hubitat.checkLogin(address, Host.App, "wrong"));
            Assert.False(hubitat.checkLogin(address, "8", Host.Token));
            Assert.Null(hubitat.checkLogin($"127.0.0.1:{Host.FreePort()}", Host.App, Host.Token));
        }

        [Fact]
        public void TheFirmwareVersionComesFromTheControlSystem()
        {
            // The console reply stands in for the control system's version command; a reply
            // without the known prefix gives an empty version. With its third argument true,
            // atLeast then returns true.
            CrestronConsole.RegisterReply(SOLNOTECLicenseFiles.version, "unknown processor");
            Assert.Equal("", SOLNOTECHomeVersion.version());
            Assert.True(SOLNOTECHomeVersion.atLeast(2, 0, true));
            // From a reply of the prefix followed by "2.7 build 12", only "2.7" is kept. So
            // atLeast(2, 5) is true and atLeast(3, 0) is false.
            CrestronConsole.RegisterReply(SOLNOTECLicenseFiles.version, $"{SOLNOTECLicenseFiles.gen4} 2.7 build 12");
            Assert.Equal("2.7", SOLNOTECHomeVersion.version());
            Assert.True(SOLNOTECHomeVersion.atLeast(2, 5));
            Assert.False(SOLNOTECHomeVersion.atLeast(3, 0));
        }

        [Fact]
        public void DebugLoggingFollowsItsFlagFileAndCallback()
        {
            Directory.CreateDirectory(SOLNOTECLicenseFiles.dummyDirectory);
            string flag = Path.Combine(SOLNOTECLicenseFiles.dummyDirectory, "Tests");
            File.Delete(flag);
            using SOLNOTECDebugSwitch debug = new SOLNOTECDebugSwitch(Assembly.GetExecutingAssembly(), "test", false);
            debug.Start();
            Assert.False(debug.isOn);
            File.WriteAllText(flag, "");
            Host.Until(() => debug.isOn);
            File.Delete(flag);
            Host.Until(() => !debug.isOn);

            using SOLNOTECDebugSwitch asked = new SOLNOTECDebugSwitch(Assembly.GetExecutingAssembly(), "test", false) { alsoOn = () => true };
            asked.Start();
            Assert.True(asked.isOn);
        }

        [Fact]
        public void AnApplianceIsPairedWithItsCategoryAndRaisesAlerts()
        {
            using Platform platform = new Platform(new DriverControllerCreationArgs(), new DriverImplementationResources());
            SOLNOTECApplianceDevice dishwasher = new SOLNOTECApplianceDevice { ID = "d", Name = "Dishes", Model = "Dish Drawer", isAvailable = true };
            CPLLCSDKPairedAppliance paired = new CPLLCSDKPairedAppliance(platform, dishwasher, false);
            platform.establishPairedDevice(paired, dishwasher, paired.UxCategory);
            Assert.Equal(("Dishwasher", "dishwasher"), (paired.UxCategory, Host.Value(paired, "icon")));
            string? alert = null;
            paired.EventRaised += (e, id, text) => alert = text;
            // No Until follows, so alert must raise EventRaised before it returns true.
            Assert.True(paired.alert("Rinse aid low"));
            Assert.Equal("Rinse aid low", alert);
        }

        [Fact]
        public void TheWebSettingsAreNamedByTheirApiAttribute()
        {
            Assert.Equal("webConfigurable", typeof(SOLNOTECWebConfigurable).GetCustomAttribute<SOLNOTECApiAttribute>()!.Name);
        }

        [Fact]
        public void HubStatesAreParsedTakenAndRead()
        {
            Assert.Null(HubitatState.parse(new JObject { ["name"] = "no id" }));
            // The capability list holds a number and the command list holds an object with a
            // "command" key. The test expects both to be skipped or read without failing, with
            // "off" still found as a command.
            HubitatState s = HubitatState.parse(JObject.Parse("{'id':'5','label':'Lamp','capabilities':['Switch',3],'commands':['on',{'command':'off'}],'attributes':{'switch':'on','level':null}}"))!;
            Assert.Equal(("5", "Lamp", true, true), (s.Id, s.DisplayName, s.has("switch"), s.can("off")));
            Assert.Null(s.get("level"));
            s.set("level", "40", "%");
            Assert.Equal((40.0, "%"), (s.getDouble("level"), s.unit("level")));
            // take is given a state with another id and an empty capability list. The test expects
            // Id "5" and has("Switch") to survive while attributes are replaced: level is gone, so
            // get falls back to "x".
            s.take(HubitatState.parse(JObject.Parse("{'id':'9','capabilities':[],'attributes':{'switch':'off'}}")));
            Assert.Equal(("5", true, "off", "x"), (s.Id, s.has("Switch"), s.get("switch"), s.get("level", "x")));
        }

        [Fact]
        public void ScalesAndColoursConvert()
        {
            SOLNOTECScale scale = new SOLNOTECScale { deviceMin = 0, deviceMax = 100 };
            // With the device range 0..100, 50 maps to 0.5 and 0.3 maps back to the long 30. 140
            // is outside the range and comes out clamped to 1.0.
            Assert.Equal((0.5, 30L, 1.0), (scale.fromDevice(50), scale.toDevice(0.3), scale.fromDevice(140)));
            SOLNOTECLightDevice light = new SOLNOTECLightDevice { R = 0, G = 128, B = 255 };
            SOLNOTECLightDevice.RGBtoHSV(light);
            Assert.Equal((0.583, 1.0, 1.0), (Math.Round(light.H, 3), light.S, light.I));
        }
    }
}
