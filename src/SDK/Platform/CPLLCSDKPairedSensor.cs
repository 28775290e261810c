/*
 * Pairs a measuring sensor: each reading it has as a property (temperatures in the scale the
 * platform shows), its binary state with the texts of its kind, and energy reset as an action
 * when the sensor offers it.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedSensor : CPLLCSDKPlatformExtension
    {
        private readonly SOLNOTECSensorDevice sensor;
        private readonly SOLNOTECSensorKind kind;

        public CPLLCSDKPairedSensor(CPLLCSDKPlatform platform, SOLNOTECSensorDevice sensor, bool testing, SOLNOTECSensorKind kind)
            : base(platform, sensor, testing, platform.useNativeSensors ? category(kind) : cExtension)
        {
            this.sensor = sensor;
            this.kind = kind;
        }

        private static string category(SOLNOTECSensorKind kind) => kind switch
        {
            SOLNOTECSensorKind.contactClosure => "Contact Sensor",
            SOLNOTECSensorKind.occupancy => "Occupancy Sensor",
            SOLNOTECSensorKind.water => "Water Sensor",
            _ => "Sensor"
        };

        /// <summary>
        /// The text of the binary state; the active state is a closed contact, motion, and for water, wet.
        /// </summary>
        private string text(bool active) => kind switch
        {
            SOLNOTECSensorKind.contactClosure => active ? "Closed" : "Open",
            SOLNOTECSensorKind.occupancy => active ? "Occupied" : "Vacant",
            _ => active ? "Wet" : "Dry"
        };

        public override void Link()
        {
            if (sensor.powerMeter.canResetEnergy) act("resetEnergy", "Reset Energy", _ => sensor.setResetEnergy());
        }

        public override void Update()
        {
            if (kind != SOLNOTECSensorKind.none)
            {
                show("active", sensor.isOn);
                show("state", text(sensor.isOn));
            }
            if (sensor.hasTemperature) show("temperature", shown(sensor.temperature, sensor.isCelsius));
            if (sensor.hasHumidity) show("humidity", sensor.humidity);
            if (sensor.hasLightLevel) show("lightLevel", sensor.lightLevel);
            if (sensor.hasPressure) show("pressure", $"{sensor.pressure} {sensor.pressureUnits}".Trim());
            SOLNOTECPowerMeter meter = sensor.powerMeter;
            if (meter.hasPower) show("power", meter.power);
            if (meter.hasEnergy) show("energy", meter.energy);
            if (meter.hasVoltage) show("voltage", meter.voltage);
            if (meter.hasAmperage) show("amperage", meter.amperage);
            if (sensor.airQuality.hasCarbonDioxide) show("carbonDioxide", sensor.airQuality.carbonDioxide);
            if (sensor.airQuality.hasIndex) show("airQuality", sensor.airQuality.index);
            if (sensor.hasBatteryLevel) show("battery", sensor.batteryLevel);
        }
    }
}
