/*
 * The device every family derives from: identity, availability, the on state, polling settings,
 * the console and exception callbacks, and the open/close requests that families with a moving
 * or switching part override.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseDevice
    {
        public string ID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string URL { get; set; } = string.Empty;
        public bool hasPolling { get; set; }
        public int pollingSeconds { get; set; }
        public int pollingMin { get; set; }
        public int pollingMax { get; set; }
        public bool hasTransition { get; set; }
        public bool isAvailable { get; set; }
        public bool isInitialized { get; set; }
        public bool isOn { get; set; }
        public Action<string>? onConsole;
        public Action<string, Exception>? onException;

        /// <summary>
        /// Reads the device's state again; a device that is pushed its state has nothing to do.
        /// </summary>
        public virtual void pollingUpdate() { onConsole?.Invoke($"{ID}.pollingUpdate"); }

        public virtual void setOpen() { }

        public virtual void setClose() { }
    }

    /// <summary>
    /// A value with its limits, e.g. a setpoint or a fan speed.
    /// </summary>
    public class SOLNOTECRange
    {
        public double min { get; set; }
        public double max { get; set; }
        public double step { get; set; } = 1;
        public double value { get; set; }
    }

    /// <summary>
    /// Converts between a device's own range and the 0..1 range the driver works in.
    /// </summary>
    public class SOLNOTECScale
    {
        public double deviceMin { get; set; }
        public double deviceMax { get; set; } = 1;

        public double fromDevice(double value)
        {
            if (deviceMax == deviceMin) return 0;
            return Math.Min(1, Math.Max(0, (value - deviceMin) / (deviceMax - deviceMin)));
        }

        public long toDevice(double value) => (long)Math.Round(deviceMin + Math.Min(1, Math.Max(0, value)) * (deviceMax - deviceMin));
    }

    public enum SOLNOTECMoveState { unknown, opened, closed, opening, closing, running, stopped, sensorActive, sensorNotActive }
    public enum SOLNOTECCoverCat { shade, garagedoor }
    public enum SOLNOTECLightMode { hsv, cct }
    public enum SOLNOTECSwitchCat { Generic, Level, outlet }
    public enum SOLNOTECMediaPlayerState { stopped, playing, paused, buffering }
    public enum SOLNOTECMediaKind { none, audio, unknown }
    public enum SOLNOTECSensorKind { none, contactClosure, occupancy, water }
}
