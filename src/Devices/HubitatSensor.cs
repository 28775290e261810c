/*
 * Presents a hub device that reports a boolean reading as a read-only relay. It reuses
 * HubitatRelay's update and ignores commands. The Kinds table is searched in order, and the first
 * class the state has gives the attribute to read and the value that means on. The constructor
 * runs the base constructor first and sets its own fields afterwards. It then calls update() again
 * so the reading and the battery level are applied with those fields set.
 */
using System;
using SOLNOTEC.Constants;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Read-only HubitatRelay for a Hubitat device that is not a switch
    /// or valve but reports a boolean reading. The Kinds table gives per
    /// device class: [0] class, [1] attribute, [2] on value, [3] on
    /// text, [4] off text. Battery level is reported when the device has
    /// a battery and is not a measuring device.
    /// </summary>
    public class HubitatSensor :
        HubitatRelay
    {
        /// <summary>
        /// Device class table; the first row that matches wins.
        /// </summary>
        public static readonly string[][] Kinds =
        {
            new[]
            {
                "sensor",
                "contact",
                "closed",
                "Contacts Closed",
                "Contacts Opened",
            },
            new[]
            {
                "occupancy",
                "contact",
                "closed",
                "Occupancy Present",
                "Occupancy Idle",
            },
            new[]
            {
                "contacts",
                "contact", "active", null, null,
            },
            new[]
            {
                "motion",
                "motion", "active",
                "Motion On",
                "Motion Off",
            },
            new[]
            {
                "presence",
                "presence", "present",
                null, null,
            },
            new[]
            {
                "smoke",
                "smoke", "detected",
                null, null,
            },
            new[]
            {
                "acceleration",
                "acceleration", "active",
                "Motion On",
                "Motion Off",
            },
            new[]
            {
                "switch",
                "switch", "detected", null, null,
            },
            new[]
            {
                "lock",
                "lock", "detected", null, null,
            },
            new[]
            {
                "carbonMonoxide",
                "carbonMonoxide", "detected",
                null, null,
            },
        };

        public HubitatSensor
        (
            SOLNOTECHubitat owner,
            HubitatState state
        ) : base(owner, state)
        {
            // Set after the base constructor, so commands are skipped from here on.
            isReadOnly = true;
            // The base constructor has already called update() at this point. Attribute was still
            // null then, so that first call set no reading.
            string[] kind = kindOf(state);
            kindAttr = kind[1];
            kindValue = kind[2];
            kindOnText = kind[3];
            kindOffText = kind[4];
            // A battery level is reported only for devices that are not measuring devices.
            hasBatteryLevel = state.has("battery") &&
                !HubitatMeasure.measures(state, false);
            update();
        }

        private string kindAttr;

        /// <summary>
        /// The attribute holding the reading.
        /// </summary>
        public string Attribute
        {
            get { return kindAttr; }
            private set { kindAttr = value; }
        }

        private string kindValue;

        /// <summary>
        /// The value of that attribute on which this sensor reports isOn.
        /// </summary>
        public string OnValue
        {
            get { return kindValue; }
            private set { kindValue = value; }
        }

        private string kindOnText;

        public string TextOn
        {
            get { return kindOnText; }
            private set { kindOnText = value; }
        }

        private string kindOffText;

        public string TextOff
        {
            get { return kindOffText; }
            private set { kindOffText = value; }
        }

        /// <summary>
        /// Classifies a Hubitat device state to the first matching Kinds
        /// row; null when no row matches.
        /// </summary>
        public static string[] kindOf(HubitatState state)
        {
            // Rows are checked in table order, so a state with several matching class names takes
            // the earliest row.
            return Array.Find(Kinds, k => state.has(k[0]));
        }

        /// <summary>
        /// Shared relay refresh plus, when present, the battery level
        /// clamped to 0..100.
        /// </summary>
        public override void update()
        {
            onConsole?.Invoke(String.Format
            (
                "HubitatSensor update {0} battery={1}",
                ID,
                hasBatteryLevel
            ));
            base.update();
            if (!hasBatteryLevel)
                return;
            try
            {
                // The reading is rounded and then clamped. For example, 104.6 becomes 100, -3
                // becomes 0 and 57.5 becomes 58. If there is no reading, the last level is kept.
                double? battery = State.getDouble("battery");
                if (battery != null)
                    batteryLevel = (long)Math.Min
                    (
                        100,
                        Math.Max(0, Math.Round(battery.Value))
                    );
            }
            catch (Exception ex)
            {
                onException?.Invoke("HubitatSensor battery " + ID, ex);
            }
        }

        protected override bool? onState()
        {
            // Without an attribute there is no reading, so the base update keeps the state already
            // shown.
            if (Attribute == null)
                return null;
            string value = State.get(Attribute);
            // Only an exact match counts as on. For the motion row, "active" gives true,
            // "inactive" gives false, and a missing attribute gives null.
            return value == null ? null : value == OnValue;
        }
    }
}
