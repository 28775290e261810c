/*
 * Presents a hub device's readings as a read-only sensor, either for a standalone sensor or as a
 * companion attached to another driver device through Of. A standalone sensor also gets a binary
 * kind (contact, motion or water) from kindOf. A companion gets no kind, a "-readings" ID suffix
 * and a "(measurements)" name, and its availability follows its parent. The constructor enables
 * each reading whose hub attribute exists, and update copies every reported value across, rounding
 * and clamping where the target is a whole number. Energy reset is the only command it sends.
 */
using System;
using System.Linq;
#region include hubitat

namespace SOLNOTEC.Devices {
    public class HubitatMeasure: SOLNOTEC.BaseClass.SOLNOTECSensorDevice, IHubitatDevice {
        SOLNOTECHubitat _owner;
        HubitatState _state;
        HubitatMeasureKind _kind;
        IHubitatDevice _of;
        /// <summary>
        /// Appended to the hub id for companions, so their ID differs from the parent device's,
        /// which establish also sets from state.Id.
        /// </summary>
        public const string cSuffix = "-readings";
        /// <summary>
        /// The kind of a state that is no binary sensor.
        /// </summary>
        public const HubitatMeasureKind outside = HubitatMeasureKind.none;

        public HubitatMeasure(SOLNOTECHubitat owner, HubitatState state, IHubitatDevice of = null) {
            this.Owner = owner;
            this.State = state;
            this.Of = of;
            this.hasTransition = false;
            this.isReadOnly = true;
            HubitatDevice.establish(this,owner,state);
            if(of != null) {
                ID = state.Id + cSuffix;
                Name = state.DisplayName + " (measurements)";
            }
            // Only standalone sensors take a binary kind, so a companion never shows contact,
            // motion or water.
            Kind = of == null ? kindOf(state) : HubitatMeasureKind.none;
            isCelsius = owner.isCentigrade;
            hasTemperature = state.has("temperature");
            hasHumidity = state.has("humidity");
            hasLightLevel = state.has("illuminance");
            hasPressure = state.has("pressure");
            powerMeter.hasPower = state.has("power");
            powerMeter.hasEnergy = state.has("energy");
            powerMeter.hasVoltage = state.has("voltage");
            powerMeter.hasAmperage = state.has("amperage");
            airQuality.hasCarbonDioxide = state.has("carbonDioxide");
            airQuality.hasIndex = state.has("aqi");
            hasBatteryLevel = state.has("battery");
            // Reset is offered only when energy is reported and the hub device accepts
            // resetEnergyMonitor.
            powerMeter.canResetEnergy = powerMeter.hasEnergy && state.can("resetEnergyMonitor");
            update();
            isInitialized = true;
        }

        /// <summary>
        /// Pairs each hub attribute with a reading name; measures scans the first column.
        /// </summary>
        static public readonly string[][] Readings =  new string[][] {
            new string[]{"temperature","temperature"},
            new string[]{"humidity","humidity"},
            new string[]{"illuminance","lightLevel"},
            new string[]{"pressure","pressure"},
            new string[]{"power","power"},
            new string[]{"energy","energy"},
            new string[]{"voltage","voltage"},
            new string[]{"amperage","amperage"},
            new string[]{"carbonDioxide","carbonDioxide"},
            new string[]{"aqi","aqi"},
            new string[]{"battery","battery"}
        };

        static public bool measures(HubitatState state, bool withBattery = true) {
            // True if any listed attribute is present. Passing withBattery as false ignores
            // battery, so a device that reports only battery does not count.
            return Readings.Any(p => (withBattery || p[0] != "battery") && state.has(p[0]));
        }

        static public HubitatMeasureKind kindOf(HubitatState state) {
            // The checks run in this order, so a device with both contact and motion is treated as
            // a contact sensor.
            if(state.has("contact")) return HubitatMeasureKind.contact;
            if(state.has("motion")) return HubitatMeasureKind.motion;
            if(state.has("water")) return HubitatMeasureKind.water;
            return HubitatMeasureKind.none;
        }

        public string DeviceId => ID;

        public SOLNOTECHubitat Owner {
            get => _owner;
            private set => _owner = value;
        }

        public HubitatState State {
            get => _state;
            private set => _state = value;
        }

        public BaseClass.SOLNOTECBaseDevice Device => this;

        public HubitatMeasureKind Kind {
            get => _kind;
            private set => _kind = value;
        }

        public IHubitatDevice Of {
            get => _of;
            private set => _of = value;
        }

        public override string ToString() {
            return $"{ID} \"{Name}\" Kind={Kind} isOn={isOn} Temp={temperature} Humidity={humidity} Light={lightLevel}, Power={powerMeter.power} Battery={batteryLevel} Available: {isAvailable}";
        }

        public void update() {
            onConsole?.Invoke($"{ID}.update");
            try {
                HubitatDevice.available(this, Owner, State);
                // A companion is available only while both its hub state and its parent are.
                if(Of != null) isAvailable = isAvailable && Of.Device.isAvailable;
                lastSeen = State.Date;
                switch(Kind) {
                    // The active values are a closed contact, active motion and, for water, wet.
                    case HubitatMeasureKind.contact: update("contact","closed"); break;
                    case HubitatMeasureKind.motion: update("motion","active"); break;
                    case HubitatMeasureKind.water: update("water","wet"); break;
                    default: break;
                }
                double? number = State.getDouble("temperature");
                if(number.HasValue) temperature = number.Value;
                number = State.getDouble("humidity");
                // Humidity, illuminance, carbon dioxide and AQI are rounded to whole numbers,
                // while the other readings keep their decimals.
                if(number.HasValue) humidity = (long)Math.Round(number.Value);
                number = State.getDouble("illuminance");
                if(number.HasValue) lightLevel = (long)Math.Round(number.Value);
                number = State.getDouble("pressure");
                if(number.HasValue) pressure = number.Value;
                // Pressure units come from the hub's unit for that attribute.
                if(hasPressure) pressureUnits = State.unit("pressure");
                number = State.getDouble("power");
                if(number.HasValue) powerMeter.power = number.Value;
                number = State.getDouble("energy");
                if(number.HasValue) powerMeter.energy = number.Value;
                number = State.getDouble("voltage");
                if(number.HasValue) powerMeter.voltage = number.Value;
                number = State.getDouble("amperage");
                if(number.HasValue) powerMeter.amperage = number.Value;
                number = State.getDouble("carbonDioxide");
                if(number.HasValue) airQuality.carbonDioxide = (long)Math.Round(number.Value);
                number = State.getDouble("aqi");
                if(number.HasValue) airQuality.index = (long)Math.Round(number.Value);
                number = State.getDouble("battery");
                // Battery is rounded and clamped to 0..100, so 104.6 gives 100 and -3 gives 0.
                if(number.HasValue) batteryLevel = (long)Math.Min(100,Math.Max(0,Math.Round(number.Value)));
            } catch(Exception e) {
                onException?.Invoke($"{ID}.update",e);
            }
        }

        void update(string attr, string value) {
            onConsole?.Invoke($"{ID}.update {attr}");
            string v = State.get(attr);
            // A missing attribute leaves isOn and state untouched.
            if(v == null) return;
            isOn = v == value;
            state = isOn ? BaseClass.SOLNOTECMoveState.sensorActive : BaseClass.SOLNOTECMoveState.sensorNotActive;
        }

        public override void setResetEnergy() {
            onConsole?.Invoke($"{ID}.setResetEnergy {powerMeter.canResetEnergy}");
            // A companion's ID carries the suffix, so the reset goes to its parent device instead.
            if(powerMeter.canResetEnergy) Owner.command(Of == null ? this : Of,"resetEnergyMonitor");
        }

        public override void setClose() {
            // As a read-only sensor, close and open are only logged.
            onConsole?.Invoke($"{ID}.setClose N/A");
        }
        
        public override void setOpen() {
            onConsole?.Invoke($"{ID}.setOpen N/A");
        }
    }
}

#endregion
