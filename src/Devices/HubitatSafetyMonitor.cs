/*
 * Presents the hub's safety monitor as a security system. The constructor registers a built-in
 * device description and switches off the panel features the monitor lacks. It offers disarm,
 * away, stay and a single custom night mode, and routes those requests back to the owner as
 * monitor commands. take() and alert() only record the raw status and alert strings under
 * statusLock. update() takes a snapshot of both and turns them into arming mode, delay and alarm
 * flags. New hub values therefore show only after update() runs.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.Constants;
using Newtonsoft.Json.Linq;
using static SOLNOTEC.Console;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Crestron security facade over the Hubitat hub's safety monitor.
    /// armingMode follows the status (away -> Away, home -> Stay,
    /// night -> custom "Armed Night", disarmed -> Disarmed); exit delay =
    /// status begins "arming"; entry delay = alert ends "pending";
    /// burglar/fire alarm from the alert; any other alert sets only
    /// isAlarmActive. Areas and area arming are off.
    /// </summary>
    public class HubitatSafetyMonitor :
        SOLNOTECSecuritySystemDevice,
        IHubitatDevice
    {
        public const string cId = "hsm";

        /// <summary>
        /// The same string is offered as the custom arming operation, set as customArmingMode for a
        /// night status, and matched in setCustomArmingMode().
        /// </summary>
        public const string cNight = "Armed Night";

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

        /// <summary>
        /// Raw safety monitor status and alert as last received.
        /// </summary>
        private string _status = String.Empty;

        public string Status
        {
            get { return _status; }
            private set { _status = value; }
        }

        private string _alert = String.Empty;

        public string Alert
        {
            get { return _alert; }
            private set { _alert = value; }
        }

        /// <summary>
        /// Guards Status/Alert across threads.
        /// </summary>
        private readonly Object statusLock = new Object();

        public override String ToString()
        {
            return String.Format
            (
                "HubitatSafetyMonitor({0}, alert={1}, available={2})",
                Status,
                Alert,
                isAvailable
            );
        }

        public HubitatSafetyMonitor(SOLNOTECHubitat owner)
        {
            Owner = owner;
            // synthesize a description for establish
            State = HubitatState.parse(new JObject
            {
                ["id"] = cId,
                ["name"] = "Hubitat Safety Monitor",
                ["chevronButtons"] = "HubitatSafetyMonitor",
            });
            HubitatDevice.establish(this, owner, State);
            // Indicator, trigger, medical, power, ready, tamper and telco features are all turned
            // off, so the panel offers none of them.
            SOLNOTECSecuritySystem caps = Capabilities.securitySystem;
            caps.hasEmulatedFunctionButtons = false;
            caps.hasEmulatedIndicatorLights = false;
            caps.hasTriggerFunctionButton = false;
            caps.hasIsMedicalAlarmActive = false;
            caps.hasIsPowerFailure = false;
            caps.hasIsReady = false;
            caps.hasIsTamperAlarmActive = false;
            caps.hasIsTelcoFailure = false;
            // Stay stands for the hub's home arming, and night is available only as a custom
            // operation.
            caps.supportedArmingOperations = new
                List<SOLNOTECSecuritySystemArmingOperation>
            {
                SOLNOTECSecuritySystemArmingOperation.Disarm,
                SOLNOTECSecuritySystemArmingOperation.Away,
                SOLNOTECSecuritySystemArmingOperation.Stay,
            };
            caps.customArmingOperations = new
                List<string> { cNight };
            // Panel arming requests are routed to the private handlers below, which translate them
            // into owner commands.
            caps.onSetArmingMode = setArmingMode;
            caps.onSetCustomArmingMode = setCustomArmingMode;
            SOLNOTECSecuritySystemAreaContainer areas =
                Capabilities.securitySystemAreaContainer;
            // Area support is switched off, so arming applies only to the whole system.
            areas.hasAreas = false;
            areas.hasSetArmingMode = false;
            areas.hasSetCustomArmingMode = false;
            // Status is still empty at this point, so this first update takes the unknown-status
            // branch and leaves the arming mode as set by the base class.
            update();
            isInitialized = true;
        }

        /// <summary>
        /// Sets the status; empty values are ignored. Entering a disarmed
        /// status clears the alert.
        /// </summary>
        public void take(string status)
        {
            onConsole?.Invoke("HubitatSafetyMonitor take " + status);
            if (String.IsNullOrEmpty(status))
                return;
            lock (statusLock)
            {
                // The alert is cleared only on a change from armed to disarmed. For example, going
                // from "armedAway" to "disarmed" clears "intrusion", while a repeated "disarmed"
                // leaves the alert unchanged.
                if (Disarmed(status) && !Disarmed(Status))
                    Alert = String.Empty;
                Status = status;
            }
        }

        private static Boolean Disarmed(string status)
        {
            return status == "disarmed" || status == "allDisarmed";
        }

        /// <summary>
        /// Sets the alert; empty and "arming" are ignored, "cleared" clears
        /// it, "banishment" clears only an "intrusion" alert.
        /// </summary>
        public void alert(string value)
        {
            onConsole?.Invoke("HubitatSafetyMonitor alert " + value);
            // An "arming" alert is ignored and never stored, so it cannot raise isAlarmActive.
            if (String.IsNullOrEmpty(value) || value == "arming")
                return;
            lock (statusLock)
            {
                if (value == "cleared")
                {
                    Alert = String.Empty;
                    return;
                }
                // banishment clears an "intrusion" alert but leaves any other alert, such as
                // "fire", in place.
                if (value == "banishment")
                {
                    if (Alert == "intrusion")
                        Alert = String.Empty;
                    return;
                }
                // Any other value replaces the previous alert.
                Alert = value;
            }
        }

        /// <summary>
        /// Applies Status/Alert to the security capabilities; an unknown
        /// status is logged and leaves the arming mode unchanged.
        /// </summary>
        public void update()
        {
            onConsole?.Invoke("HubitatSafetyMonitor update " +
                Status + " " + Alert);
            try
            {
                isAvailable = Owner.isOnline;
                string status;
                string alert;
                // Both values are copied under one lock so the flags below come from one
                // consistent pair, even if take() or alert() runs at the same time.
                lock (statusLock)
                {
                    status = Status;
                    alert = Alert;
                }
                SOLNOTECSecuritySystem ss = Capabilities.securitySystem;
                // For example, "armingNight" turns the exit delay on and selects the custom night
                // mode, while "armedNight" turns the delay off but keeps the same mode.
                ss.isExitDelayActive =
                    status.StartsWith("arming");
                switch (status)
                {
                    case "armingAway":
                    case "armedAway":
                        ss.armingMode = SOLNOTECSecuritySystemArmingMode.Away;
                        ss.customArmingMode = String.Empty;
                        break;
                    case "armingHome":
                    case "armedHome":
                        ss.armingMode = SOLNOTECSecuritySystemArmingMode.Stay;
                        ss.customArmingMode = String.Empty;
                        break;
                    case "armingNight":
                    case "armedNight":
                        ss.armingMode = SOLNOTECSecuritySystemArmingMode.Custom;
                        ss.customArmingMode = cNight;
                        break;
                    case "disarmed":
                    case "allDisarmed":
                        ss.armingMode =
                            SOLNOTECSecuritySystemArmingMode.Disarmed;
                        ss.customArmingMode = String.Empty;
                        break;
                    // An unrecognized status leaves armingMode and customArmingMode at their
                    // previous values. The delay and alarm flags are still recomputed.
                    default:
                        onConsole?.Invoke("HubitatSafetyMonitor status " +
                            status + " unknown, arming mode kept");
                        break;
                }
                // For example, an alert of "intrusion-pending" sets the entry delay but leaves the
                // burglar and general alarms off. A plain "intrusion" sets both alarms.
                Boolean entry = alert.EndsWith("pending");
                ss.isEntryDelayActive = entry;
                ss.isBurglarAlarmActive =
                    !entry && alert.StartsWith("intrusion");
                // Fire matches only the exact alert "fire". It is not suppressed by the entry
                // test.
                ss.isFireAlarmActive = alert == "fire";
                // Every non-empty alert except a pending one sets the general alarm flag,
                // including alerts not mapped to a specific alarm.
                ss.isAlarmActive = !entry && alert != String.Empty;
            }
            catch (Exception ex)
            {
                onException?.Invoke(
                    "HubitatSafetyMonitor update " + ID, ex);
            }
        }

        /// <summary>
        /// Arms or disarms the safety monitor.
        /// </summary>
        private void setArmingMode
        (
            SOLNOTECSecuritySystemArmingOperation value,
            string secretCode
        )
        {
            onConsole?.Invoke(String.Format(
                "HubitatSafetyMonitor setArmingMode {0}",
                value));
            // Vacation is sent as away. Stay and any other operation not listed are sent as
            // armHome.
            switch (value)
            {
                case SOLNOTECSecuritySystemArmingOperation.Disarm:
                    Owner.setHsm("disarm");
                    break;
                case SOLNOTECSecuritySystemArmingOperation.Away:
                case SOLNOTECSecuritySystemArmingOperation.Vacation:
                    Owner.setHsm("armAway");
                    break;
                default:
                    Owner.setHsm("armHome");
                    break;
            }
        }

        private void setCustomArmingMode
        (
            string value,
            string secretCode
        )
        {
            onConsole?.Invoke("HubitatSafetyMonitor setCustomArmingMode " +
                value);
            // only the Night mode is a custom arm; others are ignored.
            if (value == cNight)
                Owner.setHsm("armNight");
        }
    }
}
