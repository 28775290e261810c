/*
 * The security family: a device with a security system and an area container among its
 * capabilities. Every feature flag starts on; a device turns off those it lacks. The device
 * builds its own alarm model and page for the paired device that presents it.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.EntityModel;

namespace SOLNOTEC.BaseClass.EntityModel
{
    /// <summary>
    /// A security device carries one capabilities object for its whole life. securitymodel and
    /// securitypage each build a new object on every call, passing the owner and this device.
    /// </summary>
    public class SOLNOTECSecuritySystemDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECSecurityCapabilities Capabilities { get; } = new SOLNOTECSecurityCapabilities();

        public CPLLCSDKDeviceSecuritySystem securitymodel(ICPLLCOwner owner) => new CPLLCSDKDeviceSecuritySystem(owner, this);

        public CPLLCSDKDeviceSecurity securitypage(ICPLLCOwner owner) => new CPLLCSDKDeviceSecurity(owner, this);
    }

    /// <summary>
    /// Groups the flags for the system itself and for its area container. Both are created with the
    /// capabilities object and can't be replaced.
    /// </summary>
    public class SOLNOTECSecurityCapabilities
    {
        public SOLNOTECSecuritySystem securitySystem { get; } = new SOLNOTECSecuritySystem();
        public SOLNOTECSecuritySystemAreaContainer securitySystemAreaContainer { get; } = new SOLNOTECSecuritySystemAreaContainer();
    }

    /// <summary>
    /// The has flags start true and the state flags start false. The lists and callbacks stay null
    /// until a device sets them, so readers must allow for null.
    /// </summary>
    public class SOLNOTECSecuritySystem
    {
        public bool hasEmulatedFunctionButtons { get; set; } = true;
        public bool hasEmulatedIndicatorLights { get; set; } = true;
        public bool hasTriggerFunctionButton { get; set; } = true;
        public bool hasIsMedicalAlarmActive { get; set; } = true;
        public bool hasIsPowerFailure { get; set; } = true;
        public bool hasIsReady { get; set; } = true;
        public bool hasIsTamperAlarmActive { get; set; } = true;
        public bool hasIsTelcoFailure { get; set; } = true;
        public bool hasIsBurglarAlarmActive { get; set; } = true;
        public bool hasIsFireAlarmActive { get; set; } = true;
        public bool hasIsAlarmActive { get; set; } = true;
        public bool hasIsExitDelayActive { get; set; } = true;
        public bool hasIsEntryDelayActive { get; set; } = true;
        public bool hasSupportedArmingOperations { get; set; } = true;
        public bool hasSetCustomArmingMode { get; set; } = true;
        public bool hasArmingMode { get; set; } = true;
        /// <summary>
        /// Null and empty differ here: null means the list was never given.
        /// </summary>
        public List<SOLNOTECSecuritySystemArmingOperation>? supportedArmingOperations { get; set; }
        public List<string>? customArmingOperations { get; set; }
        /// <summary>
        /// The setter callbacks take the requested operation or custom mode name, plus an optional
        /// extra string. Nothing here calls them.
        /// </summary>
        public Action<SOLNOTECSecuritySystemArmingOperation, string?>? onSetArmingMode { get; set; }
        public Action<string, string?>? onSetCustomArmingMode { get; set; }
        public bool isExitDelayActive { get; set; }
        public bool isEntryDelayActive { get; set; }
        public bool isAlarmActive { get; set; }
        public bool isBurglarAlarmActive { get; set; }
        public bool isFireAlarmActive { get; set; }
        public bool isMedicalAlarmActive { get; set; }
        public bool isTamperAlarmActive { get; set; }
        public bool isReady { get; set; }
        public bool isPowerFailure { get; set; }
        public bool isTelcoFailure { get; set; }
        public SOLNOTECSecuritySystemArmingMode armingMode { get; set; }
        /// <summary>
        /// Stays null until a device sets it.
        /// </summary>
        public string? customArmingMode { get; set; }
    }

    /// <summary>
    /// All three flags start true, the same as the system's own flags.
    /// </summary>
    public class SOLNOTECSecuritySystemAreaContainer
    {
        public bool hasAreas { get; set; } = true;
        public bool hasSetArmingMode { get; set; } = true;
        public bool hasSetCustomArmingMode { get; set; } = true;
    }

    /// <summary>
    /// Off is the unset value a system starts with.
    /// </summary>
    public enum SOLNOTECSecuritySystemArmingMode { Off, Disarmed, Away, Stay, ForceAway, ForceStay, Custom }

    /// <summary>
    /// Disarm is the first member, so it is the default value of this type.
    /// </summary>
    public enum SOLNOTECSecuritySystemArmingOperation { Disarm, Away, Stay, Vacation, ForceAway, AwayInstant, ForceAwayInstant, ForceAwayBypass, ForceStay, StayInstant, ForceStayInstant }

    /// <summary>
    /// Names the settings object a class is exposed as, e.g. "webConfigurable".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SOLNOTECApiAttribute : Attribute
    {
        /// <summary>
        /// AttributeUsage limits this attribute to classes, and the name is fixed at construction.
        /// </summary>
        public SOLNOTECApiAttribute(string name) { Name = name; }

        public string Name { get; }
    }
}
