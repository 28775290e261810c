/*
 * Shared helpers that fill in the identity of every hub device and work out its availability, plus
 * a formatter for labels.
 */
using System.Globalization;
#region include hubitat

namespace SOLNOTEC.Devices {

    public static class HubitatDevice {

        public static void establish(SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, SOLNOTECHubitat owner, HubitatState state) {
            device.ID = state.Id;
            device.Name = state.DisplayName;
            device.Address = owner.Address;
            device.Manufacturer = "Hubitat";
            device.Model = state.Type;
            device.hasPolling = false;
        }

        public static void available(SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, SOLNOTECHubitat owner, HubitatState state) {
            // Only an offline owner or a healthStatus of "offline" marks a device unavailable;
            // "online" is passed to get as the fallback.
            device.isAvailable = owner.isOnline && state.get("healthStatus","online") != "offline";
        }

        public static string label(string value) {
            if(string.IsNullOrEmpty(value)) return string.Empty;
            // Underscores and hyphens become spaces before title-casing, so "open_partially"
            // yields "Open Partially"; null or empty input gives an empty string.
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(value.Replace('_',' ').Replace('-',' ').ToLowerInvariant());
        }
    }
}

#endregion
