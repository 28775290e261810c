/*
 * Presents an appliance at the host under its category and icon, and raises its alerts.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Shows an appliance at the host: Link publishes its category and icon, update (reached from
    /// handleInitialization and updateUI) publishes its on state, and alert raises the event that
    /// establishEvents registers under ceAlert.
    /// </summary>
    public class CPLLCSDKDeviceAppliance
    {
        /// <summary>
        /// The name establishEvents registers and alert raises; both must use this same value.
        /// </summary>
        public const string ceAlert = "alert";
        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECApplianceDevice appliance;

        /// <summary>
        /// Optional; each log line is skipped when no handler is attached.
        /// </summary>
        public Action<string>? onConsole;
        public Action<string, Exception>? onException;

        public CPLLCSDKDeviceAppliance(ICPLLCOwner owner, SOLNOTECApplianceDevice appliance, string category, string icon)
        {
            this.owner = owner;
            this.appliance = appliance;
            Category = category;
            Icon = icon;
        }

        public string Category { get; }
        public string Icon { get; }

        public void Link()
        {
            onConsole?.Invoke($"DeviceAppliance.Link {appliance.Name} {Category}");
            owner.Base.show("category", Category);
            owner.Base.show(SOLNOTECInterface.ipValueIcon, Icon);
        }

        public void RetrieveAttributes() { }

        public void establishActions() { }

        public void establishEvents() => owner.Entity.AddEvent(ceAlert);

        public void handleInitialization() => update();

        /// <summary>
        /// The on state is the only value refreshed after Link; category and icon are not shown
        /// again.
        /// </summary>
        public void update() => owner.Base.show("on", appliance.isOn);

        /// <summary>
        /// Only marks the owner initialized; publishing the state is left to update.
        /// </summary>
        public void updateUIInitialize() => owner.isInitialized = true;

        public void updateUI() => update();

        /// <summary>
        /// Raises the appliance's alert event with the alert's name; false when not raised.
        /// </summary>
        public bool alert(string name)
        {
            onConsole?.Invoke($"DeviceAppliance.alert {appliance.Name} {name}");
            return owner.Entity.RaiseEvent(ceAlert, name);
        }
    }
}
