/*
 * One base class a device family: the fields a family shows and the set methods through which a
 * request reaches the device. A family device overrides the set methods it supports.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Buttons chosen by index. The base setPress ignores the press, so a device must override it
    /// to act.
    /// </summary>
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public bool usePress { get; set; }
        public bool hasCurrent { get; set; }
        /// <summary>Index of the current entry, -1 when none.</summary>
        public int current { get; set; } = -1;

        public virtual void setPress(int index, string[] values) { }
    }

    /// <summary>
    /// The base stop, position and tilt requests do nothing. The has flags default false until a
    /// device sets them.
    /// </summary>
    public class SOLNOTECCoverDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECCoverCat Category { get; set; }
        public bool hasStop { get; set; }
        public bool hasPosition { get; set; }
        public bool hasTilt { get; set; }
        /// <summary>
        /// By default the scale is 0..1, so positions pass through unchanged. A device with
        /// deviceMax 100 gives toDevice(0.5) = 50 and fromDevice(25) = 0.25.
        /// </summary>
        public SOLNOTECScale positionScale { get; } = new SOLNOTECScale();
        public SOLNOTECMoveState state { get; set; }
        public double position { get; set; }
        public double tilt { get; set; }

        public virtual void setStop() { }
        public virtual void setPosition(double value) { }
        public virtual void setTiltPosition(double value) { }
    }

    /// <summary>
    /// speed starts as a range with min, max and value 0 and step 1. presets starts empty and
    /// preset blank, so neither is null.
    /// </summary>
    public class SOLNOTECFanDevice : SOLNOTECBaseDevice
    {
        public bool hasSetSpeed { get; set; }
        public SOLNOTECRange speed { get; set; } = new SOLNOTECRange();
        public bool hasDirection { get; set; }
        public bool hasPresets { get; set; }
        public List<string> presets { get; set; } = new List<string>();
        public string preset { get; set; } = string.Empty;
        public bool isReverse { get; set; }
        public SOLNOTECMoveState state { get; set; }

        /// <summary>
        /// The speed arrives as a whole number; the base method does nothing with it.
        /// </summary>
        public virtual void setFanSpeed(long value) { }
        public virtual void setFanDirection(bool reverse) { }
        public virtual void setFanPreset(string name) { }
    }

    /// <summary>
    /// Lock and unlock requests are dropped unless a device overrides them.
    /// </summary>
    public class SOLNOTECLockDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECMoveState state { get; set; }

        public virtual void setLock() { }
        public virtual void setUnlock() { }
    }

    /// <summary>
    /// The base setOpen and setClose do nothing, so overriding just those two also gives a relay
    /// working on and off requests.
    /// </summary>
    public class SOLNOTECRelayDevice : SOLNOTECBaseDevice
    {
        public bool isReadOnly { get; set; }
        public SOLNOTECMoveState state { get; set; }
        public bool hasBatteryLevel { get; set; }
        public long batteryLevel { get; set; }

        /// <summary>
        /// A relay is on while closed, so on closes it and off opens it.
        /// </summary>
        public virtual void setOn() => setClose();
        public virtual void setOff() => setOpen();
    }

    /// <summary>
    /// Adds nothing to the base device.
    /// </summary>
    public class SOLNOTECApplianceDevice : SOLNOTECBaseDevice
    {
    }

    /// <summary>
    /// The text fields start empty rather than null. lastSeen starts at DateTime.MinValue until a
    /// device sets it.
    /// </summary>
    public class SOLNOTECMediaPlayerDevice : SOLNOTECBaseDevice
    {
        public bool canControl { get; set; }
        public bool hasPlay { get; set; }
        public bool hasPause { get; set; }
        public bool hasStop { get; set; }
        public bool hasNext { get; set; }
        public bool hasPrevious { get; set; }
        public DateTime lastSeen { get; set; }
        public SOLNOTECMediaPlayerState state { get; set; }
        public string title { get; set; } = string.Empty;
        public string show { get; set; } = string.Empty;
        public string album { get; set; } = string.Empty;
        public SOLNOTECMediaKind kind { get; set; }

        public virtual void setPlay() { }
        public virtual void setPause() { }
        public virtual void setStop() { }
        public virtual void setNext() { }
        public virtual void setPrevious() { }
    }

    /// <summary>
    /// powerMeter and airQuality are created with the sensor and can't be replaced. Every has flag
    /// starts false, so a sensor reports nothing until it turns some on.
    /// </summary>
    public class SOLNOTECSensorDevice : SOLNOTECBaseDevice
    {
        public bool isReadOnly { get; set; }
        public bool isCelsius { get; set; }
        public bool hasTemperature { get; set; }
        public bool hasHumidity { get; set; }
        public bool hasLightLevel { get; set; }
        public bool hasPressure { get; set; }
        public bool hasBatteryLevel { get; set; }
        public SOLNOTECPowerMeter powerMeter { get; } = new SOLNOTECPowerMeter();
        public SOLNOTECAirQuality airQuality { get; } = new SOLNOTECAirQuality();
        public double temperature { get; set; }
        public long humidity { get; set; }
        public long lightLevel { get; set; }
        public double pressure { get; set; }
        public string pressureUnits { get; set; } = string.Empty;
        public long batteryLevel { get; set; }
        public DateTime lastSeen { get; set; }
        public SOLNOTECMoveState state { get; set; }

        /// <summary>
        /// Only matters for a device that overrides it, which should also set
        /// powerMeter.canResetEnergy.
        /// </summary>
        public virtual void setResetEnergy() { }
    }

    /// <summary>
    /// All flags and readings start at false or 0.
    /// </summary>
    public class SOLNOTECPowerMeter
    {
        public bool hasPower { get; set; }
        public bool hasEnergy { get; set; }
        public bool hasVoltage { get; set; }
        public bool hasAmperage { get; set; }
        public bool canResetEnergy { get; set; }
        public double power { get; set; }
        public double energy { get; set; }
        public double voltage { get; set; }
        public double amperage { get; set; }
    }

    public class SOLNOTECAirQuality
    {
        public bool hasCarbonDioxide { get; set; }
        public bool hasIndex { get; set; }
        public long carbonDioxide { get; set; }
        public long index { get; set; }
    }

    /// <summary>
    /// The mode constants are plain labels. The base send and set methods do nothing until a
    /// thermostat overrides them.
    /// </summary>
    public class CPLLCHVACDevice : SOLNOTECBaseDevice
    {
        public const string modeOFF = "Off";
        public const string modeHEAT = "Heat";
        public const string modeCOOL = "Cool";
        public const string modeAUTO = "Auto";

        public bool isCentigrade { get; set; }
        public bool useSingleSetPoint { get; set; }
        public bool hasThermostat { get; set; }
        public bool hasSync { get; set; }
        public SOLNOTECRange heat { get; set; } = new SOLNOTECRange();
        public SOLNOTECRange cool { get; set; } = new SOLNOTECRange();
        public SOLNOTECRange auto { get; set; } = new SOLNOTECRange();
        /// <summary>Label shown to the user to the device's own value.</summary>
        public Dictionary<string, string> modes { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Starts empty, like modes.
        /// </summary>
        public Dictionary<string, string> fanModes { get; set; } = new Dictionary<string, string>();
        public string currentMode { get; set; } = string.Empty;
        public string currentFanMode { get; set; } = string.Empty;
        public bool hasCurrentTemp { get; set; }
        public double currentTemp { get; set; }
        public bool hasHumidity { get; set; }
        public double humidity { get; set; }

        public virtual void sendModeCommand(string mode) { }
        public virtual void sendFanCommand(string command) { }
        public virtual void setHeatTemp(double temp) { }
        public virtual void setCoolTemp(double temp) { }
        public virtual void setAutoTemp(double temp) { }
    }
}
