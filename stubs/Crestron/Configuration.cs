/*
 * Stand-in for the host SDK (Crestron Home): the data-driven configuration a driver defines and
 * the controller through which the host applies the values a user typed in its setup.
 */
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public class ConfigurationItem
    {
        public string Id { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>string, long, bool, choice, step or info.</summary>
        public string Type { get; set; } = "string";
        public DriverEntityValue? DefaultValue { get; set; }
        public bool Required { get; set; }
        public bool ReadOnly { get; set; }
        public string? Step { get; set; }
        public List<string> Choices { get; } = new List<string>();
    }

    public class ConfigurationDefinition
    {
        public List<ConfigurationItem> Items { get; } = new List<ConfigurationItem>();
    }

    public class DataDrivenConfigurationArgs
    {
        public ConfigurationDefinition Definition { get; } = new ConfigurationDefinition();
    }

    /// <summary>
    /// Item id to message, for the items the host marks in its setup.
    /// </summary>
    public class ConfigurationItemErrors
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) { Errors = new Dictionary<string, string>(errors); }

        public IReadOnlyDictionary<string, string> Errors { get; }
    }

    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { NewDevice, UpdateChanges }

        protected DataDrivenConfigurationController(DataDrivenConfigurationArgs args) { Args = args; }

        public DataDrivenConfigurationArgs Args { get; }

        /// <summary>
        /// What the host calls when the user applies a step of the setup.
        /// </summary>
        public ConfigurationItemErrors? ApplyConfiguration(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
            => ApplyConfigurationItemValues(action, stepId, values);

        protected abstract ConfigurationItemErrors? ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
    }

    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        public delegate ConfigurationItemErrors? ApplyConfigurationItemValuesFunc(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);

        private readonly ApplyConfigurationItemValuesFunc func;

        public DelegateDataDrivenConfigurationController(DataDrivenConfigurationArgs args, ApplyConfigurationItemValuesFunc func) : base(args) { this.func = func; }

        protected override ConfigurationItemErrors? ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
            => func(action, stepId, values);
    }
}
