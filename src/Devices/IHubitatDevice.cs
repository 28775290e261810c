/*
 * What every hub device class offers the hub client: its id, the device it presents, the state it
 * reads and a refresh from that state.
 */
namespace SOLNOTEC.Devices
{
    public interface IHubitatDevice
    {
        string DeviceId { get; }
        SOLNOTEC.BaseClass.SOLNOTECBaseDevice Device { get; }
        HubitatState State { get; }
        void update();
    }

    /// <summary>
    /// The binary reading a measuring sensor reports, if any.
    /// </summary>
    public enum HubitatMeasureKind { none, contact, motion, water }

    public static class HubitatAttr
    {
        /// <summary>
        /// The text the hub sends as the unit of a value that has none.
        /// </summary>
        public const string Unit = "null";
    }
}
