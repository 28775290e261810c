/*
 * Pairs a media player: the transport commands it supports as actions, its play state and track
 * as properties.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedMediaPlayer : CPLLCSDKPlatformExtension
    {
        private readonly SOLNOTECMediaPlayerDevice player;

        public CPLLCSDKPairedMediaPlayer(CPLLCSDKPlatform platform, SOLNOTECMediaPlayerDevice player, bool testing) : base(platform, player, testing, "Media Player")
        {
            this.player = player;
        }

        public override void Link()
        {
            // A player that cannot be controlled gets no actions at all. Update still reports its
            // state, track and kind.
            if (!player.canControl) return;
            if (player.hasPlay) act("play", "Play", _ => player.setPlay());
            if (player.hasPause) act("pause", "Pause", _ => player.setPause());
            if (player.hasStop) act("stop", "Stop", _ => player.setStop());
            if (player.hasNext) act("next", "Next", _ => player.setNext());
            if (player.hasPrevious) act("previous", "Previous", _ => player.setPrevious());
        }

        public override void Update()
        {
            // State and kind are sent as the text of their ToString, so the host sees the names of
            // the values.
            show("state", player.state.ToString());
            show("title", player.title);
            show("artist", player.show);
            show("album", player.album);
            show("kind", player.kind.ToString());
        }
    }
}
