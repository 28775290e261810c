/*
 * Pairs a light: on, off, level with a transition time, raise/lower/stop, colour temperature,
 * hue/saturation and RGB colour as actions, and the light's state as properties. Levels, hue and
 * saturation are percents.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
    {
        private readonly SOLNOTECLightDevice light;

        public CPLLCSDKPairedLight(CPLLCSDKPlatform platform, SOLNOTECLightDevice light, bool testing) : base(platform, light, testing, "Light")
        {
            this.light = light;
        }

        public override void Link()
        {
            act("on", "On", _ => light.setOn());
            // "1.5" turns off over 1.5 seconds.
            act("off", "Off", v =>
            {
                // The seconds are multiplied by TTunitMs and rounded. TT must be set before setOff
                // runs.
                light.TT = (long)Math.Round(numbers(v)[0] * light.TTunitMs);
                light.setOff();
            });
            // "30,1.5" sets 30 percent over 1.5 seconds.
            act("setLevel", "Set Level", v =>
            {
                double[] n = numbers(v);
                // With a single number TT is set to 0, so a time left by an earlier off or level
                // does not carry over into this change.
                light.TT = n.Length > 1 ? (long)Math.Round(n[1] * light.TTunitMs) : 0;
                // The percent becomes a fraction, so "30" gives I = 0.3.
                light.I = n[0] / 100;
                light.setI();
            });
            // Raise, lower and stop exist only for lights with hasIntRamp.
            if (light.hasIntRamp)
            {
                act("raise", "Raise", _ => light.setIntUp());
                act("lower", "Lower", _ => light.setIntDown());
                act("stop", "Stop", _ => light.setIntStop());
            }
            if (light.isCCT) act("setColorTemperature", "Set Colour Temperature", v => { light.T = (int)numbers(v)[0]; light.setT(); });
            // A light without colour stops here, so it gets neither the hue nor the RGB action.
            // Update stops at the same point.
            if (!light.isColor) return;
            act("setHueSaturation", "Set Hue and Saturation", v =>
            {
                double[] n = numbers(v);
                light.H = n[0] / 100;
                // With only one number the saturation keeps its last value, so "50" sets H to 0.5
                // and leaves S as it was.
                if (n.Length > 1) light.S = n[1] / 100;
                light.setHSV();
            });
            act("setRGB", "Set Colour", v =>
            {
                double[] n = numbers(v);
                // Fewer than three numbers drop the whole action. Each channel is cast to int,
                // which truncates 12.7 to 12.
                if (n.Length < 3) return;
                light.R = (int)n[0];
                light.G = (int)n[1];
                light.B = (int)n[2];
                light.setRGB();
            });
        }

        public override void Update()
        {
            show("on", light.isOn);
            // The fraction is reported as a rounded percent, so I = 0.456 is shown as 46.
            show("level", (long)Math.Round(light.I * 100));
            if (light.isCCT) show("colorTemperature", (long)light.T);
            if (!light.isColor) return;
            show("hue", (long)Math.Round(light.H * 100));
            show("saturation", (long)Math.Round(light.S * 100));
        }
    }
}
