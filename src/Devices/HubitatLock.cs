/*
 * Presents a hub lock as a lock device. It reads the lock attribute into isOn and a move state and
 * sends lock or unlock, with close and open acting as aliases for lock and unlock.
 */
using System;
#region include hubitat

namespace SOLNOTEC.Devices {
    public class HubitatLock: SOLNOTEC.BaseClass.SOLNOTECLockDevice, IHubitatDevice {
        SOLNOTECHubitat _owner;
        HubitatState _state;

        public HubitatLock(SOLNOTECHubitat owner, HubitatState state) {
            this.Owner = owner;
            this.State = state;
            this.hasTransition = false;
            HubitatDevice.establish(this,owner,state);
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
            return $"{ID} \"{Name}\" isOn={isOn} Available: {isAvailable}";
        }

        public void update() {

            onConsole?.Invoke($"{ID}.update");
            try {
                HubitatDevice.available(this, Owner, State);
                // A missing attribute becomes empty, so StartsWith is never called on null.
                string value = State.get("lock") ?? string.Empty;
                if(value == "locked") {
                    isOn = true; // closed
                    state = BaseClass.SOLNOTECMoveState.closed;
                } else if(value.StartsWith("unlock")) {
                    isOn = false; // open
                    state = BaseClass.SOLNOTECMoveState.opened;
                }
            } catch(Exception e) {
                onException?.Invoke($"{ID}.update",e);
            }
        }

        public override void setLock() {
            onConsole?.Invoke($"{ID}.setLock");
            Owner.command(this, "lock");
        }
        
        public override void setUnlock() {
            onConsole?.Invoke($"{ID}.setUnlock");
            Owner.command(this, "unlock");
        }

        public override void setClose() {
            // Closing means locking, which matches isOn being true for a locked door.
            setLock();
        }

        public override void setOpen() {
            setUnlock();
        }
    }
}

#endregion
