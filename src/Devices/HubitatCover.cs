/*
 * Maps a hub shade or garage door onto a cover device and turns open, close, stop, position and
 * tilt requests into hub commands. The constructor picks the category first, because bGarage reads
 * it, and garage doors get no stop, position or tilt. update reads the door or windowShade
 * attribute into a move state and derives position and tilt from it. The set methods fall back to
 * plain open or close when the hub device lacks a feature.
 */
using System;
#region include hubitat

namespace SOLNOTEC.Devices {

    public class HubitatCover: SOLNOTEC.BaseClass.SOLNOTECCoverDevice, IHubitatDevice {
        SOLNOTECHubitat _owner;
        HubitatState _state;
        /// <summary>
        /// Hub capabilities that make a device a cover: a window shade, a garage door or another door.
        /// </summary>
        public const string windowShade = "WindowShade";
        public const string doorShade = "GarageDoorControl";
        public const string gate = "DoorControl";

        public HubitatCover(SOLNOTECHubitat owner, HubitatState state) {
            this.Owner = owner;
            this.State = state;
            HubitatDevice.establish(this,owner,state);
            // This must come before the has flags below, since they all consult bGarage.
            Category = state.has("garageDoor") ? SOLNOTEC.BaseClass.SOLNOTECCoverCat.garagedoor : SOLNOTEC.BaseClass.SOLNOTECCoverCat.shade;
            hasStop = !bGarage && state.can("stop");
            hasPosition = !bGarage && state.can("setPosition");
            hasTilt = !bGarage && state.can("setTiltLevel");
            hasTransition = true;
            // Hub positions run from 0 to 100, and positionScale converts between that range and
            // the device's own.
            positionScale.deviceMin = 0;
            positionScale.deviceMax = 100;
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

        bool bGarage => Category == BaseClass.SOLNOTECCoverCat.garagedoor;

        public override string ToString() {
            return $"{ID} \"{Name}\" Category={Category} State={state} Position={position} Tilt={tilt} Available: {isAvailable}";
        }

        public void update() {
            onConsole?.Invoke($"{ID}.update");
            try {
                HubitatDevice.available(this, Owner, State);
                switch(State.get(bGarage ? "door" : "windowShade")) {
                    case "open": state = BaseClass.SOLNOTECMoveState.opened; break;
                    // A partly open shade still counts as opened.
                    case "partially open": state = BaseClass.SOLNOTECMoveState.opened; break;
                    case "opening": state = BaseClass.SOLNOTECMoveState.opening; break;
                    case "closed": state = BaseClass.SOLNOTECMoveState.closed; break;
                    case "closing": state = BaseClass.SOLNOTECMoveState.closing; break;
                    default: state = BaseClass.SOLNOTECMoveState.unknown; break;
                }
                double? number = State.getDouble("position");
                // Only shades use a reported position. Otherwise a fully opened cover gives 1.0
                // and a closed one gives 0.0, and moving or unknown states keep the last position.
                if(!bGarage && number.HasValue) position = positionScale.fromDevice(number.Value);
                else if(state == BaseClass.SOLNOTECMoveState.opened) position = 1.0;
                else if(state == BaseClass.SOLNOTECMoveState.closed) position = 0.0;
                number = State.getDouble("tiltLevel");
                if(hasTilt && number.HasValue) tilt = positionScale.fromDevice(number.Value);
                // isOn marks a cover that is closed or closing.
                isOn =  state == BaseClass.SOLNOTECMoveState.closed || state == BaseClass.SOLNOTECMoveState.closing;
            } catch(Exception e) {
                // Failures go to onException and are not rethrown.
                onException?.Invoke($"{ID}.update",e);
            }
        }

        public override void setOpen() {
            onConsole?.Invoke($"{ID}.setOpen");
            Owner.command(this, "open");
        }
        
        public override void setClose() {
            onConsole?.Invoke($"{ID}.setClose");
            Owner.command(this, "close");
        }

        public override void setStop() {
            onConsole?.Invoke($"{ID}.setStop hasStop={hasStop}");
            if(hasStop) Owner.command(this, "stop");
        }

        public override void setPosition(double value) {
            onConsole?.Invoke($"{ID}.setPosition {value} hasPosition={hasPosition}");
            if(!hasPosition) {
                // Without position support the request goes to one end: 0.5 or more opens, so 0.4
                // closes.
                if(value >= 0.5) setOpen();
                else setClose();
            } else Owner.command(this, "setPosition", $"{positionScale.toDevice(value)}");
        }

        public override void setTiltPosition(double value) {
            onConsole?.Invoke($"{ID}.setTilt {value} hasTilt={hasTilt}");
            if(hasTilt) Owner.command(this, "setTiltLevel", $"{positionScale.toDevice(value)}");
        }
    }
}

#endregion
