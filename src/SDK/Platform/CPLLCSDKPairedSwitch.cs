/*
 * Pairs a switch, siren, valve or outlet: on and off as actions, the on state and its text and
 * icon as properties. With the as-lights option a plain switch is shown and driven as a light
 * through SOLNOTECRelayAsLight; keepSwitch keeps sirens and valves switches.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedSwitch : CPLLCSDKPlatformExtension
    {
        private readonly SOLNOTECRelayDevice relay;
        private readonly SOLNOTECRelayAsLight? light;
        private readonly string textOn;
        private readonly string textOff;
        private readonly string iconOn;
        private readonly string iconOff;

        public CPLLCSDKPairedSwitch(CPLLCSDKPlatform platform, SOLNOTECRelayDevice relay, bool testing, string? group, string? textOn, string? textOff, string? iconOn, string? iconOff, string? label, bool keepSwitch)
            : base(platform, relay, testing, group ?? "Switch")
        {
            this.relay = relay;
            this.textOn = textOn ?? "On";
            this.textOff = textOff ?? "Off";
            this.iconOn = iconOn ?? "iconOn";
            this.iconOff = iconOff ?? "iconOff";
            if (label != null) _name = label;
            if (keepSwitch || !platform.useAsLights) return;
            light = new SOLNOTECRelayAsLight(relay);
            UxCategory = "Light";
        }

        public override void Link()
        {
            act("on", "On", _ => { if (light != null) light.setOn(); else relay.setOn(); });
            act("off", "Off", _ => { if (light != null) light.setOff(); else relay.setOff(); });
            if (light != null) act("setLevel", "Set Level", v => { light.I = numbers(v)[0] / 100; light.setI(); });
        }

        public override void Update()
        {
            light?.sync();
            show("on", relay.isOn);
            show("state", relay.isOn ? textOn : textOff);
            show(SOLNOTECInterface.ipValueIcon, relay.isOn ? iconOn : iconOff);
            if (light != null) show("level", (long)Math.Round(light.I * 100));
        }
    }

    /// <summary>
    /// An outlet is a switch in the outlets group.
    /// </summary>
    public class CPLLCSDKPairedOutlet : CPLLCSDKPairedSwitch
    {
        public CPLLCSDKPairedOutlet(CPLLCSDKPlatform platform, SOLNOTECRelayDevice relay, bool testing)
            : base(platform, relay, testing, "Outlets", null, null, null, null, null, true)
        {
        }
    }
}
