/*
 * A switch that turns a page on and off: a bool configuration item and a bool property of the
 * same name, and an action that sets it ("true" or "false") and reports the change.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIEnableDisable
    {
        private readonly ICPLLCOwner owner;
        private readonly string name;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;
        public Action<bool>? onValueChanged;

        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner, string name, int order)
        {
            this.owner = owner;
            this.name = name;
        }

        public bool State { get; private set; } = true;

        public void initializeUI() => owner.Base.show(name, State);

        public void establishAttributes()
        {
            onConsole?.Invoke($"{name}.establishAttributes");
            owner.configuration.addString(name, "Enabled", "The page is enabled (true or false)", "true", false);
        }

        /// <summary>
        /// A stored value that is not true or false leaves the state as it is.
        /// </summary>
        public void retrieveAttributes()
        {
            if (bool.TryParse(owner.configuration.getString(name), out bool value)) State = value;
            onConsole?.Invoke($"{name}.retrieveAttributes {State}");
        }

        public void establishProperties() => owner.Base.show(name, State);

        public void establishActions()
        {
            SOLNOTECAction.KV(owner, name, "Enable or Disable").onExecuted += (n, parameters) =>
            {
                try
                {
                    string text = parameters.TryGetValue(CPLLCSDKPlatformExtension.cValue, out DriverEntityValue? v) ? v.ToString() : string.Empty;
                    onConsole?.Invoke($"{name}.action {text}");
                    if (!bool.TryParse(text, out bool value)) return;
                    State = value;
                    owner.Base.show(name, State);
                    onValueChanged?.Invoke(value);
                }
                catch (Exception e) { onException?.Invoke($"{name}.action", e); }
            };
        }

        public void establishEvents() => onConsole?.Invoke($"{name}.establishEvents");

        public void Dispose() => onConsole?.Invoke($"{name}.Dispose");
    }
}
