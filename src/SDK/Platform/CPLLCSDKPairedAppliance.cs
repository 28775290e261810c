/*
 * Pairs an appliance device with an SDK appliance extension and drives that extension through
 * configuration. Link copies the device name and hands the console and exception handlers to the
 * extension before linking it. When a configuration apply leaves eDict empty, the extension
 * retrieves attributes, sets up actions and events and initializes; then the definition-changed
 * event, onEnd and onApplied follow in that order. Update, initialization and UI refresh calls are
 * passed straight to the extension.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Attributes.DeviceDrivers;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Exceptions;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.DeviceApis;
using Crestron.DeviceDrivers.SDK.EntityModel.Lighting;
using Crestron.DeviceDrivers.SDK.EntityModel.Shades;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Modules;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform.Interfaces.UC;
using SOLNOTEC.SDK.Platform.Interfaces;
using Crestron.DeviceDrivers.SDK.EntityModel.Core;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedAppliance : CPLLCSDKPlatformExtension
    {
        private BaseClass.SOLNOTECApplianceDevice? Rel_Device;                 // SOLNOTEC Device
        private CPLLCSDKDeviceAppliance? Rel_Appliance;               // SDK Extention
        /// <summary>
        /// Called last, after a configuration apply has completed the extension setup.
        /// </summary>
        public Action<CPLLCSDKPairedAppliance>? onApplied;                  // platform defined action on applied

        public CPLLCSDKPairedAppliance(CPLLCSDKPlatform platform, BaseClass.SOLNOTECApplianceDevice appliance, bool testing)
            : base(platform, appliance, testing, "Appliance")
        {
            _UIConvert(appliance.Model, out string categoryId, out string iconId);
            UxCategory = categoryId;
            _DEVICE(appliance);
            _APPLIANCE(new CPLLCSDKDeviceAppliance(this, appliance, categoryId, iconId)); }

        private BaseClass.SOLNOTECApplianceDevice? _DEVICE()             // SOLNOTEC Device
        {
            return Rel_Device; }
        private void _DEVICE(BaseClass.SOLNOTECApplianceDevice value)
        {
            Rel_Device = value; }
        private CPLLCSDKDeviceAppliance? _APPLIANCE()                       // SDK Appliance Extension
        {
            return Rel_Appliance; }
        private void _APPLIANCE(CPLLCSDKDeviceAppliance value)
        {
            Rel_Appliance = value; }
        public override string ToString()
        {
            return $"SDK.PairedAppliance: {_DEVICE().Name}"; }
        /// <summary>
        /// Maps a model name to a UI category and icon after lowercasing it and removing spaces;
        /// e.g. Dish Drawer becomes dishdrawer and maps to Dishwasher, while null or unknown models
        /// get Appliance.
        /// </summary>
        private static void _UIConvert(string model, out string categoryId, out string iconId)
        {
            string id = (model ?? string.Empty).ToLowerInvariant().Replace(" ", string.Empty);
            switch(id)
            {
                case "washer":
                    categoryId = "Washing Machine";
                    iconId = "washer";
                    break;
                case "dryer":
                    categoryId = "Dryer";
                    iconId = "dryer";
                    break;
                case "dishwasher":
                case "dishdrawer":
                    categoryId = "Dishwasher";
                    iconId = "dishwasher";
                    break;
                case "refrigerator":
                    categoryId = "Fridge";
                    iconId = "fridge";
                    break;
                case "freezer":
                    categoryId = "Freezer";
                    iconId = "freezer";
                    break;
                case "range":
                case "oven":
                    categoryId = "Oven";
                    iconId = "oven";
                    break;
                default:
                    categoryId = "Appliance";
                    iconId = "Appliance";
                    break; } }
        /// <summary>
        /// Replaces the held device; a device that is not an appliance device fails the cast with
        /// InvalidCastException.
        /// </summary>
        public override void updateDevice(BaseClass.SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedAppliance)}.{nameof(updateDevice)} for device = '{_DEVICE().Name}'");
            _DEVICE((BaseClass.SOLNOTECApplianceDevice)device); }
        public override void Link()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedAppliance)}.{nameof(Link)} for: '{_DEVICE().Name}', isTesting={isTesting}");
            
            _name = _DEVICE().Name;
            // Handlers are set before Link, so messages and failures raised while linking are
            // routed.
            _APPLIANCE().onConsole = toConsole;
            _APPLIANCE().onException = onException;
            _APPLIANCE().Link(); }

        #region CPLLCSDKPlatformExtension overrides
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedAppliance)}.{nameof(ApplyConfigurationItems)} for '{_DEVICE().Name}', action={action}, stepId={stepId}");

            // The final step needs no work and returns null.
            if(stepId == "end_step") return null;
            base.ApplyConfigurationItems(action, stepId, values);
            // Setup runs only when eDict is empty; otherwise only the base handling above takes
            // place.
            if(eDict.Count == 0)
            {
                // Order is attributes, actions, events, then initialization, all before listeners
                // are told the definition changed.
                _APPLIANCE().RetrieveAttributes();
                _APPLIANCE().establishActions();
                _APPLIANCE().establishEvents();
                _APPLIANCE().handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();
                onApplied?.Invoke(this); }
            return handleApplyConfigurationItemsReturn(); }
        public override void Update()
        {
            _APPLIANCE().update(); }
        public override void onInitialize()
        {
            _APPLIANCE().updateUIInitialize(); }
        public override void onUpdate()
        {
            _APPLIANCE().updateUI(); }
        #endregion

        /// <summary>
        /// Passes an alert name to the extension and returns its result.
        /// </summary>
        public bool alert(string name)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedAppliance)}.{nameof(alert)} '{_DEVICE().Name}' name='{name}'");
            return _APPLIANCE().alert(name); } } }
