/*
 * Presents the hub's location modes as a list of buttons with a current entry. take() loads the
 * (id, name) pairs from a JSON array and picks the active mode. Names() and updateCurrent() turn
 * the current name into a list index. setPress() sends a mode id to the owner and records the
 * chosen name with a timestamp. changed() receives mode names from any feed and uses that record
 * to tell the echo of a local press from a change made on the hub. The mode list is guarded by
 * locking the list object, and the pending record by pendingLock. The two locks are never held at
 * the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Constants;
using Newtonsoft.Json.Linq;
using static SOLNOTEC.Console;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Crestron list-buttons facade over the Hubitat hub's location modes:
    /// a list of the mode names plus the current mode. A press sets the
    /// mode by its id; changes arrive through changed().
    ///
    /// Echo guard: a press records the chosen mode name (pending) so the
    /// following changed() for that same name within 5 seconds does not
    /// fire onPressed a second time, while a hub-initiated change still
    /// fires it.
    /// </summary>
    public class HubitatModes :
        SOLNOTECListButtonsDevice,
        IHubitatDevice
    {
        public const string cId = "modes";

        /// <summary>
        /// Called with the list index of the new mode when a known mode arrives through changed(),
        /// except for the one echo that follows a local press.
        /// </summary>
        public System.Action<HubitatModes, int> onPressed;

        // mode name the echo of a local press will confirm
        private string pending = null;
        /// <summary>
        /// Time of the last press in UTC, compared against the 5-second echo window in changed().
        /// </summary>
        private DateTime pendedAt = DateTime.MinValue;

        public string DeviceId
        {
            get { return ID; }
        }

        public SOLNOTECHubitat Owner
        {
            get;
            private set;
        }

        public HubitatState State
        {
            get;
            private set;
        }

        public SOLNOTECBaseDevice Device
        {
            get { return this; }
        }

        /// <summary>
        /// ordered (id, name) pairs of the modes; guarded by locking the
        /// list itself.
        /// </summary>
        private List<KeyValuePair<String, String>> modes =
            new List<KeyValuePair<String, String>>();
        /// <summary>
        /// Guards pending and pendedAt only. The mode list uses its own lock.
        /// </summary>
        private readonly Object pendingLock = new Object();

        public override String ToString()
        {
            lock (modes)
            {
                // The summary lists mode ids, not names, followed by the current mode name and
                // availability.
                return String.Format("HubitatModes({0}, current={1}, {2})",
                    string.Join(",", modes.Select(p => p.Key)),
                    Current, isAvailable);
            }
        }

        /// <summary>
        /// Current mode NAME; set from take() and changed(), never on
        /// press.
        /// </summary>
        public String Current
        {
            get;
            private set;
        } = String.Empty;

        public HubitatModes(SOLNOTECHubitat owner)
        {
            Owner = owner;
            // synthesize a description for HubitatDevice.establish
            State = HubitatState.parse(new JObject
            {
                ["id"] = cId,
                ["name"] = "Hubitat Modes",
                ["chevronButtons"] = "StateLeftRight",
            });
            usePress = true;
            hasCurrent = true;
            HubitatDevice.establish(this, owner, State);
            update();
            isInitialized = true;
        }

        /// <summary>
        /// Replaces modes with the entries of the JSON array, each
        /// {"id", "name", "active"}; an entry whose "active" is boolean
        /// true becomes the current mode. Returns false when list is null,
        /// otherwise whether the ids changed.
        /// </summary>
        public Boolean take(JArray list)
        {
            onConsole?.Invoke(String.Format(
                "HubitatModes take count={0}",
                list?.Count));
            if (list == null)
                return false;
            List<KeyValuePair<String, String>> took =
                new List<KeyValuePair<String, String>>();
            // currentName starts at the current mode. If no entry is marked active, Current keeps
            // its previous value.
            String currentName = Current;
            foreach (JToken m in list)
            {
                String id = m["id"]?.ToString() ?? String.Empty;
                String name = m["name"]?.ToString() ?? String.Empty;
                // Entries missing an id or a name are dropped, so list indexes count only complete
                // entries.
                if (id == String.Empty || name == String.Empty)
                    continue;
                took.Add(new KeyValuePair<String, String>(id, name));
                JToken active = m["active"];
                // Only a JSON boolean true marks the active mode; for example, a string "true"
                // does not.
                if (active != null && active.Type == JTokenType.Boolean
                    && (bool)active)
                    currentName = name;
            }
            Boolean changed;
            lock (modes)
            {
                // Only the id sequences are compared, so renaming a mode returns false. For
                // example, ids [1,2] replaced by [1,2,3], or by [2,1], returns true.
                changed = !took.Select(p => p.Key).SequenceEqual(modes.Select(p => p.Key));
                // The whole list reference is swapped under the lock. Names() and ToString()
                // therefore see either the old list or the new one, never a partial one.
                modes = took;
            }
            Current = currentName;
            updateCurrent();
            return changed;
        }

        private void updateCurrent()
        {
            onConsole?.Invoke("HubitatModes update current=" + Current);
            // IndexOf gives -1 when the current name is not in the list, for example before take()
            // has loaded any modes.
            current = Names().IndexOf(Current ?? String.Empty);
        }

        public void update()
        {
            onConsole?.Invoke("HubitatModes update online");
            isAvailable = Owner.isOnline;
        }

        /// <summary>
        /// Mode names in list order.
        /// </summary>
        public List<String> Names()
        {
            onConsole?.Invoke("HubitatModes Names");
            lock (modes)
            {
                return modes.Select(p => p.Value).ToList();
            }
        }

        /// <summary>
        /// A location-mode name from any feed: sets Current and, for a
        /// known name, fires onPressed unless it is the echo of a local
        /// press.
        /// </summary>
        public void changed(String name)
        {
            onConsole?.Invoke("HubitatModes changed " + name);
            if (String.IsNullOrEmpty(name))
                return;
            // Current is set even for a name not in the list. updateCurrent() then shows no
            // selection (index -1), and onPressed is not fired.
            Current = name;
            int index = Names().IndexOf(name);
            if (index < 0)
            {
                updateCurrent();
                return;
            }
            Boolean dup;
            lock (pendingLock)
            {
                // A change counts as the echo only if it has the pressed name and arrives within 5
                // seconds. For example, a press of "Night" followed by changed("Night") 2 seconds
                // later is swallowed, but a reply after 6 seconds fires onPressed.
                dup = name == pending &&
                    (DateTime.UtcNow - pendedAt).TotalSeconds < 5;
                if (dup)
                    pending = null;
            }
            if (!dup)
                onPressed?.Invoke(this, index);
            updateCurrent();
        }

        public override void setPress(int index, string[] values)
        {
            onConsole?.Invoke(String.Format("HubitatModes setPress index={0}",
                index));
            KeyValuePair<String, String> value;
            lock (modes)
            {
                // An out-of-range index is ignored before anything is recorded or sent.
                if (index < 0 ||
                    index >= modes.Count)
                    return;
                value = modes[index];
            }
            lock (pendingLock)
            {
                // The name is recorded before the command goes out, so an echo that arrives
                // quickly is still recognized as the reply to this press.
                pending = value.Value;
                pendedAt = DateTime.UtcNow;
            }
            Owner.setMode(value.Key);
        }
    }
}
