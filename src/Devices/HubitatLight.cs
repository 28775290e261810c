/*
 * Presents a hub switch or bulb as a light device. It covers on/off, dimming with an optional
 * transition time, level ramping, colour temperature and hue/saturation colour, and its abilities
 * come from the attributes the hub device reports at construction. update turns the switch, level
 * and colour attributes into I, H, S and T, remembering the last non-zero level in
 * lastOnIntensity. The set methods convert back through the 0..100 scales and send setLevel,
 * setColorTemperature or setColor, with colour commands reusing lastOnIntensity so that a hue
 * change keeps the brightness.
 */
using System;
using System.Globalization;
#region include hubitat

namespace SOLNOTEC.Devices {
    public class HubitatLight: SOLNOTEC.BaseClass.SOLNOTECLightDevice, IHubitatDevice {
        SOLNOTECHubitat _owner;
        HubitatState _state;
        double lastOnIntensity = 1.0;
        public const int defaultWarm = 2000;
        public const int defaultCool = 6500;
        public const string dimmable = "SwitchLevel";
        public const string primaryCapability = "Light";

        public HubitatLight(SOLNOTECHubitat owner, HubitatState state) {
            this.Owner = owner;
            this.State = state;
            HubitatDevice.establish(this,owner,state);
            IScale.deviceMin = 0;
            IScale.deviceMax = 100;
            HScale.deviceMin = 0;
            HScale.deviceMax = 100;
            SScale.deviceMin = 0;
            SScale.deviceMax = 100;
            TTunitMs = 1000;
            isDimmable = state.has("level");
            isCCT = state.has("colorTemperature");
            isColor = state.has("hue");
            hasIntRamp = isDimmable && state.can("startLevelChange") && state.can("stopLevelChange");
            hasCCTRamp = false;
            // commandT keeps T within 2000..6500.
            cct = new SOLNOTEC.BaseClass.SOLNOTECRange{ min = defaultWarm, max = defaultCool };
            if(!isColor) Mode = BaseClass.SOLNOTECLightMode.cct;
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
            return $"{ID} \"{Name}\" Con={LightCategory} isOn={isOn} I={I} H={H} S={S} T={T} Mode={Mode} Available: {isAvailable}";
        }

        public void update() {
            onConsole?.Invoke($"{ID}.update");
            try {
                HubitatDevice.available(this, Owner, State);
                isOn = State.get("switch") == "on";
                double? number = State.getDouble("level");
                // A level of 0 or no level keeps the remembered brightness, and a non-dimmable
                // light that is on counts as full.
                if(number.HasValue && number.Value > 0) lastOnIntensity = IScale.fromDevice(number.Value);
                else if(isOn && !isDimmable) lastOnIntensity = 1.0;
                I =  isOn ? lastOnIntensity : 0;
                double? t = State.getDouble("colorTemperature");
                double? h = State.getDouble("hue");
                double? s = State.getDouble("saturation");
                string mode = State.get("colorMode");
                // Colour readings are used when the hub does not report CT mode and either the
                // bulb has no colour temperature or it reports RGB mode; otherwise T comes from
                // colorTemperature.
                bool toHSV = mode != "CT" && (!isCCT || mode == "RGB");
                if(isColor && toHSV && h.HasValue && s.HasValue) {
                    H = HScale.fromDevice(h.Value);
                    S = SScale.fromDevice(s.Value);
                } else if(isCCT && t.HasValue) T = (int)Math.Round(t.Value);
            } catch(Exception e) {
                onException?.Invoke($"{ID}.update",e);
            }
        }

        string commandI(double intensity) {
            onConsole?.Invoke($"{ID}.commandI {intensity} TT={TT}");
            // The level is clamped to 0..100. When TT is positive, it is divided by 1000, rounded
            // to one decimal and formatted in invariant culture, so TT 1500 appends ",1.5" with a
            // dot as the separator.
            long level = Math.Min(100,Math.Max(0,IScale.toDevice(intensity)));
            if(TT <= 0) return $"{level}";
            return $"{level},{Math.Round(TT/1000.0,1).ToString(CultureInfo.InvariantCulture)}";
        }

        public override void setOn() {
            onConsole?.Invoke($"{ID}.setOn");
            Owner.command(this,"on");
        }
        
        public override void setOff() {
            onConsole?.Invoke($"{ID}.setOff");
            // When a transition time is set, off is sent as setLevel 0 so that the transition
            // applies.
            if(isDimmable && TT > 0) Owner.command(this,"setLevel",commandI(0));
            else Owner.command(this,"off");
        }

        public override void setI() {
            onConsole?.Invoke($"{ID}.setI {I}");
            // Zero intensity turns the light off, and a non-dimmable light only turns on.
            if(I <= 0) setOff();
            else if(!isDimmable) setOn();
            else Owner.command(this,"setLevel",commandI(I));
        }

        public override void setIntUp() {
            onConsole?.Invoke($"{ID}.setIntUp");
            if(hasIntRamp) Owner.command(this,"startLevelChange","up");
        }

        public override void setIntDown() {
            onConsole?.Invoke($"{ID}.setIntDown");
            if(hasIntRamp) Owner.command(this,"startLevelChange","down");
        }

        public override void setIntStop() {
            onConsole?.Invoke($"{ID}.setIntStop");
            if(hasIntRamp) Owner.command(this,"stopLevelChange");
        }

        public override void setT() {
            onConsole?.Invoke($"{ID}.setT {T}");
            if(isCCT) Owner.command(this,"setColorTemperature",$"{commandT()}");
        }

        public override void setTV() {
            onConsole?.Invoke($"{ID}.setTV {T} {I}");
            if(!isCCT) setI();
            else if(I <= 0) setOff();
            else Owner.command(this,"setColorTemperature",$"{commandT()},{IScale.toDevice(I)}");
        }

        public override void setH() {
            onConsole?.Invoke($"{ID}.setH");
            commandHSV(false);
        }

        public override void setS() {
            onConsole?.Invoke($"{ID}.setS");
            commandHSV(false);
        }

        public override void setHSV() {
            onConsole?.Invoke($"{ID}.setHSV");
            commandHSV(true);
        }

        public override void setRGB() {
            onConsole?.Invoke($"{ID}.setRGB {R} {G} {B}");
            if(!isColor) return;
            // RGBtoHSV is run on this light before the colour is sent with brightness.
            SOLNOTEC.BaseClass.SOLNOTECLightDevice.RGBtoHSV(this);
            commandHSV(true);
        }

        void commandHSV(bool bBright) {
            onConsole?.Invoke($"{ID}.commandHSV {H} {S} {I} {bBright}");
            if(!isColor) return;
            // Only setHSV and setRGB pass bBright. Hue or saturation changes on their own, or a
            // zero I, reuse lastOnIntensity.
            double aI = bBright && I > 0 ? I : lastOnIntensity;
            // H and S are multiplied by 100 and rounded, so H 0.25 and S 1.0 give "25,100,"
            // followed by the device level.
            string color = $"{(int)Math.Round(H*100)},{(int)Math.Round(S*100)},{IScale.toDevice(aI)}";
            Owner.command(this, "setColor", color);
        }

        int commandT() {
            // Clamps T to the cct range, so 1800 is sent as 2000 and 7000 as 6500.
            return (int)Math.Min(Math.Max(T,cct.min),cct.max);
        }
    }
}

#endregion
