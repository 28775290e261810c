/*
 * Stand-in for the host SDK (Crestron Home): the value type the host and its drivers exchange for
 * configuration items, properties and action parameters. Only what the driver and the example use.
 */
using System;
using System.Globalization;

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public sealed class DriverEntityValue
    {
        public DriverEntityValue(object? value) { Value = value; }

        public object? Value { get; }

        public static implicit operator DriverEntityValue(string value) => new DriverEntityValue(value);
        public static implicit operator DriverEntityValue(bool value) => new DriverEntityValue(value);
        public static implicit operator DriverEntityValue(long value) => new DriverEntityValue(value);
        public static implicit operator DriverEntityValue(double value) => new DriverEntityValue(value);

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;
    }
}
