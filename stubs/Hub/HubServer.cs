/*
 * Stand-in for a Hubitat hub (a device, not rebuilt here): a plain server that answers what the
 * driver asks of the hub's Maker API app and pushes events on its event socket. It keeps the
 * devices, modes and safety monitor status read from devices.json, applies device commands by
 * plain generic rules and pushes one event per changed attribute. Binds 127.0.0.1 only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HubStandIn
{
    /// <summary>
    /// Answers GET requests on paths of the form /apps/api/{appId}/... from devices, modes and a
    /// safety monitor status loaded into memory from a JSON file, and returns 401 when the
    /// access_token query value is not the token. Mode, safety monitor and device command paths are
    /// recorded in Commands and change the stored state. A device command runs only when it appears
    /// in that device's commands list; unnamed commands beginning with "set" write the attribute
    /// named by the rest. Each change is made under one lock while its events are collected into a
    /// list. The list is then sent, after the lock is released, as JSON text to every socket open
    /// on /eventsocket.
    /// </summary>
    public class HubServer : IDisposable
    {
        /// <summary>
        /// One open event socket; gate serializes the sends on it.
        /// </summary>
        private class Client
        {
            public HttpContext ctx;
            public WebSocket ws;
            public readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Keeps the host from taking over Ctrl+C and termination signals.
        /// </summary>
        private class NoLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        private readonly object sync = new object();
        private readonly string appId;
        private readonly string token;
        private readonly string scale;
        private readonly JArray devices;
        private readonly JArray modes;
        private string hsm;
        private readonly List<string> commands = new List<string>();
        private readonly List<Client> clients = new List<Client>();
        private WebApplication app;

        public int Port { get; private set; }

        public IReadOnlyList<string> Commands
        {
            get { lock (sync) return commands.ToList(); }
        }

        private HubServer(string appId, string token, string scale, JObject data)
        {
            this.appId = appId;
            this.token = token;
            this.scale = scale;
            devices = (JArray)data["devices"];
            modes = (JArray)data["modes"];
            hsm = (string)data["hsm"];
        }

        public static HubServer Start(int port, string appId, string token, string? devicesFile = null, string temperatureScale = "F")
        {
            string file = devicesFile ?? Path.Combine(AppContext.BaseDirectory, "devices.json");
            JObject data;
            // Dates stay as the text in the file rather than being reformatted.
            using (JsonTextReader r = new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None }) data = JObject.Load(r);
            HubServer h = new HubServer(appId, token, temperatureScale, data);
            WebApplicationBuilder b = WebApplication.CreateSlimBuilder();
            b.Logging.ClearProviders();
            b.Services.AddSingleton<IHostLifetime, NoLifetime>();
            b.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            h.app = b.Build();
            h.app.UseWebSockets();
            h.app.Run(h.handle);
            h.app.StartAsync().GetAwaiter().GetResult();
            h.Port = new Uri(h.app.Urls.First()).Port;
            return h;
        }

        /// <summary>
        /// How many event sockets are open.
        /// </summary>
        public int Sockets { get { lock (sync) return clients.Count; } }

        public void Dispose()
        {
            DropSockets();
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public string? Attribute(string deviceId, string name)
        {
            lock (sync)
            {
                JToken v = device(deviceId)?["attributes"]?[name];
                return v == null || v.Type == JTokenType.Null ? null : (string)v;
            }
        }

        public void SetAttribute(string deviceId, string name, string value)
        {
            List<JObject> events = new List<JObject>();
            lock (sync)
            {
                JObject d = device(deviceId) ?? throw new ArgumentException("no device " + deviceId);
                set(d, name, value, events, true);
            }
            push(events);
        }

        public void SetMode(string name)
        {
            lock (sync)
            {
                if (!modes.Any(m => (string)m["name"] == name)) throw new ArgumentException("no mode " + name);
                foreach (JToken m in modes) m["active"] = (string)m["name"] == name;
            }
            push(new List<JObject> { location("mode", name) });
        }

        public void SetHsm(string status)
        {
            lock (sync) hsm = status;
            push(new List<JObject> { location("hsmStatus", status) });
        }

        public void Alert(string value)
        {
            push(new List<JObject> { location("hsmAlert", value) });
        }

        /// <summary>
        /// Aborts every open event socket, as when the hub drops off the network.
        /// </summary>
        public void DropSockets()
        {
            List<Client> l;
            lock (sync)
            {
                l = clients.ToList();
                clients.Clear();
            }
            // A socket whose request is already ending may throw while aborting; it is gone anyway.
            foreach (Client c in l)
            {
                try { c.ws.Abort(); c.ctx.Abort(); }
                catch (Exception) { }
            }
        }

        private async Task handle(HttpContext ctx)
        {
            if (ctx.Request.Path == "/eventsocket" && ctx.WebSockets.IsWebSocketRequest)
            {
                await socket(ctx);
                return;
            }
            string raw = ctx.Features.Get<IHttpRequestFeature>().RawTarget;
            int q = raw.IndexOf('?');
            if (q >= 0) raw = raw.Substring(0, q);
            string[] s = raw.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            List<JObject> events = new List<JObject>();
            int status;
            string body;
            lock (sync) status = answer(s, ctx.Request.Query["access_token"].ToString(), events, out body);
            push(events);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(body);
        }

        /// <summary>
        /// Answers one request under the state lock; s holds the unescaped path segments.
        /// </summary>
        private int answer(string[] s, string key, List<JObject> events, out string body)
        {
            body = "{}";
            if (s.Length < 4 || s[0] != "apps" || s[1] != "api" || s[2] != appId) return 404;
            if (key != token) return 401;
            string[] r = s.Skip(3).ToArray();
            switch (r[0])
            {
                case "Login":
                    return 200;
                case "GetPlatformAttributes":
                    body = new JObject { ["productName"] = "Hubitat Elevation", ["model"] = "C-8", ["version"] = "2.4.0.0", ["temperatureScale"] = scale }.ToString(Formatting.None);
                    return 200;
                case "GetStates":
                    body = new JArray(devices.Select(d =>
                    {
                        JObject c = (JObject)d.DeepClone();
                        c.Remove("units");
                        return c;
                    })).ToString(Formatting.None);
                    return 200;
                case "GetAllModes":
                    body = modes.ToString(Formatting.None);
                    return 200;
                case "events":
                    body = new JObject { ["events"] = hsm }.ToString(Formatting.None);
                    return 200;
                case "modes":
                case "hsm":
                case "devices":
                    commands.Add("/" + string.Join("/", r));
                    break;
                default:
                    return 404;
            }
            if (r[0] == "modes")
            {
                JToken m = r.Length == 2 ? modes.FirstOrDefault(x => (string)x["id"] == r[1]) : null;
                if (m == null) return 404;
                foreach (JToken x in modes) x["active"] = x == m;
                events.Add(location("mode", (string)m["name"]));
                return 200;
            }
            if (r[0] == "hsm")
            {
                string[] names = { "armAway", "armedAway", "armHome", "armedHome", "armNight", "armedNight", "disarm", "disarmed" };
                int i = r.Length == 2 ? Array.IndexOf(names, r[1]) : -1;
                if (i < 0 || i % 2 == 1) return 404;
                hsm = names[i + 1];
                events.Add(location("hsmStatus", hsm));
                return 200;
            }
            JObject dev = r.Length >= 3 && r.Length <= 4 ? device(r[1]) : null;
            if (dev == null || !dev["commands"].Any(c => (string)c == r[2])) return 404;
            run(dev, r[2], r.Length == 4 ? r[3] : string.Empty, events);
            return 200;
        }

        /// <summary>
        /// Applies one device command by plain generic rules.
        /// </summary>
        private void run(JObject d, string command, string argument, List<JObject> events)
        {
            string[] p = argument.Split(',');
            switch (command)
            {
                case "on":
                case "off":
                    if (command == "off" && has(d, "sound")) set(d, "sound", "off", events);
                    if (has(d, "switch") || !has(d, "sound")) set(d, "switch", command, events);
                    break;
                case "siren":
                    set(d, "sound", "siren", events);
                    break;
                case "open":
                case "close":
                    string a = new[] { "door", "windowShade", "valve" }.FirstOrDefault(x => has(d, x)) ?? "door";
                    set(d, a, command == "open" ? "open" : "closed", events);
                    if (a == "windowShade") set(d, "position", command == "open" ? "100" : "0", events);
                    break;
                case "lock":
                case "unlock":
                    set(d, "lock", command + "ed", events);
                    break;
                case "push":
                    set(d, "pushed", p[0], events, true);
                    break;
                case "play":
                case "pause":
                case "stop":
                    if (has(d, "status")) set(d, "status", command == "play" ? "playing" : command == "pause" ? "paused" : "stopped", events);
                    break;
                case "setColor":
                    set(d, "hue", p[0], events);
                    if (p.Length > 1) set(d, "saturation", p[1], events);
                    if (p.Length > 2) set(d, "level", p[2], events);
                    set(d, "colorMode", "RGB", events);
                    break;
                case "setColorTemperature":
                    set(d, "colorTemperature", p[0], events);
                    if (p.Length > 1) set(d, "level", p[1], events);
                    set(d, "colorMode", "CT", events);
                    break;
                case "setLevel":
                    set(d, "level", p[0], events);
                    set(d, "switch", number(p[0]) > 0 ? "on" : "off", events);
                    break;
                case "setPosition":
                    set(d, "position", p[0], events);
                    set(d, "windowShade", number(p[0]) == 0 ? "closed" : number(p[0]) == 100 ? "open" : "partially open", events);
                    break;
                case "resetEnergyMonitor":
                    set(d, "energy", "0", events);
                    break;
                default:
                    if (command.Length > 3 && command.StartsWith("set")) set(d, char.ToLowerInvariant(command[3]) + command.Substring(4), p[0], events);
                    break;
            }
        }

        private JObject device(string id)
        {
            return devices.OfType<JObject>().FirstOrDefault(d => (string)d["id"] == id);
        }

        private static bool has(JObject d, string attribute)
        {
            return ((JObject)d["attributes"]).ContainsKey(attribute);
        }

        private static double number(string text)
        {
            double n;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? n : 0;
        }

        /// <summary>
        /// Stores the value, as a number when it reads as one, and adds a DEVICE event when it
        /// changed or when always is set.
        /// </summary>
        private static void set(JObject d, string name, string value, List<JObject> events, bool always = false)
        {
            JObject attributes = (JObject)d["attributes"];
            JToken old = attributes[name];
            string before = old == null || old.Type == JTokenType.Null ? null : (string)old;
            if (before == value && !always) return;
            long l;
            double n;
            if (value == null) attributes[name] = JValue.CreateNull();
            else if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) attributes[name] = l;
            else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out n) && double.IsFinite(n)) attributes[name] = n;
            else attributes[name] = value;
            events.Add(new JObject
            {
                ["source"] = "DEVICE",
                ["name"] = name,
                ["value"] = value,
                ["deviceId"] = (string)d["id"],
                ["unit"] = d["units"]?[name]?.DeepClone() ?? JValue.CreateNull()
            });
        }

        private static JObject location(string name, string value)
        {
            return new JObject { ["source"] = "LOCATION", ["name"] = name, ["value"] = value };
        }

        private async Task socket(HttpContext ctx)
        {
            Client c = new Client { ctx = ctx, ws = await ctx.WebSockets.AcceptWebSocketAsync() };
            lock (sync) clients.Add(c);
            byte[] buffer = new byte[4096];
            try
            {
                while (c.ws.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = await c.ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (r.MessageType != WebSocketMessageType.Close) continue;
                    await c.gate.WaitAsync();
                    try { await c.ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None); }
                    finally { c.gate.Release(); }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (sync) clients.Remove(c);
            }
        }

        /// <summary>
        /// Sends the events, in order, to every open socket.
        /// </summary>
        private void push(List<JObject> events)
        {
            if (events.Count == 0) return;
            List<Client> l;
            lock (sync) l = clients.ToList();
            foreach (JObject e in events)
            {
                byte[] b = Encoding.UTF8.GetBytes(e.ToString(Formatting.None));
                foreach (Client c in l)
                {
                    c.gate.Wait();
                    try
                    {
                        if (c.ws.State == WebSocketState.Open) c.ws.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        c.gate.Release();
                    }
                }
            }
        }
    }
}
