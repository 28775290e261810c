/*
 * Pairs a cover: open, close, stop, position and tilt (percents) as actions, as the cover
 * supports them, and its move state, position and tilt as properties. A cover not shown natively
 * is a generic extension; shades and garage doors (entries) are covers of their own category.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension
    {
        private readonly SOLNOTECCoverDevice cover;
        private readonly bool hasOpenClose;
        private readonly bool hasPosition;

        public CPLLCSDKPairedCover(CPLLCSDKPlatform platform, SOLNOTECCoverDevice cover, bool testing)
            : this(platform, cover, testing, cExtension, true, cover.hasPosition)
        {
        }

        protected CPLLCSDKPairedCover(CPLLCSDKPlatform platform, SOLNOTECCoverDevice cover, bool testing, string category, bool hasOpenClose, bool hasPosition)
            : base(platform, cover, testing, category)
        {
            this.cover = cover;
            this.hasOpenClose = hasOpenClose;
            this.hasPosition = hasPosition;
        }

        public override void Link()
        {
            if (hasOpenClose)
            {
                act("open", "Open", _ => cover.setOpen());
                act("close", "Close", _ => cover.setClose());
            }
            if (cover.hasStop) act("stop", "Stop", _ => cover.setStop());
            if (hasPosition) act("setPosition", "Set Position", v => cover.setPosition(numbers(v)[0] / 100));
            if (cover.hasTilt) act("setTilt", "Set Tilt", v => cover.setTiltPosition(numbers(v)[0] / 100));
        }

        public override void Update()
        {
            show("state", cover.state.ToString());
            show("position", (long)Math.Round(cover.position * 100));
            if (cover.hasTilt) show("tilt", (long)Math.Round(cover.tilt * 100));
        }
    }

    public class CPLLCSDKPairedShade : CPLLCSDKPairedCover
    {
        public CPLLCSDKPairedShade(CPLLCSDKPlatform platform, SOLNOTECCoverDevice cover, bool testing, bool hasOpenClose, bool hasPosition)
            : base(platform, cover, testing, "Shade", hasOpenClose, hasPosition)
        {
        }
    }

    /// <summary>
    /// A garage door, opened and closed as an entry.
    /// </summary>
    public class CPLLCSDKPairedEntry : CPLLCSDKPairedCover
    {
        public CPLLCSDKPairedEntry(CPLLCSDKPlatform platform, SOLNOTECCoverDevice cover, bool testing)
            : base(platform, cover, testing, "Entry", true, false)
        {
        }
    }
}
