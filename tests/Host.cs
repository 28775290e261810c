// Test helpers: a hub stand-in and a platform created and configured the way the host does it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using HubStandIn;
using SOLNOTEC.SDK.Hubitat.Platform;
using SOLNOTEC.SDK.Platform;

namespace Tests
{
    public sealed class Host : IDisposable
    {
        public const string App = "7";
        public const string Token = "secret";
        public readonly HubServer Hub;
        public readonly Platform Platform;

        /// <summary>
        /// A hub on a free port and a platform linked to it with the given settings on top.
        /// </summary>
        public Host(bool licensed = false, params (string id, DriverEntityValue value)[] settings)
        {
            Hub = HubServer.Start(0, App, Token);
            Platform = new Platform(new DriverControllerCreationArgs { Id = "test" }, new DriverImplementationResources());
            Platform.isLicensed = licensed;
            Errors = Apply(DataDrivenConfigurationController.ApplyConfigurationAction.NewDevice, settings);
            // Changes made at the hub reach the driver once its event socket is open and the states
            // were read again; an event seen after that proves both.
            if (Errors != null) return;
            Until(() => Hub.Sockets > 0);
            Hub.SetAttribute("5", "lock", "unlocked");
            Until(() => Value("5", "locked") is false);
            Hub.SetAttribute("5", "lock", "locked");
            Until(() => Value("5", "locked") is true);
        }

        public ConfigurationItemErrors? Errors { get; }

        public ConfigurationItemErrors? Apply(DataDrivenConfigurationController.ApplyConfigurationAction action, params (string id, DriverEntityValue value)[] settings)
            => Configure(Platform, action, new[] { ("host", (DriverEntityValue)"127.0.0.1"), ("port", Hub.Port), ("makerId", App), ("token", Token) }.Concat(settings).ToArray());

        public static ConfigurationItemErrors? Configure(Platform platform, DataDrivenConfigurationController.ApplyConfigurationAction action, params (string id, DriverEntityValue value)[] settings)
        {
            Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>();
            foreach (var s in settings) values[s.id] = s.value;
            return platform.ConfigurationController!.ApplyConfiguration(action, "Connect", values);
        }

        /// <summary>
        /// A loopback port nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public CPLLCSDKPlatformExtension Device(string id) => Platform.PairedDevices.OfType<CPLLCSDKPlatformExtension>().Single(d => d.Device.ID == id);

        public static object? Value(CPLLCSDKPlatformExtension device, string name) => device.Values.TryGetValue(name, out DriverEntityValue? v) ? v?.Value : null;

        public object? Value(string id, string name) => Value(Device(id), name);

        public void Run(string id, string action, string? value = null)
        {
            Dictionary<string, DriverEntityValue> p = new Dictionary<string, DriverEntityValue>();
            if (value != null) p[CPLLCSDKPlatformExtension.cValue] = value;
            Assert.True(Device(id).ExecuteAction(action, p), $"{id} has no action {action}");
        }

        /// <summary>
        /// Waits up to seconds for a condition that the hub's events make true.
        /// </summary>
        public static void Until(Func<bool> condition, double seconds = 5)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Platform.Dispose();
            Hub.Dispose();
        }
    }
}
