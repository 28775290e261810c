/*
 * Presents a hub switch, valve or siren as a relay. The constructor picks the device's kind from
 * which attributes its state carries. update() maps the relevant attribute to isOn and to the
 * open/closed display state. setClose() and setOpen() send the on or off command for that kind,
 * unless the device is read-only. onState() is virtual so subclasses can read a different
 * attribute while reusing update().
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Constants;
using static SOLNOTEC.Console;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Crestron relay facade over a Hubitat switch, valve or siren.
    /// Commands are skipped when isReadOnly; the next Hubitat state push
    /// restores the displayed isOn/state.
    /// </summary>
    public class HubitatRelay :
        SOLNOTECRelayDevice,
        IHubitatDevice
    {
        /// <summary>
        /// The hub capability of a plain switch, a siren or a relay.
        /// </summary>
        public const string primaryCapability = "RelaySwitch";

        private SOLNOTECHubitat _owner;

        public string DeviceId
        {
            get { return ID; }
        }

        public SOLNOTECHubitat Owner
        {
            get { return _owner; }
            private set { _owner = value; }
        }

        private HubitatState _state;

        public HubitatState State
        {
            get { return _state; }
            private set { _state = value; }
        }

        public SOLNOTECBaseDevice Device
        {
            get { return this; }
        }

        private SOLNOTECSwitchCat _category;

        /// <summary>
        /// Level for a device with a level, otherwise Generic.
        /// </summary>
        public SOLNOTECSwitchCat Category
        {
            get { return _category; }
            private set { _category = value; }
        }

        private bool _isValve;

        /// <summary>
        /// isValve: true for valves (open/closed) vs ordinary switches
        /// (on/off).
        /// </summary>
        public bool isValve
        {
            get { return _isValve; }
            private set { _isValve = value; }
        }

        private bool _isSiren;

        /// <summary>
        /// isSiren: device with a "sound" attribute; never a valve.
        /// </summary>
        public bool isSiren
        {
            get { return _isSiren; }
            private set { _isSiren = value; }
        }

        public HubitatRelay(
            SOLNOTECHubitat owner,
            HubitatState state
        )
        {
            Owner = owner;
            State = state;
            // Transitions are turned off before establish runs, so registration sees the device
            // without them.
            hasTransition = false;
            HubitatDevice.establish(this, owner, state);
            // The siren test runs first, and the valve test excludes sirens, so a device with both
            // sound and valve is treated as a siren.
            isSiren = state.has("sound");
            // A device that also reports speed is never treated as a valve, even if it has a valve
            // attribute.
            isValve = !isSiren &&
                state.has("valve") && !state.has("speed");
            Category = state.has("level")
                ? SOLNOTECSwitchCat.Level
                : SOLNOTECSwitchCat.Generic;
            update();
            isInitialized = true;
        }

        public override String ToString()
        {
            return String.Format
            (
                "{0}(id={1}, name={2}, isOn={3}, available={4})",
                GetType().Name,
                ID,
                Name,
                isOn,
                isAvailable
            );
        }

        /// <summary>
        /// Applies the driver state to isOn + state; when the state
        /// carries no usable value (onState() null) the shown value is
        /// kept.
        /// </summary>
        public virtual void update()
        {
            onConsole?.Invoke(GetType().Name + " update " + ID);
            try
            {
                HubitatDevice.available(this, Owner, State);
                // If the attribute is absent, the method returns early and keeps the isOn and
                // state already shown.
                bool? on = onState();
                if (on == null)
                    return;
                isOn = on.Value;
                // On maps to opened and off maps to closed. The display state always matches isOn.
                state = isOn
                    ? SOLNOTECMoveState.opened
                    : SOLNOTECMoveState.closed;
            }
            catch (Exception ex)
            {
                onException?.Invoke(GetType().Name + " update " + ID, ex);
            }
        }

        /// <summary>
        /// The relay on/off in the driver's vocabulary; null when the
        /// attribute is absent.
        /// </summary>
        protected virtual bool? onState()
        {
            if (isSiren)
            {
                String sound = State.get("sound");
                // Any sound value other than "off" counts as on.
                return sound == null ? null : sound != "off";
            }
            String attribute = isValve
                ? State.get("valve")
                : State.get("switch");
            // For a valve only "open" is on, and for a switch only "on" is on. Other values read
            // as off; for example, a valve reporting "opening" shows as off.
            return attribute == null
                ? null
                : isValve ? attribute == "open" : attribute == "on";
        }

        /// <summary>
        /// Closes the relay (turns the device on); no-op when isReadOnly.
        /// </summary>
        public override void setClose()
        {
            onConsole?.Invoke(String.Format
                ("{0} close {1} isReadOnly={2}",
                GetType().Name,
                ID,
                isReadOnly));
            // In this relay's terms, closing means turning the device on: a siren gets "siren", a
            // valve "open" and a switch "on".
            if (!isReadOnly)
                Owner.command
                (
                    this,
                    isSiren ? "siren" : isValve ? "open" : "on"
                );
        }

        /// <summary>
        /// Opens the relay (turns the device off); no-op when isReadOnly.
        /// </summary>
        public override void setOpen()
        {
            onConsole?.Invoke(String.Format
                ("{0} open {1} isReadOnly={2}",
                GetType().Name,
                ID,
                isReadOnly));
            // Opening turns the device off. Sirens fall through to "off", because isValve is never
            // true for them.
            if (!isReadOnly)
                Owner.command
                (
                    this,
                    isValve ? "close" : "off"
                );
        }
    }
}
