/*
 * Pairs a fan: on, off, speed, direction and preset as actions, as the fan supports them, and its
 * state as properties.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedFan : CPLLCSDKPlatformExtension
    {
        private readonly SOLNOTECFanDevice fan;

        public CPLLCSDKPairedFan(CPLLCSDKPlatform platform, SOLNOTECFanDevice fan, bool testing)
            : base(platform, fan, testing, platform.useNativeFans ? "Fan" : cExtension)
        {
            this.fan = fan;
        }

        public override void Link()
        {
            // A fan runs while closed.
            act("on", "On", _ => fan.setClose());
            act("off", "Off", _ => fan.setOpen());
            if (fan.hasSetSpeed) act("setSpeed", "Set Speed", v => fan.setFanSpeed((long)numbers(v)[0]));
            if (fan.hasDirection) act("setDirection", "Set Direction (forward or reverse)", v => fan.setFanDirection(v == "reverse"));
            if (fan.hasPresets) act("setPreset", "Set Preset", v => fan.setFanPreset(v));
        }

        public override void Update()
        {
            show("on", fan.isOn);
            show("speed", (long)fan.speed.value);
            show("maxSpeed", (long)fan.speed.max);
            if (fan.hasDirection) show("direction", fan.isReverse ? "reverse" : "forward");
            if (fan.hasPresets) show("preset", fan.preset);
        }
    }
}
