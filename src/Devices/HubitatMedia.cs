/*
 * Presents one hub media device as a transport-only media player. The constructor registers the
 * device with the hub. It then enables each transport button only when the hub state allows that
 * command, and it runs update() once before marking the device initialized. update() reads the
 * play state and the track fields from the shared HubitatState into the player properties. The set
 * methods only send a command to the owner. The player's display changes when a later hub push
 * leads to update() being called again.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Constants;
using Newtonsoft.Json.Linq;
using static SOLNOTEC.Console;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Crestron media-player facade for one Hubitat media device.
    /// Transport only: state + play/pause/stop/next/previous; no volume,
    /// mute or source management.
    ///
    /// Track fields are read from the 'trackData' attribute (an embedded
    /// json{...} string), falling back to the flat top-level title when
    /// that attribute is absent or unparsable.
    /// </summary>
    public class HubitatMedia :
        SOLNOTECMediaPlayerDevice,
        IHubitatDevice
    {
        private SOLNOTECHubitat _owner;

        public string DeviceId
        {
            get { return ID; }
        }

        public SOLNOTECHubitat Owner
        {
            get { return _owner; }
            private set { _owner = value; }
        }

        private HubitatState _state;

        public HubitatState State
        {
            get { return _state; }
            private set { _state = value; }
        }

        public SOLNOTECBaseDevice Device
        {
            get { return this; }
        }

        public HubitatMedia(
            SOLNOTECHubitat owner,
            HubitatState state
        )
        {
            Owner = owner;
            State = state;
            HubitatDevice.establish(this, owner, state);
            canControl = true;
            // Each flag is set from state.can() for the exact command name that the matching
            // setter below sends, so a button is only offered for commands the hub state lists.
            hasPlay = state.can("play");
            hasPause = state.can("pause");
            hasStop = state.can("stop");
            hasNext = state.can("nextTrack");
            hasPrevious = state.can("previousTrack");
            update();
            isInitialized = true;
        }

        /// <summary>
        /// True for a state that is a media player. Pure.
        /// </summary>
        public static bool isMedia(HubitatState state)
        {
            // A device counts as a media player if it reports either a mediaState attribute or a
            // pause entry.
            return state.has("mediaState") || state.has("pause");
        }

        public void update()
        {
            onConsole?.Invoke("HubitatMedia update " + ID);
            try
            {
                HubitatDevice.available(this, Owner, State);
                lastSeen = State.Date;
                // The mediaState attribute is preferred, then status. With neither present the
                // device reads as stopped, and lowercasing makes the prefix tests below
                // case-insensitive.
                string ms = (State.get("mediaState") ??
                    State.get("status") ?? "stopped").ToLowerInvariant();
                // Prefix matching lets variants map together: "Playing" becomes "playing" and so
                // the playing state. Any value not starting with play, pause or buff falls to
                // stopped.
                if (ms.StartsWith("play"))
                    state = SOLNOTECMediaPlayerState.playing;
                else if (ms.StartsWith("pause"))
                    state = SOLNOTECMediaPlayerState.paused;
                else if (ms.StartsWith("buff"))
                    state = SOLNOTECMediaPlayerState.buffering;
                else
                    state = SOLNOTECMediaPlayerState.stopped;
                // Track data nests inside the json{...} 'trackData'
                // attribute; the flat top-level title is the fallback.
                string title = State.get("title") ?? String.Empty,
                    show = String.Empty,
                    album = String.Empty,
                    td = State.get("trackData");
                // Only a value that begins with a brace after leading whitespace is parsed. Any
                // other non-empty text is ignored and the flat title stays in use.
                if (!String.IsNullOrEmpty(td)
                    && td.TrimStart().StartsWith("{"))
                {
                    try
                    {
                        // If the parse or a field read throws, the catch swallows it. The title
                        // keeps the value already assigned, and show and album keep whatever was
                        // set before the throw.
                        JObject t = JObject.Parse(td);
                        // A missing name key keeps the flat title. A missing artist or album key
                        // gives an empty string.
                        title = t["name"]?.ToString() ?? title;
                        show = t["artist"]?.ToString() ?? String.Empty;
                        album = t["album"]?.ToString() ?? String.Empty;
                    }
                    catch (Exception)
                    {
                    }
                }
                // While stopped, title, show and album are all blanked, so no stale track stays on
                // display after playback ends.
                this.title = state ==
                    SOLNOTECMediaPlayerState.stopped
                    ? String.Empty : title;
                this.show = state ==
                    SOLNOTECMediaPlayerState.stopped
                    ? String.Empty : show;
                this.album = state ==
                    SOLNOTECMediaPlayerState.stopped
                    ? String.Empty : album;
                // Kind is none when stopped. Otherwise it is audio if a title is known and unknown
                // if not; for example, a paused device with no title gives unknown.
                kind = state ==
                    SOLNOTECMediaPlayerState.stopped
                    ? SOLNOTECMediaKind.none
                    : (title != String.Empty
                        ? SOLNOTECMediaKind.audio
                        : SOLNOTECMediaKind.unknown);
            }
            catch (Exception ex)
            {
                onException?.Invoke("HubitatMedia update " + ID, ex);
            }
        }

        public override void setPlay()
        {
            onConsole?.Invoke("HubitatMedia play " + ID);
            // Sending the command does not change state here. The displayed state follows only
            // when the hub reports back and update() runs.
            Owner.command(this, "play");
        }

        public override void setPause()
        {
            onConsole?.Invoke("HubitatMedia pause " + ID);
            Owner.command(this, "pause");
        }

        public override void setStop()
        {
            onConsole?.Invoke("HubitatMedia stop " + ID);
            Owner.command(this, "stop");
        }

        public override void setNext()
        {
            onConsole?.Invoke("HubitatMedia next " + ID);
            Owner.command(this, "nextTrack");
        }

        public override void setPrevious()
        {
            onConsole?.Invoke("HubitatMedia previous " + ID);
            Owner.command(this, "previousTrack");
        }
    }
}
