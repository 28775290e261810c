/*
 * Presents a thermostat-style hub fan as a fan device with numbered speeds, an optional reverse
 * direction and an optional Auto preset. The constructor builds the speed list once from the
 * supported fan modes. update and setFanSpeed both index into that list, so speed n always means
 * its nth entry. setClose turns the fan on and setOpen turns it off.
 */
using System;
using System.Collections.Generic;
#region include hubitat

namespace SOLNOTEC.Devices {

    public class HubitatFan: SOLNOTEC.BaseClass.SOLNOTECFanDevice, IHubitatDevice {

        SOLNOTECHubitat _owner;
        HubitatState _state;
        readonly List<string> _speeds = new List<string>();
        public const string cAuto = "Auto";
        public const string capability = "ThermostatFanMode";
        public static readonly string[] Order = new string[]{ "low","medium","high","turbo","auto" };

        public HubitatFan(SOLNOTECHubitat owner, HubitatState state) {
            this.Owner = owner;
            this.State = state;
            this.hasTransition = false;
            HubitatDevice.establish(this,owner,state);
            List<string> modes = state.getList("supportedThermostatFanModes");
            // An empty supported-mode list keeps all five names from Order. Otherwise only the
            // supported ones stay, in Order's sequence, so supporting low and high gives 1=low and
            // 2=high.
            foreach(var name in Order) if(modes.Count == 0 || modes.Contains(name)) _speeds.Add(name);
            hasSetSpeed = state.can("setThermostatFanMode");
            // Even with no speeds, the range keeps a max of 1.
            speed = new SOLNOTEC.BaseClass.SOLNOTECRange{ min = 1, max = Math.Max(1,_speeds.Count), step = 1 };
            hasDirection = state.can("setBreezeMode");
            // The hub's fanCirculate mode is offered as the single preset "Auto", which is
            // separate from the "auto" speed.
            hasPresets = modes.Contains("fanCirculate");
            presets = hasPresets ? new List<string>{cAuto} : new List<string>();
            update();
            isInitialized = true;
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

        public override string ToString() {
            return $"{ID} \"{Name}\" isOn={isOn} speed={speed.value}/{speed.max} Fan={State?.get("thermostatFanMode")} isReverse={isReverse} preset={preset} Available: {isAvailable}";
        }

        public void update() {

            onConsole?.Invoke($"{ID}.update");
            try {
                HubitatDevice.available(this, Owner, State);
                // A missing mode is treated as off.
                string mode = State.get("thermostatFanMode") ?? "off";
                isOn = mode != "off";
                state = isOn ? BaseClass.SOLNOTECMoveState.running : BaseClass.SOLNOTECMoveState.stopped;
                preset = mode == "fanCirculate" ? cAuto : string.Empty;
                int index = _speeds.IndexOf(mode);
                // Speed follows the mode's position in _speeds. An off mode with no matching entry
                // gives 0, and an on mode outside the list, such as fanCirculate, keeps the
                // previous speed.
                if(index >= 0) speed.value = index+1;
                else if(!isOn) speed.value = 0;
                string breeze = State.get("breezeMode");
                // Direction changes only when breezeMode is reported.
                if(breeze != null) isReverse = breeze == "counterclockwise";
            } catch(Exception e) {
                onException?.Invoke($"{ID}.update",e);
            }
        }

        public override void setClose() {
            onConsole?.Invoke($"{ID}.setClose");
            Owner.command(this,"setThermostatFanMode","on");
        }
        
        public override void setOpen() {
            onConsole?.Invoke($"{ID}.setOpen");
            Owner.command(this,"setThermostatFanMode","off");
        }

        public override void setFanSpeed(long value) {
            onConsole?.Invoke($"{ID}.setFanSpeed {value}");
            // Zero or less turns the fan off; with an empty speed list, any positive value just
            // turns it on.
            if(value <= 0 || _speeds.Count == 0) {
                if(value <= 0) setOpen();
                else setClose();
            } else {
                // Values above the list length are clamped: with three speeds, 5 gives index 2,
                // which is the last entry.
                int index = (int)Math.Min(value,_speeds.Count)-1;
                Owner.command(this,"setThermostatFanMode",_speeds[index]);
            }
        }

        public override void setFanDirection(bool reverse) {
            onConsole?.Invoke($"{ID}.setFanDirection {reverse}");
            if(hasDirection) Owner.command(this,"setBreezeMode",(reverse ? "counterclockwise" : "clockwise"));
        }

        public override void setFanPreset(string name) {
            onConsole?.Invoke($"{ID}.setFanPreset {name}");
            if(hasPresets && name == cAuto) Owner.command(this,"setThermostatFanMode","fanCirculate");
        }
    }
}

#endregion
