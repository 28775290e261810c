/*
 * A PIN that locks a page: the PIN is a configuration item of the owner; while one is set the
 * page shows as locked ("pinLocked") until the "pinEnter" action gets the PIN. It then stays
 * unlocked for a minute, each extension restarting that minute, and locks again.
 */
using System;
using System.Net;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIPinCode
    {
        public const string ioPinCode = "pinCode";
        public const string atPinLocked = "pinLocked";
        public const string acPinEnter = "pinEnter";
        /// <summary>How long an entered PIN keeps the page unlocked.</summary>
        public const double unlockSeconds = 60;

        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECSecuritySystemDevice device;
        private readonly object sync = new object();
        private string pin = string.Empty;
        private bool unlocked;
        private SOLNOTECTimer? timer;
        /// <summary>Counts the timers started, so a timer that was replaced locks nothing.</summary>
        private int generation;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;
        public Action? onPinLocked;
        public Action? onPinUnLocked;

        public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, SOLNOTECSecuritySystemDevice device, CPLLCSDKDeviceSettings settings, int order)
        {
            this.owner = owner;
            this.device = device;
        }

        /// <summary>A non-blank PIN is configured.</summary>
        public bool hasPinCode => pin.Length > 0;

        private bool locked { get { lock (sync) return hasPinCode && !unlocked; } }

        public void Link(bool isTesting) => onConsole?.Invoke($"Pin.{device.Name}.Link isTesting={isTesting}");

        public void establishAttributes() => owner.configuration.addString(ioPinCode, "PIN Code", "Code that unlocks the page; blank for none", string.Empty, false);

        public void retrieveAttributes()
        {
            pin = (owner.configuration.getString(ioPinCode) ?? string.Empty).Trim();
            onConsole?.Invoke($"Pin.{device.Name}.retrieveAttributes hasPinCode={hasPinCode}");
        }

        public void establishProperties() => owner.Base.show(atPinLocked, locked);

        public void establishActions()
        {
            SOLNOTECAction.KV(owner, acPinEnter, "Enter PIN").onExecuted += (n, parameters) =>
            {
                try
                {
                    string text = parameters.TryGetValue(CPLLCSDKPlatformExtension.cValue, out DriverEntityValue? v) ? v.ToString() : string.Empty;
                    enter(text.Trim());
                }
                catch (Exception e) { onException?.Invoke($"Pin.{device.Name}.{acPinEnter}", e); }
            };
        }

        public void establishEvents() => onConsole?.Invoke($"Pin.{device.Name}.establishEvents");

        /// <summary>
        /// Restarts the unlocked minute; nothing while locked.
        /// </summary>
        public void timerExtend()
        {
            lock (sync)
            {
                if (!unlocked) return;
                timerStart();
            }
        }

        public void initializeUI() => owner.Base.show(atPinLocked, locked);

        public void updateUI(bool enabled, bool available) => owner.Base.show(atPinLocked, locked);

        /// <summary>
        /// The PIN entry: empty when no PIN is configured.
        /// </summary>
        public string createUI(int indent)
        {
            if (!hasPinCode) return string.Empty;
            return $"{new string(' ', Math.Max(0, indent))}<pinCode name=\"{WebUtility.HtmlEncode(device.Name)}\" action=\"{acPinEnter}\" property=\"{atPinLocked}\" />\n";
        }

        public void Dispose()
        {
            onConsole?.Invoke($"Pin.{device.Name}.Dispose");
            lock (sync)
            {
                generation++;
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// The PIN unlocks; any other value, or any value when no PIN is configured, does nothing.
        /// </summary>
        private void enter(string value)
        {
            if (!hasPinCode || value != pin)
            {
                onConsole?.Invoke($"Pin.{device.Name}.{acPinEnter} refused");
                return;
            }
            lock (sync)
            {
                unlocked = true;
                timerStart();
            }
            owner.Base.show(atPinLocked, false);
            onPinUnLocked?.Invoke();
        }

        /// <summary>
        /// Called under sync.
        /// </summary>
        private void timerStart()
        {
            timer?.Dispose();
            int mine = ++generation;
            timer = new SOLNOTECTimer(() => expired(mine), unlockSeconds, false);
        }

        private void expired(int mine)
        {
            try
            {
                lock (sync)
                {
                    if (mine != generation || !unlocked) return;
                    unlocked = false;
                    timer?.Dispose();
                    timer = null;
                }
                onConsole?.Invoke($"Pin.{device.Name}.locked");
                owner.Base.show(atPinLocked, locked);
                onPinLocked?.Invoke();
            }
            catch (Exception e) { onException?.Invoke($"Pin.{device.Name}.expired", e); }
        }
    }
}
