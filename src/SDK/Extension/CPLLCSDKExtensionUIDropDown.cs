/*
 * A drop-down of choices on a page: the value, the choices (joined with "|") and whether it can
 * be used are properties of the owner; an action of the drop-down's name makes a choice. A choice
 * can be kept in a configuration item (hasSave) and can raise a host event of its own
 * (hasChoiceEvents), named SequenceName + "." + the choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIDropDown
    {
        public const string cChoices = "Choices";
        public const string cEnabled = "Enabled";

        private readonly ICPLLCOwner owner;
        private readonly string name;
        private string label;
        private List<string> choices = new List<string>();
        private List<string> declared = new List<string>();
        private string value = string.Empty;
        private bool enabled = true;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;
        public Action<string>? onValueChanged;

        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, string name, int order, CPLLCSDKDeviceSettings settings)
        {
            this.owner = owner;
            this.name = name;
            label = name;
            SequenceName = name;
        }

        /// <summary>The prefix of the choice events.</summary>
        public string SequenceName { get; set; }
        public bool hasChoiceEvents { get; set; }
        public bool hasSave { get; set; }

        public void setAvailable(List<string> values) => choices = new List<string>(values);

        public void updateAvailable(List<string> values)
        {
            setAvailable(values);
            owner.Base.show(name + cChoices, string.Join("|", choices));
        }

        public void setValue(string value)
        {
            this.value = value ?? string.Empty;
            owner.Base.show(name, this.value);
        }

        /// <summary>
        /// Shows a value without passing it on as a choice.
        /// </summary>
        public void showValue(string value) => setValue(value);

        public void initializeUI(string label)
        {
            this.label = label;
            owner.Base.show(name, value);
            owner.Base.show(name + cChoices, string.Join("|", choices));
            owner.Base.show(name + cEnabled, enabled);
        }

        public void updateUI(bool enabled, bool available)
        {
            this.enabled = enabled && available;
            owner.Base.show(name + cEnabled, this.enabled);
        }

        /// <summary>
        /// The drop-down with a line per choice.
        /// </summary>
        public string createUI(int indent)
        {
            string pad = new string(' ', Math.Max(0, indent));
            string id = WebUtility.HtmlEncode(name);
            string ui = $"{pad}<dropDown label=\"{WebUtility.HtmlEncode(label)}\" property=\"{id}\" action=\"{id}\" enabled=\"{id}{cEnabled}\">\n";
            foreach (string choice in choices) ui += $"{pad}   <option>{WebUtility.HtmlEncode(choice)}</option>\n";
            return ui + pad + "</dropDown>\n";
        }

        public void establishAttributes()
        {
            if (hasSave) owner.configuration.addString(name, name, "Last choice", string.Empty, false);
        }

        /// <summary>
        /// The saved choice when there is one, else value.
        /// </summary>
        public void retrieveAttributes(string value)
        {
            string? saved = hasSave ? owner.configuration.getString(name) : null;
            setValue(string.IsNullOrEmpty(saved) ? value : saved);
        }

        public void establishProperties()
        {
            owner.Base.show(name, value);
            owner.Base.show(name + cChoices, string.Join("|", choices));
            owner.Base.show(name + cEnabled, enabled);
        }

        public void establishActions()
        {
            SOLNOTECAction.KV(owner, name, label).onExecuted += (n, parameters) =>
            {
                try
                {
                    choose(parameters.TryGetValue(CPLLCSDKPlatformExtension.cValue, out DriverEntityValue? v) ? v.ToString() : string.Empty);
                }
                catch (Exception e) { onException?.Invoke($"{name}.action", e); }
            };
        }

        /// <summary>
        /// Declares an event per choice, dropping those declared before.
        /// </summary>
        public void establishEvents()
        {
            if (!hasChoiceEvents) return;
            foreach (string e in declared) SOLNOTECEvent.Remove(owner, e);
            declared = choices.Select(c => SequenceName + "." + c).ToList();
            foreach (string e in declared) owner.Entity.AddEvent(e);
        }

        public void Dispose() => onConsole?.Invoke($"{name}.Dispose");

        /// <summary>
        /// A value that is not among the choices is ignored.
        /// </summary>
        private void choose(string choice)
        {
            onConsole?.Invoke($"{name}.choose {choice}");
            if (!choices.Contains(choice)) return;
            setValue(choice);
            if (hasSave) owner.configuration.take(new Dictionary<string, DriverEntityValue?> { [name] = choice });
            if (hasChoiceEvents) owner.Entity.RaiseEvent(SequenceName + "." + choice, choice);
            onValueChanged?.Invoke(choice);
        }
    }
}
