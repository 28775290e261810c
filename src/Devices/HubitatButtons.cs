/*
 * Presents a hub button device as a list of numbered buttons and carries presses both ways. A
 * local press goes out as a hub "push" command and is remembered. The hub's later pushed report is
 * matched against it, so the control system's own press is not raised again through onPressed,
 * while presses made elsewhere are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#region include hubitat

namespace SOLNOTEC.Devices {

    public class HubitatButtons: SOLNOTEC.BaseClass.SOLNOTECListButtonsDevice, IHubitatDevice {

        SOLNOTECHubitat _owner;
        HubitatState _state;
        /// <summary>
        /// _pressTime and _pressIndex record the last press sent through setPress, and -1 means
        /// none is pending; only one press is remembered at a time.
        /// </summary>
        DateTime _pressTime = DateTime.MinValue;
        int _pressIndex = -1;

        public Action<HubitatButtons,int> onPressed;
        public const string capability = "PushableButton";

        public HubitatButtons(SOLNOTECHubitat owner, HubitatState state) {
            this.Owner = owner;
            this.State = state;
            this.usePress = true;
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

        /// <summary>
        /// A missing or zero numberOfButtons still gives one button.
        /// </summary>
        public int Count => (int)Math.Max(1,State.getDouble("numberOfButtons") ?? 1);

        public override string ToString() {
            return $"{ID} \"{Name}\" Count: {Count} Available: {isAvailable}";
        }

        public List<string> Names() {
            onConsole?.Invoke($"{ID}.Names({Count})");
            return Enumerable.Range(1,Count).Select(b => $"{b}").ToList();
        }

        public void update() {
            onConsole?.Invoke($"{ID}.update");
            HubitatDevice.available(this, Owner, State);
        }

        public void pushed(string value) {
            onConsole?.Invoke($"{ID}.pushed {value}");
            if(!int.TryParse(value,out int index)) return;
            if(index < 1) return;
            // The echo of our own press within five seconds is dropped once: setPress(2) sends
            // "3", and a pushed "3" soon after gives index-1 == 2 and clears the record.
            if(index - 1 == _pressIndex && (DateTime.UtcNow - _pressTime).TotalSeconds < 5) {
                _pressIndex = -1;
                return;
            }
            onPressed?.Invoke(this,index-1);
        }

        public override void setPress(int index, string[] values) {
            onConsole?.Invoke($"{ID}.press {index}");
            if(index < 0 || index >= Count) return;
            _pressIndex = index;
            _pressTime = DateTime.UtcNow;
            Owner.command(this,"push",$"{index+1}");
        }
    }
}

#endregion
