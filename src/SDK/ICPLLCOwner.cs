/*
 * What a page, a list or a model needs of the paired device that owns it: its settings, its
 * properties, its entity at the host, its configuration node and its state (testing, licensed,
 * enabled, initialized). A paired device (CPLLCSDKPlatformExtension) is such an owner.
 */
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK
{
    public interface ICPLLCOwner
    {
        CPLLCSDKDeviceSettings Settings { get; }
        bool isTesting { get; }
        CPLLCSDKPlatformExtension Base { get; }
        IDictionary<string, ICPLLCProperty> Properties { get; }
        bool isInitialized { get; set; }
        bool initializing { get; }
        bool isLicensed { get; }
        bool isEnabled { get; set; }
        CPLLCIO configuration { get; }
        BaseDriverEntity Entity { get; }

        /// <summary>
        /// Starts defining the owner's own configuration items, with reset dropping those defined before.
        /// </summary>
        void beginExtension(bool reset);

        /// <summary>
        /// Ends the definition: the host applies the items through func.
        /// </summary>
        void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
    }

    /// <summary>
    /// A named value of an owner that the host shows.
    /// </summary>
    public interface ICPLLCProperty
    {
        string Name { get; }
    }

    /// <summary>
    /// A page of UI pieces that a paired device presents.
    /// </summary>
    public interface ICPLLCDevicePage
    {
    }

    /// <summary>
    /// The settings of a paired device and of the pieces it presents.
    /// </summary>
    public class CPLLCSDKDeviceSettings
    {
        public string uiTitle { get; set; } = string.Empty;
        public bool hasPin { get; set; }
        /// <summary>The page drives a device, so a choice is sent to it.</summary>
        public bool isDevice { get; set; } = true;
        public bool hasEnableDisable { get; set; }
        public bool isTesting { get; set; }
        public bool hasEvents { get; set; } = true;
        public bool hasHome { get; set; }
        public bool hasRoom { get; set; } = true;
        public bool hasTileOnly { get; set; }
        public string iconOpen { get; set; } = SOLNOTECAttributes.iconOpen;
        public string iconClose { get; set; } = "iconClose";
        /// <summary>A list keeps its last choice across restarts.</summary>
        public bool useSaveState { get; set; } = true;
        /// <summary>How a list is drawn: list or tiles.</summary>
        public string coverType { get; set; } = "list";
    }
}
