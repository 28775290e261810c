/*
 * Mirrors one hub's devices, modes and security monitor as platform devices over HTTP and a web
 * socket. Link clears everything, checks the address, app id and token, builds two HTTP clients
 * and two worker queues, then polls all states. If the hub does not answer and the caller asked to
 * wait, the poll is retried on a doubling timer. A good poll fills the tables through apply and
 * opens the event socket. Socket messages pass through the receive queue to workRx, and device
 * commands pass through the command queue to workCmd. An empty receive entry makes the worker
 * reread all states.
 */
namespace SOLNOTEC.Devices
{

    using System;
    using System.Linq;
    using System.Threading;
    using System.Collections.Generic;

    using Newtonsoft.Json.Linq;

    using SOLNOTEC.Support;
    using SOLNOTEC.BaseClass;

    /// <summary>
    /// Holds the link state for one hub. isOnline follows the event socket, not the last poll, so
    /// it drops as soon as the socket closes.
    /// </summary>
    public class SOLNOTECHubitat : SOLNOTECBaseActions
    {
        /// <summary>
        /// Initial delay (seconds) before the driver polls the Hubitat Maker API again when the first poll failed.
        /// The delay doubles on each retry up to <see cref="retryMaximum"/>.
        /// </summary>
        public const int retrySeconds = 60;

        /// <summary>
        /// Maximum delay (seconds) between two consecutive poll retries while the Hubitat Maker API is unreachable.
        /// </summary>
        public const int retryMaximum = 300;

        /// <summary>
        /// Delay (seconds) before reopening the event socket after it closed.
        /// </summary>
        public const int reopenSeconds = 10;

        /// <summary>
        /// Seconds of silence on the event socket after which the link is considered gone.
        /// </summary>
        public const int silentSeconds = 90;

        /// <summary>
        /// Timeout (seconds) of the login check.
        /// </summary>
        public const int checkSeconds = 5;

        /// <summary>
        /// Raised when the hub does not know the requested Maker API app.
        /// </summary>
        public Action onNotFound;
        /// <summary>
        /// Client for polling and for the command worker, opened with a 15 second timeout.
        /// </summary>
        private SOLNOTECHttp http;
        /// <summary>
        /// Separate client used only by the receive worker, opened with a reopenSeconds timeout, so
        /// the two worker threads never share a client.
        /// </summary>
        private SOLNOTECHttp httpEvents;
        private CPLLCWS ws;
        private PCQueue<string> rxQueue;
        private PCQueue<HubitatCommand> cmdQueue;
        private SOLNOTECTimer retryTimer;
        private SOLNOTECTimer reopenTimer;
        private SOLNOTECTimer checkTimer;
        /// <summary>
        /// Set once by Dispose. Timers, workers and socket callbacks check it so they stop doing
        /// work during teardown.
        /// </summary>
        private volatile bool dispose = false;
        /// <summary>
        /// Becomes true after the first good poll and stops further retry polls; unlink clears it.
        /// </summary>
        private volatile bool linked = false;
        /// <summary>
        /// True while the event socket is believed open; backs isOnline. pollStates and verifyLink
        /// set it, socketClosed and unlink clear it.
        /// </summary>
        private volatile bool opened = false;
        private readonly object linkLock = new object();
        private readonly object wsLock = new object();
        /// <summary>
        /// Ids already announced through onAdd, including Measure child IDs. It decides between
        /// onAdd and onUpdate. unlink does not clear it, so devices that survive a relink are
        /// updated rather than added again.
        /// </summary>
        private readonly HashSet<string> registered = new HashSet<string>();
        /// <summary>
        /// Current retry delay. Link resets it and retryPoll doubles it, giving 60, 120, 240, 300,
        /// 300 seconds.
        /// </summary>
        private int retry = retrySeconds;
        public string AppId { get; private set; } = string.Empty;
        public string Token { get; private set; } = string.Empty;
        public string Name { get; private set; } = string.Empty;
        public override bool isOnline => opened;
        public Dictionary<string, IHubitatDevice> Devices { get; private set; } = new Dictionary<string, IHubitatDevice>();
        public HubitatModes Modes { get; private set; } = null;
        public HubitatSafetyMonitor Hsm { get; private set; } = null;
        /// <summary>
        /// Measure children keyed by their parent's device id.
        /// </summary>
        private readonly Dictionary<string, HubitatMeasure> measures = new Dictionary<string, HubitatMeasure>();
        private readonly object modesLock = new object();
        private readonly object hsmLock = new object();
        public SOLNOTECHubitat()
        {
        }

        public override string ToString()
        {
            // Doubled braces are literal braces in string.Format, so the text reads like a JSON
            // object for console traces.
            return string.Format("{{ \"address\": {{{0}}}, \"name\": \"{1}\", \"model\": \"{2}\", \"firmware\": \"{3}\", \"appId\": \"{4}\", \"devices\": {5}, \"online\": {6} }}", Address, Name, Model, FirmwareVersion, AppId, Devices.Count, isOnline);
        }
        public override void Dispose()
        {
            onConsole?.Invoke("SOLNOTECHubitat.Dispose()");
            try
            {
                // Set before unlink so any timer or worker firing during teardown returns early.
                dispose = true;
                unlink();
                base.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.Dispose()", e);
            }
        }

        /// <summary>
        /// Tears down a link while keeping the device tables and registered ids.
        /// </summary>
        private void unlink()
        {
            onConsole?.Invoke("SOLNOTECHubitat.unlink()");
            CPLLCWS c;
            // The socket is taken under wsLock so openEvents cannot store a socket that this
            // teardown then misses.
            lock (wsLock)
            {
                c = ws;
                ws = null;
            }
            SOLNOTECTimer r = retryTimer;
            SOLNOTECTimer t = reopenTimer;
            SOLNOTECTimer x = checkTimer;
            PCQueue<string> y = rxQueue;
            PCQueue<HubitatCommand> z = cmdQueue;
            SOLNOTECHttp o = http;
            SOLNOTECHttp v = httpEvents;
            // Fields are nulled before anything is disposed, so callbacks running meanwhile see no
            // queue or timer and stop queueing work.
            retryTimer = null;
            reopenTimer = null;
            checkTimer = null;
            rxQueue = null;
            cmdQueue = null;
            http = null;
            httpEvents = null;
            opened = linked = false;
            r?.Dispose();
            t?.Dispose();
            x?.Dispose();
            c?.Dispose();
            y?.Stop(false);
            z?.Stop(false);
            o?.Dispose();
            v?.Dispose();
        }

        /// <summary>
        /// Passes the console callback to the live socket, both clients and every device, including
        /// Measure children, Modes and Hsm. Devices created later get it in apply.
        /// </summary>
        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke($"SOLNOTECHubitat.setConsole({console != null})");
            CPLLCWS c = ws;
            if (c != null) c.onConsole = console;
            SOLNOTECHttp h = http;
            if (h != null) h.onConsole = console;
            SOLNOTECHttp e = httpEvents;
            if (e != null) e.onConsole = console;
            foreach (IHubitatDevice device in devicesSnapshot()) device.Device.onConsole = console;
        }

        /// <summary>
        /// Builds the AppId authenticated URI of the Hubitat Maker API.
        /// </summary>
        private string uri(string path)
        {
            onConsole?.Invoke("SOLNOTECHubitat.uri() " + path);
            // Adds the app path and access token, using & when the path already has a query. With
            // AppId 7 and Token abc, "GetStates" becomes "/apps/api/7/GetStates?access_token=abc".
            return $"/apps/api/{AppId}/{path}" + (path.Contains("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString(Token);
        }

        /// <summary>
        /// Creates the HTTP client that talks to a Hubitat Maker API on the given address.
        /// </summary>
        private SOLNOTECHttp openHttp(string host, int timeout)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.openHttp({host},{timeout})");
            SOLNOTECHttp c = new SOLNOTECHttp(false, true) { onConsole = onConsole, onException = onException };
            c.Link($"http://{host}/", timeout, "application/json");
            return c;
        }
        /// <summary>
        /// Probes the Hubitat Maker API on the given address for approval.
        /// True when the address answers and approves the token, false when it answers but refuses the token, and null when
        /// it does not answer at all.
        /// </summary>
        public bool? checkLogin(string host, string appId, string token)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.checkLogin({host},{appId})");
            try
            {
                host = (host ?? string.Empty).Trim();
                // Blank input is refused without contacting the hub.
                if (host == string.Empty || string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(token)) return false;
                using (SOLNOTECHttp c = openHttp(host, checkSeconds))
                {
                    // Any success status on this request counts as approval of the token.
                    c.getString("/apps/api/" + Uri.EscapeDataString(appId) + "/Login?access_token=" + Uri.EscapeDataString(token), 1);
                    if (!c.Answered) return null;
                    if (c.Succeeded) return true;
                    // 401, 403 and 404 mean the hub refused the app or token. Any other status,
                    // such as 500, returns null, the same as no answer.
                    if (c.Status == 401 || c.Status == 403 || c.Status == 404) return false;
                    return null;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.checkLogin()", e);
            }
            return null;
        }

        /// <summary>
        /// Returns true once linked, or when no answer came and a retry is pending. Returns false
        /// on blank input, refusal, disposal or an exception. Each blank field raises its own
        /// callback.
        /// </summary>
        public bool Link(string host, string appId, string token, bool waitForServer = false)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.Link({host},{appId},{waitForServer})");
            try
            {
                lock (linkLock)
                {
                    if (dispose) return false;
                    // The old link is torn down before the settings change, so its workers and
                    // socket stop using the old address.
                    unlink();
                    Address = (host ?? string.Empty).Trim();
                    AppId = (appId ?? string.Empty).Trim();
                    Token = (token ?? string.Empty).Trim();
                    retry = retrySeconds;
                    if (Address == string.Empty)
                    {
                        onInvalidIP?.Invoke();
                        return false;
                    }
                    if (AppId == string.Empty)
                    {
                        onNotFound?.Invoke();
                        return false;
                    }
                    if (Token == string.Empty)
                    {
                        onInvalidToken?.Invoke();
                        return false;
                    }
                    SOLNOTECHttp h = openHttp(Address, 15);
                    SOLNOTECHttp e = openHttp(Address, reopenSeconds);
                    PCQueue<HubitatCommand> q = new PCQueue<HubitatCommand>("hubitaCmdWorker", ThreadPriority.Normal, 100);
                    PCQueue<string> r = new PCQueue<string>("hubitaRxWorker", ThreadPriority.Normal, 500);
                    // The lambdas capture h and e, so each worker keeps its own client even after
                    // a later unlink nulls the fields.
                    q.onDequeued = cmd => workCmd(cmd, h);
                    r.onDequeued = dat => workRx(dat, e);
                    http = h;
                    httpEvents = e;
                    cmdQueue = q;
                    rxQueue = r;
                    // Known devices start unavailable. A hub that never answers therefore leaves
                    // them shown as unavailable.
                    foreach (IHubitatDevice dev in devicesSnapshot()) markUnavailable(dev);
                    bool? ok = pollStates();
                    if (ok == true) return true;
                    if (ok == false) return false;
                    // With no answer and no permission to wait, the failure is reported as a bad
                    // address.
                    if (!waitForServer)
                    {
                        onInvalidIP?.Invoke();
                        return false;
                    }
                    onError?.Invoke($"link error, {Address} is not yet ready, retrying");
                    // Returns true because a retry poll is now scheduled.
                    retryPoll();
                    return true;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.Link()", e);
            }
            return false;
        }

        /// <summary>
        /// Reads GetStates from the hub and rebuilds every Hubitat device from it.
        /// </summary>
        private bool? pollStates()
        {
            onConsole?.Invoke("SOLNOTECHubitat.pollStates() " + Address);
            SOLNOTECHttp c = http;
            if (c == null || dispose) return false;
            string body = c.getString(uri("GetStates"), 1);
            if (!c.Answered) return null;
            if (c.Status == 401 || c.Status == 403) { onInvalidToken?.Invoke(); return false; }
            if (c.Status == 404) { onNotFound?.Invoke(); return false; }
            if (!c.Succeeded)
            {
                onError?.Invoke($"link error, invalid answer: {c.Status}");
                // Other statuses below 500, such as 400, end the attempt; server errors are
                // treated as a hub that is not ready.
                if (c.Status < 500) return false;
                return null;
            }
            List<HubitatState> states = parseStates(body);
            if (states == null) return null;
            queryInfo(c);
            JArray modes = queryModes(c);
            string events = queryEvents(c);
            // The flags are set before apply and the socket opens last, so pushed events arrive
            // only after the device tables are built.
            opened = true;
            linked = true;
            isLinked = true;
            apply(states, modes, events);
            openEvents();
            return true;
        }

        /// <summary>
        /// Reads the hub's own name, Model, FirmwareVersion and temperature scale.
        /// </summary>
        private void queryInfo(SOLNOTECHttp c)
        {
            onConsole?.Invoke("SOLNOTECHubitat.queryInfo()");
            try
            {
                string body = c.getString(uri("GetPlatformAttributes"), 1);
                if (!c.Succeeded || string.IsNullOrEmpty(body)) return;
                JObject o = JObject.Parse(body);
                Name = o["productName"]?.ToString() ?? string.Empty;
                Model = o["model"]?.ToString() ?? string.Empty;
                FirmwareVersion = o["version"]?.ToString() ?? string.Empty;
                isCentigrade = (o["temperatureScale"]?.ToString() ?? "F") == "C";
                onConsole?.Invoke($"SOLNOTECHubitat.queryInfo() {this}, centigrade {isCentigrade}");
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.queryInfo()", e);
            }
        }

        /// <summary>
        /// Reads the list of modes, returning null when the hub does not answer it.
        /// </summary>
        private JArray queryModes(SOLNOTECHttp c)
        {
            onConsole?.Invoke("SOLNOTECHubitat.queryModes()");
            try
            {
                string body = c.getString(uri("GetAllModes"), 1);
                if (!c.Succeeded || string.IsNullOrEmpty(body)) return null;
                return JArray.Parse(body);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.queryModes()", e);
            }
            return null;
        }

        /// <summary>
        /// Reads the security monitor state, returning null when the answer carries none.
        /// </summary>
        private string queryEvents(SOLNOTECHttp c)
        {
            onConsole?.Invoke("SOLNOTECHubitat.queryEvents()");
            try
            {
                string body = c.getString(uri("events"), 1);
                if (!c.Succeeded || string.IsNullOrEmpty(body)) return null;
                string n = body.TrimStart();
                if (!n.StartsWith("{")) return null;
                JToken token = JObject.Parse(body)["events"];
                return token == null || token.Type == JTokenType.Null ? null : token.ToString();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.queryEvents()", e);
            }
            return null;
        }

        /// <summary>
        /// Entries for which HubitatState.parse returns null are skipped. A body that is not a JSON
        /// array returns null, which callers treat as no usable answer.
        /// </summary>
        private List<HubitatState> parseStates(string body)
        {
            onConsole?.Invoke("SOLNOTECHubitat.parseStates() " + body?.Length);
            try
            {
                List<HubitatState> l = new List<HubitatState>();
                foreach (JToken t in JArray.Parse(body))
                {
                    HubitatState s = HubitatState.parse(t as JObject);
                    if (s != null) l.Add(s);
                }
                return l;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.parseStates()", e);
            }
            return null;
        }

        /// <summary>
        /// Disposing the previous timer leaves only one retry pending. The delay used is the
        /// current one, and the next is doubled up to retryMaximum.
        /// </summary>
        private void retryPoll()
        {
            onConsole?.Invoke($"SOLNOTECHubitat.retryPoll({retry})");
            retryTimer?.Dispose();
            retryTimer = new SOLNOTECTimer(retryTimerElapsed, retry, false, false);
            retry = Math.Min(retryMaximum, retry * 2);
        }

        /// <summary>
        /// Runs under linkLock like Link, so a retry cannot race with a new link. Only a null
        /// result schedules another retry; a refusal ends the retries.
        /// </summary>
        private void retryTimerElapsed()
        {
            onConsole?.Invoke("SOLNOTECHubitat.retryTimerElapsed()");
            try
            {
                lock (linkLock)
                {
                    if (dispose || linked || http == null) return;
                    if (pollStates() == null) retryPoll();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.retryTimerElapsed()", e);
            }
        }

        /// <summary>
        /// Every device of this server, the parents as well as the Measure children, the Modes and the Hsm device.
        /// </summary>
        private List<IHubitatDevice> devicesSnapshot()
        {
            onConsole?.Invoke("SOLNOTECHubitat.devicesSnapshot()");
            List<IHubitatDevice> l;
            lock (Devices) l = Devices.Values.ToList();
            lock (measures) l.AddRange(measures.Values);
            HubitatModes m = Modes;
            if (m != null) l.Add(m);
            HubitatSafetyMonitor h = Hsm;
            if (h != null) l.Add(h);
            return l;
        }

        /// <summary>
        /// Builds the right driver for one Hubitat device from the capabilities it reported.
        /// The first match wins.
        /// </summary>
        public IHubitatDevice create(HubitatState s)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.create({s})");
            if (s.has("Thermostat")) return new HubitatThermostat(this, s);
            if (s.has("Lock")) return new HubitatLock(this, s);
            if (s.has(HubitatCover.windowShade)) return new HubitatCover(this, s);
            if (s.has(HubitatCover.doorShade) || s.has(HubitatCover.gate)) return new HubitatCover(this, s);
            if (s.has(HubitatFan.capability)) return new HubitatFan(this, s);
            if (s.has(HubitatRelay.primaryCapability)) return new HubitatRelay(this, s);
            if (HubitatMedia.isMedia(s)) return new HubitatMedia(this, s);
            // && binds tighter than ||, so ColorControl counts as a light only together with
            // ColorMode.
            if (s.has(HubitatLight.dimmable) || s.has("LightEffects") || s.has(HubitatLight.primaryCapability)
                || s.has("ColorControl") && s.has("ColorMode")) return new HubitatLight(this, s);
            // A ColorMode device reaching this line has none of the light capabilities above, so
            // it is handled as a relay.
            if (s.has("ValveControl") || s.has("ColorMode")) return new HubitatRelay(this, s);
            if (HubitatMeasure.kindOf(s) != HubitatMeasure.outside) return new HubitatMeasure(this, s, null);
            if (HubitatSensor.kindOf(s) != null) return new HubitatSensor(this, s);
            if (s.has(HubitatButtons.capability)) return new HubitatButtons(this, s);
            // Measurements get a second, broader test only after sensors and buttons have had
            // their turn.
            if (HubitatMeasure.measures(s, true)) return new HubitatMeasure(this, s, null);
            return null;
        }

        /// <summary>
        /// Merges one poll into the tables. Known devices of the same family are refreshed. A
        /// device whose family changed is unregistered, marked unavailable, loses its Measure child
        /// and is replaced by the new instance. c records whether anything was newly registered.
        /// </summary>
        private void apply(List<HubitatState> states, JArray modes, string events)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.apply({states.Count})");
            bool c = false;
            HashSet<string> ids = new HashSet<string>();
            foreach (HubitatState S in states)
            {
                ids.Add(S.Id);
                IHubitatDevice o;
                lock (Devices) Devices.TryGetValue(S.Id, out o);
                if (o != null)
                {
                    // create runs here only to compare families; when the family is unchanged the
                    // new instance is discarded.
                    IHubitatDevice f = create(S);
                    if (f != null && f.GetType() == o.GetType())
                    {
                        // Address is written again because Link may have moved to another host.
                        o.Device.Address = Address;
                        o.State.take(S);
                        o.update();
                        onUpdate?.Invoke(o.Device);
                        c |= applyMeasure(o);
                        continue;
                    }
                    // A device that is now a different family than it was must be recreated.
                    onConsole?.Invoke($"SOLNOTECHubitat.apply() replacing {S} with another family of device");
                    lock (Devices) Devices.Remove(S.Id);
                    lock (registered) registered.Remove(S.Id);
                    markUnavailable(o);
                    dropMeasure(S.Id);
                    o = f;
                }
                else
                {
                    o = create(S);
                }
                // A replaced device whose new capabilities match nothing ends up outside Devices
                // altogether.
                if (o == null)
                {
                    onConsole?.Invoke($"SOLNOTECHubitat.apply() not created {S} {string.Join(",", S.Capabilities)}");
                    continue;
                }
                o.Device.onConsole = onConsole;
                o.Device.onException = onException;
                lock (Devices) Devices[S.Id] = o;
                // Add returns false for an id announced before, so a device kept across a relink
                // is not announced again.
                bool a; lock (registered) a = registered.Add(S.Id);
                if (a)
                {
                    onAdd?.Invoke(o.Device);
                    c = true;
                }
                c |= applyMeasure(o);
            }
            // Devices the hub no longer reports, and their Measure children, become unavailable.
            List<IHubitatDevice> gone; lock (Devices) gone = Devices.Values.Where(v => !ids.Contains(v.DeviceId)).ToList();
            foreach (IHubitatDevice dev in gone)
            {
                markUnavailable(dev);
                HubitatMeasure m;
                lock (measures) measures.TryGetValue(dev.DeviceId, out m);
                if (m != null) markUnavailable(m);
            }
            c |= applyModes(modes);
            c |= applyHsm(events);
            if (c) onEnd?.Invoke(); // One save for a whole polling round rather than one per device.
        }

        /// <summary>
        /// Creates, or refreshes, the Measure child of a device that reports measurements.
        /// </summary>
        private bool applyMeasure(IHubitatDevice of)
        {
            onConsole?.Invoke("SOLNOTECHubitat.applyMeasure() " + of.DeviceId);
            if (of is HubitatMeasure) return false;
            // These families are excluded here, so they never get a separate Measure child.
            if (of is HubitatThermostat || of is HubitatModes || of is HubitatSafetyMonitor) return false;
            if (!HubitatMeasure.measures(of.State, false)) return false;
            HubitatMeasure m;
            bool c = false;
            lock (measures)
            {
                measures.TryGetValue(of.DeviceId, out m);
                if (m == null || m.Of != of)
                {
                    m = new HubitatMeasure(this, of.State, of);
                    m.onConsole = onConsole;
                    m.onException = onException;
                    measures[of.DeviceId] = m;
                    c = true;
                }
            }
            if (!c)
            {
                m.Device.Address = Address;
                m.update();
                onUpdate?.Invoke(m);
                return false;
            }
            bool k; lock (registered) k = registered.Add(m.ID);
            if (k) onAdd?.Invoke(m); else onUpdate?.Invoke(m);
            return k;
        }

        /// <summary>
        /// Removing the child's ID from registered lets a later child for the same parent be
        /// announced again.
        /// </summary>
        private void dropMeasure(string of)
        {
            onConsole?.Invoke("SOLNOTECHubitat.dropMeasure() " + of);
            HubitatMeasure m;
            lock (measures)
            {
                if (!measures.TryGetValue(of, out m)) return;
                measures.Remove(of);
            }
            lock (registered) registered.Remove(m.ID);
            markUnavailable(m);
        }

        /// <summary>
        /// Keeps the Modes device up to date. It is added to the platform the first time modes are reported.
        /// </summary>
        private bool applyModes(JArray modes)
        {
            onConsole?.Invoke("SOLNOTECHubitat.applyModes() " + modes?.Count);
            HubitatModes m;
            if (modes == null || modes.Count == 0)
            {
                m = Modes;
                if (m == null) return false;
                m.update();
                onUpdate?.Invoke(m);
                return false;
            }
            bool c = false;
            lock (modesLock)
            {
                m = Modes;
                if (m == null)
                {
                    m = new HubitatModes(this);
                    m.onConsole = onConsole;
                    m.onException = onException;
                    m.take(modes);
                    Modes = m;
                    c = true;
                }
            }
            if (c) { onAdd?.Invoke(m); return true; }
            m.Device.Address = Address; m.take(modes); m.update(); onUpdate?.Invoke(m);
            return false;
        }

        /// <summary>
        /// Keeps the Hsm device up to date. It is added to the platform the first time the security monitor state is reported.
        /// </summary>
        private bool applyHsm(string events)
        {
            onConsole?.Invoke("SOLNOTECHubitat.applyHsm() " + events);
            HubitatSafetyMonitor m;
            bool c = false;
            lock (hsmLock)
            {
                m = Hsm;
                if (m == null)
                {
                    if (events == null) return false;
                    m = new HubitatSafetyMonitor(this);
                    m.onConsole = onConsole;
                    m.onException = onException;
                    m.take(events);
                    m.update();
                    Hsm = m;
                    c = true;
                }
            }
            if (c) { onAdd?.Invoke(m); return true; }
            m.Device.Address = Address; m.take(events); m.update(); onUpdate?.Invoke(m);
            return false;
        }
        /// <summary>
        /// Acts only when the device goes from available to unavailable, so repeated calls raise a
        /// single onUpdate.
        /// </summary>
        private void markUnavailable(IHubitatDevice d)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.markUnavailable({d.DeviceId},{d.Device.isAvailable})");
            if (!d.Device.isAvailable) return;
            d.Device.isAvailable = false;
            onUpdate?.Invoke(d.Device);
        }

        /// <summary>
        /// Queues a command to a device that is registered under its own id.
        /// </summary>
        public void command(IHubitatDevice device, string command, string argument = null)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.command({device?.DeviceId},{command},{argument})");
            PCQueue<HubitatCommand> q = cmdQueue;
            if (q == null || device == null) return;
            IHubitatDevice check;
            lock (Devices) Devices.TryGetValue(device.DeviceId, out check);
            if (!ReferenceEquals(check, device)) return;
            q.TryEnqueue(new HubitatCommand { deviceId = device.DeviceId, command = command, argument = argument });
        }

        /// <summary>
        /// A path-only command; workCmd sends the path as is and ignores the device fields.
        /// </summary>
        public void setMode(string id)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.setMode({id})");
            PCQueue<HubitatCommand> q = cmdQueue;
            if (q == null || string.IsNullOrEmpty(id)) return;
            q.TryEnqueue(new HubitatCommand { path = "/modes/" + Uri.EscapeDataString(id) });
        }

        public void setHsm(string command)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.setHsm({command})");
            PCQueue<HubitatCommand> q = cmdQueue;
            if (q == null || string.IsNullOrEmpty(command)) return;
            q.TryEnqueue(new HubitatCommand { path = "/hsm/" + Uri.EscapeDataString(command) });
        }

        /// <summary>
        /// Builds the device path when none is given. Device 12 with command setLevel and argument
        /// 50 becomes "/devices/12/setLevel/50", then uri adds the app and token. Commands are not
        /// retried; only 401 raises onInvalidToken, and every failure raises onError.
        /// </summary>
        private void workCmd(HubitatCommand H, SOLNOTECHttp c)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.workCmd({H})");
            try
            {
                if (dispose) return;
                string path = H.path ?? "/devices/" + Uri.EscapeDataString(H.deviceId) + "/" + Uri.EscapeDataString(H.command);
                if (H.path == null && !string.IsNullOrEmpty(H.argument)) path += "/" + Uri.EscapeDataString(H.argument);
                c.getString(uri(path), 1);
                if (c.Succeeded) return;
                if (c.Status == 401) onInvalidToken?.Invoke();
                string e = c.Answered ? $"answer {c.Status}" : c.NoAnswerReason;
                onError?.Invoke(H.path != null ? $"command error, sending {H.path} {e}" : $"command error, sending {H.command} to {H.deviceId} {e}");
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.workCmd()", e);
            }
        }

        /// <summary>
        /// Opens the web socket the hub pushes device and location events onto.
        /// </summary>
        private void openEvents()
        {
            onConsole?.Invoke($"SOLNOTECHubitat.openEvents() {Address}");
            if (dispose) return;
            CPLLCWS s = new CPLLCWS();
            s.onConsole = onConsole;
            s.onException = onException;
            s.UseOwnClient = true;
            s.SilentSeconds = silentSeconds;
            s.onOpened = () => socketOpened();
            s.onClosed = () => socketClosed();
            s.onError = e => socketError(e);
            s.onMessageReceived = d => socketData(d);
            lock (wsLock)
            {
                if (dispose) { s.Dispose(); return; }
                ws = s;
            }
            s.Link($"ws://{Address}/eventsocket");
            s.Open();
        }

        /// <summary>
        /// Verification is queued rather than run on the socket's thread, so it happens on the
        /// receive worker in order with events.
        /// </summary>
        private void socketOpened()
        {
            onConsole?.Invoke("SOLNOTECHubitat.socketOpened()");
            // An empty entry makes the event worker verify the link and reread all states.
            rxQueue?.TryEnqueue(string.Empty);
        }

        /// <summary>
        /// opened drops first so isOnline turns false at once. Every device goes unavailable, and
        /// the same socket is reopened after reopenSeconds.
        /// </summary>
        private void socketClosed()
        {
            onConsole?.Invoke("SOLNOTECHubitat.socketClosed()");
            try
            {
                opened = false;
                if (dispose) return;
                foreach (IHubitatDevice d in devicesSnapshot()) markUnavailable(d);
                reopenTimer?.Dispose();
                reopenTimer = new SOLNOTECTimer(reopenTimerElapsed, reopenSeconds, false, false);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.socketClosed()", e);
            }
        }

        /// <summary>
        /// Handles one pushed message with source, name, value, deviceId and unit members; a JSON
        /// null value becomes null. LOCATION mode events go to Modes, and hsmStatus and hsmAlert go
        /// to Hsm. Other location names, other sources and unknown device ids are ignored.
        /// </summary>
        private void workRx(string data, SOLNOTECHttp c)
        {
            onConsole?.Invoke("SOLNOTECHubitat.workRx() " + data);
            try
            {
                // The empty entry queued by socketOpened or checkTimerElapsed means verify the
                // link instead of parsing.
                if (data == string.Empty) { verifyLink(c); return; }
                JObject o = JObject.Parse(data);
                string source = o["source"]?.ToString();
                string name = o["name"]?.ToString() ?? string.Empty;
                JToken token = o["value"];
                string value = token == null || token.Type == JTokenType.Null ? null : token.ToString();
                if (source == "LOCATION")
                {
                    HubitatModes modes = Modes;
                    HubitatSafetyMonitor hsm = Hsm;
                    if (modes != null && name == "mode")
                    {
                        modes.changed(value);
                        onUpdate?.Invoke(modes);
                    }
                    else if (hsm != null)
                    {
                        if (name == "hsmStatus" || name == "hsmAlert")
                        {
                            if (name == "hsmStatus") hsm.take(value); else hsm.alert(value);
                            hsm.update();
                            onUpdate?.Invoke(hsm);
                        }
                    }
                    return;
                }
                if (source != "DEVICE") return;
                string id = o["deviceId"]?.ToString() ?? string.Empty;
                IHubitatDevice device;
                lock (Devices) Devices.TryGetValue(id, out device);
                if (device == null) return;
                device.State.set(name, value, o["unit"]?.ToString());
                // The state is stamped with local time when the event arrives.
                device.State.Date = DateTime.Now;
                HubitatButtons buttons = device as HubitatButtons;
                // A button push is passed on before update so the device reflects it in the same
                // refresh.
                if (buttons != null && name == "pushed") buttons.pushed(value);
                device.update();
                onUpdate?.Invoke(device.Device);
                // Measure children receive no events of their own, so the matching one is updated alongside its parent.
                HubitatMeasure m;
                lock (measures) measures.TryGetValue(id, out m);
                if (m != null && ReferenceEquals(m.Of, device)) { m.update(); onUpdate?.Invoke(m); }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECHubitat.workRx()", e);
            }
        }

        /// <summary>
        /// Rereads all states through the event client. On failure it arms checkTimer, which queues
        /// another verification, so it repeats every reopenSeconds until the hub answers.
        /// </summary>
        private void verifyLink(SOLNOTECHttp c)
        {
            onConsole?.Invoke("SOLNOTECHubitat.verifyLink()");
            if (dispose) return;
            string body = c.getString(uri("GetStates"), 1);
            List<HubitatState> states = c.Succeeded ? parseStates(body) : null;
            if (states == null)
            {
                onError?.Invoke("event, link verification failed: " + (c.Answered ? $"answer {c.Status}" : c.NoAnswerReason) + ", pausing before reconnecting");
                checkTimer?.Dispose();
                checkTimer = new SOLNOTECTimer(checkTimerElapsed, reopenSeconds, false, false);
                return;
            }
            opened = true;
            apply(states, queryModes(c), queryEvents(c)); // Replaces whatever was missed while the socket was down.
        }

        /// <summary>
        /// Only logs; recovery is driven by socketClosed.
        /// </summary>
        private void socketError(string message)
        {
            onConsole?.Invoke($"SOLNOTECHubitat.socketError({message})");
        }

        /// <summary>
        /// Only queues the message, so the socket thread never waits on parsing or HTTP calls.
        /// </summary>
        private void socketData(string data)
        {
            rxQueue?.TryEnqueue(data);
        }
        /// <summary>
        /// Reopens the same socket object; after unlink ws is null and nothing happens.
        /// </summary>
        private void reopenTimerElapsed()
        {
            if (!dispose) ws?.Open();
        }
        /// <summary>
        /// Queues another link verification on the receive worker unless disposing.
        /// </summary>
        private void checkTimerElapsed()
        {
            if (!dispose) rxQueue?.TryEnqueue(string.Empty);
        }

    }
}
