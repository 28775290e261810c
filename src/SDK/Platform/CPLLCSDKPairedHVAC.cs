/*
 * Pairs a thermostat: mode, fan mode and the heat, cool and auto setpoints as actions, its state
 * as properties. Temperatures are in the scale the platform shows.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Unlike fans, sensors and security, which fall back to the extension category when not shown
    /// natively, a thermostat always gets the "Thermostat" category.
    /// </summary>
    public class CPLLCSDKPairedHVAC : CPLLCSDKPlatformExtension
    {
        private readonly CPLLCHVACDevice hvac;

        public CPLLCSDKPairedHVAC(CPLLCSDKPlatform platform, CPLLCHVACDevice hvac, bool testing) : base(platform, hvac, testing, "Thermostat")
        {
            this.hvac = hvac;
        }

        public override void Link()
        {
            // Mode and fan mode pass the action's text to the device unchanged; the names to send
            // are the ones Update publishes under "modes" and "fanModes".
            act("setMode", "Set Mode", v => hvac.sendModeCommand(v));
            act("setFanMode", "Set Fan Mode", v => hvac.sendFanCommand(v));
            // Each setpoint uses only the first number of the value and goes through toDevice with
            // hvac.isCentigrade, the same flag Update hands to shown for the reported values.
            act("setHeat", "Set Heat Setpoint", v => hvac.setHeatTemp(toDevice(numbers(v)[0], hvac.isCentigrade)));
            act("setCool", "Set Cool Setpoint", v => hvac.setCoolTemp(toDevice(numbers(v)[0], hvac.isCentigrade)));
            act("setAuto", "Set Auto Setpoint", v => hvac.setAutoTemp(toDevice(numbers(v)[0], hvac.isCentigrade)));
        }

        public override void Update()
        {
            show("mode", hvac.currentMode);
            // The keys are joined with "|", so modes keyed Heat, Cool and Off are published as
            // "Heat|Cool|Off".
            show("modes", string.Join("|", hvac.modes.Keys));
            show("fanMode", hvac.currentFanMode);
            show("fanModes", string.Join("|", hvac.fanModes.Keys));
            show("scale", platform.showCelsius(hvac.isCentigrade) ? "C" : "F");
            // Temperature and humidity appear only when the device has them, but the three
            // setpoints are always reported.
            if (hvac.hasCurrentTemp) show("temperature", shown(hvac.currentTemp, hvac.isCentigrade));
            if (hvac.hasHumidity) show("humidity", hvac.humidity);
            show("heat", shown(hvac.heat.value, hvac.isCentigrade));
            show("cool", shown(hvac.cool.value, hvac.isCentigrade));
            show("auto", shown(hvac.auto.value, hvac.isCentigrade));
        }
    }
}
