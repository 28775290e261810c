/*
 * Presents a relay device at the host: its on state as a text of its kind, its battery level,
 * and, unless it is read-only, on and off actions. A change of the state raises the changed event.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceRelay
    {
        public const string ceChanged = "changed";
        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECRelayDevice relay;
        private string textOn;
        private string textOff;
        private bool? shown;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;

        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice relay, string? textOn, string? textOff)
        {
            this.owner = owner;
            this.relay = relay;
            this.textOn = textOn ?? "On";
            this.textOff = textOff ?? "Off";
        }

        /// <summary>
        /// The on and off texts are the relay's own configuration items.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke($"DeviceRelay.Link {relay.Name}");
            owner.configuration.addString("textOn", "On Text", "Shown while on", textOn, false);
            owner.configuration.addString("textOff", "Off Text", "Shown while off", textOff, false);
        }

        public void RetrieveAttributes()
        {
            textOn = owner.configuration.getString("textOn") ?? textOn;
            textOff = owner.configuration.getString("textOff") ?? textOff;
        }

        public void establishActions()
        {
            if (relay.isReadOnly) return;
            SOLNOTECAction.KV(owner, "on", "On").onExecuted += (n, p) => relay.setOn();
            SOLNOTECAction.KV(owner, "off", "Off").onExecuted += (n, p) => relay.setOff();
        }

        public void establishEvents() => owner.Entity.AddEvent(ceChanged);

        public void handleInitialization() => shown = null;

        public void update()
        {
            try
            {
                owner.Base.show("on", relay.isOn);
                owner.Base.show("state", relay.isOn ? textOn : textOff);
                if (relay.hasBatteryLevel) owner.Base.show("battery", relay.batteryLevel);
                if (shown != null && shown != relay.isOn) owner.Entity.RaiseEvent(ceChanged, relay.isOn ? textOn : textOff);
                shown = relay.isOn;
            }
            catch (Exception e) { onException?.Invoke("DeviceRelay.update", e); }
        }

        public void updateUIInitialize() => owner.isInitialized = true;

        public void updateUI() => update();

        /// <summary>
        /// Raises a named event of the relay; false when it has none of that name.
        /// </summary>
        public bool deviceEvent(string name) => owner.Entity.RaiseEvent(name, relay.Name);
    }
}
