/*
 * The title of a page: a configuration item of the owner, "screenTitle", defaulting to the
 * device's name, whose non-blank value becomes the page title in the settings.
 */
using System;
using SOLNOTEC.BaseClass.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Call establishAttributes before retrieveAttributes, since retrieveAttributes reads back the
    /// item that establishAttributes registers. The title it reads is written into the settings
    /// object passed to the constructor, so the caller holding those settings sees the change.
    /// </summary>
    public class CPLLCSDKExtensionUIScreen
    {
        public const string ioTitle = "screenTitle";

        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECSecuritySystemDevice device;
        private readonly CPLLCSDKDeviceSettings settings;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;

        public CPLLCSDKExtensionUIScreen(ICPLLCOwner owner, SOLNOTECSecuritySystemDevice device, CPLLCSDKDeviceSettings settings, int order)
        {
            this.owner = owner;
            this.device = device;
            this.settings = settings;
        }

        public void establishAttributes()
        {
            onConsole?.Invoke($"Screen.{device.Name}.establishAttributes");
            owner.configuration.addString(ioTitle, "Page Title", "Title shown on the page", device.Name, false);
        }

        public void retrieveAttributes()
        {
            // The value is declared nullable, and the whitespace check below handles null as well
            // as blank.
            string? title = owner.configuration.getString(ioTitle);
            // A blank value such as "  " leaves uiTitle as it was rather than clearing it, while "
            // Lobby " is stored as "Lobby".
            if (!string.IsNullOrWhiteSpace(title)) settings.uiTitle = title.Trim();
            // Logs the title now in effect, which is the earlier one when the stored value was
            // blank.
            onConsole?.Invoke($"Screen.{device.Name}.retrieveAttributes {settings.uiTitle}");
        }

        public void Dispose() => onConsole?.Invoke($"Screen.{device.Name}.Dispose");
    }
}
