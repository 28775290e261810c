/*
 * The light family: intensity I, hue H and saturation S in 0..1 with their device scales, colour
 * temperature T in kelvin within cct, an RGB colour, a transition time TT in milliseconds and the
 * set methods a light overrides.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECLightDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECScale IScale { get; } = new SOLNOTECScale();
        public SOLNOTECScale HScale { get; } = new SOLNOTECScale();
        public SOLNOTECScale SScale { get; } = new SOLNOTECScale();
        /// <summary>Milliseconds in one unit of the transition time the host gives.</summary>
        public int TTunitMs { get; set; } = 1;
        public long TT { get; set; }
        public bool isDimmable { get; set; }
        public bool isCCT { get; set; }
        public bool isColor { get; set; }
        public bool hasIntRamp { get; set; }
        public bool hasCCTRamp { get; set; }
        public SOLNOTECRange cct { get; set; } = new SOLNOTECRange();
        public SOLNOTECLightMode Mode { get; set; }
        public string LightCategory => isColor ? "Color" : isCCT ? "Tunable" : isDimmable ? "Dimmer" : "Switch";
        public double I { get; set; }
        public double H { get; set; }
        public double S { get; set; }
        public int T { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }

        public virtual void setOn() { }
        public virtual void setOff() { }
        public virtual void setI() { }
        public virtual void setIntUp() { }
        public virtual void setIntDown() { }
        public virtual void setIntStop() { }
        public virtual void setT() { }
        public virtual void setTV() { }
        public virtual void setH() { }
        public virtual void setS() { }
        public virtual void setHSV() { }
        public virtual void setRGB() { }

        /// <summary>
        /// Sets H, S and I (the value) from R, G and B (0..255); e.g. pure red gives H 0, S 1, I 1.
        /// </summary>
        public static void RGBtoHSV(SOLNOTECLightDevice light)
        {
            double r = Math.Min(255, Math.Max(0, light.R)) / 255.0;
            double g = Math.Min(255, Math.Max(0, light.G)) / 255.0;
            double b = Math.Min(255, Math.Max(0, light.B)) / 255.0;
            double max = Math.Max(r, Math.Max(g, b));
            double delta = max - Math.Min(r, Math.Min(g, b));
            double h = 0;
            if (delta > 0)
            {
                if (max == r) h = (g - b) / delta;
                else if (max == g) h = (b - r) / delta + 2;
                else h = (r - g) / delta + 4;
                h = (h / 6 + 1) % 1;
            }
            light.H = h;
            light.S = max > 0 ? delta / max : 0;
            light.I = max;
        }
    }
}
