/*
 * Pairs a relay device as a binary sensor backed by an SDK relay extension. Configuration follows
 * the same sequence as other paired devices, but after initialization it also pushes a first
 * update, polls the device once when it supports polling and sends every stored live text. Live
 * texts are string arrays whose first element is the title and third is the text; setDisplay
 * changes one by title and pushes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Attributes.DeviceDrivers;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.DeviceApis;
using Crestron.DeviceDrivers.SDK.EntityModel.GenericContainer;
using Crestron.DeviceDrivers.SDK.EntityModel.Lighting;
using Crestron.DeviceDrivers.SDK.EntityModel.Shades;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Modules;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform.Interfaces.UC;
using SOLNOTEC.SDK.Platform.Interfaces;
using Crestron.DeviceDrivers.EntityModel.Exceptions;

namespace SOLNOTEC.SDK.Platform
{
    #region CPLLCSDKPairedBinarySensor Class
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    {
        private BaseClass.SOLNOTECRelayDevice? Rel_Device;                 // SOLNOTEC Device
        private CPLLCSDKDeviceRelay? Rel_Sensor;              // SDK Extention
        /// <summary>
        /// Each entry is read as [0] title and [2] current text; setDisplay and _setLiveTexts rely
        /// on that layout.
        /// </summary>
        private readonly List<string[]> liveTexts = new();
        public Action<CPLLCSDKPairedBinarySensor>? onApplied;             // platform defined action on applied

        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform platform, BaseClass.SOLNOTECRelayDevice sensor, bool testing, string? textOn, string? textOff)
            : base(platform, sensor, testing, platform.useNativeSensors ? "Sensor" : cExtension)
        {
            _DEVICE(sensor);
            _SENSOR(new CPLLCSDKDeviceRelay(this, sensor, textOn, textOff));
            liveTexts.Add(new[] { "On Text", "textOn", textOn ?? "On" });
            liveTexts.Add(new[] { "Off Text", "textOff", textOff ?? "Off" }); }

        private BaseClass.SOLNOTECRelayDevice? _DEVICE()             // SOLNOTEC Device
        {
            return Rel_Device; }
        private void _DEVICE(BaseClass.SOLNOTECRelayDevice value)
        {
            Rel_Device = value; }
        private CPLLCSDKDeviceRelay? _SENSOR()                       // SDK Sensor Extension
        {
            return Rel_Sensor; }
        private void _SENSOR(CPLLCSDKDeviceRelay value)
        {
            Rel_Sensor = value; }
        
        /// <summary>
        /// Exposes the paired relay device.
        /// </summary>
        public SOLNOTEC.BaseClass.SOLNOTECRelayDevice Sensor => _DEVICE();

        public override string ToString()
        {
            return $"SDK.PairedSensor: {_DEVICE().Name}"; }

        public override void updateDevice(BaseClass.SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedBinarySensor)}.{nameof(updateDevice)} for device = '{_DEVICE().Name}'");
            // A device that is not a relay device fails the cast with InvalidCastException.
            _DEVICE((BaseClass.SOLNOTECRelayDevice)device); }
        public override void Link()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedBinarySensor)}.{nameof(Link)} for: '{_DEVICE().Name}', isTesting={isTesting}");
            
            _name = _DEVICE().Name;
            // Handlers are set before Link, so messages and failures raised while linking are
            // routed.
            _SENSOR().onConsole = toConsole;
            _SENSOR().onException = onException;
            _SENSOR().Link(); }
        #region CPLLCSDKPlatformExtension overrides
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedBinarySensor)}.{nameof(ApplyConfigurationItems)} for '{_DEVICE().Name}', action={action}, stepId={stepId}");

            // The final step needs no work and returns null.
            if(stepId == "end_step") return null;
            base.ApplyConfigurationItems(action, stepId, values);
            // Setup runs only when eDict is empty; otherwise only the base handling above takes
            // place.
            if(eDict.Count == 0)
            {
                _SENSOR().RetrieveAttributes();
                _SENSOR().establishActions();
                _SENSOR().establishEvents();
                _SENSOR().handleInitialization();
                // A first update is pushed right after initialization, before listeners learn the
                // definition changed.
                _SENSOR().update();
                RaiseDefinitionChangedEvent(); 
                onEnd();

                // Devices with polling are polled once right after setup.
                if(_DEVICE().hasPolling) _DEVICE().pollingUpdate();
                // Stored texts are sent only after the definition and onEnd, so they follow the
                // completed setup.
                _setLiveTexts();

                onApplied?.Invoke(this); }
            return handleApplyConfigurationItemsReturn(); }
        public override void Update()
        {
            _SENSOR().update(); }
        public override void onInitialize()
        {
            _SENSOR().updateUIInitialize(); }
        public override void onUpdate()
        {
            _SENSOR().updateUI(); }
        #endregion

        public bool deviceEvent(string name)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedBinarySensor)}.({_DEVICE()?.Name}).{nameof(deviceEvent)} name='{name}'");
            // Returns false when no sensor extension is set.
            return _SENSOR()?.deviceEvent(name) ?? false; }

        public void setDisplay(string title, string text)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedBinarySensor)}.({_DEVICE()?.Name}).{nameof(setDisplay)} title='{title}' text='{text}'...");

            // An unknown title leaves everything unchanged; a null text is stored as empty, e.g.
            // setDisplay(Battery, null) sets item[2] to empty and pushes it.
            string[] item = liveTexts.FirstOrDefault(m => m[0] == title);
            if(item == null) return;
            item[2] = text ?? string.Empty;
            configuration?.setLive(item[0], item[2]); }

        private void _setLiveTexts()
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKPairedBinarySensor)}.({_DEVICE()?.Name}).{nameof(_setLiveTexts)} count={liveTexts.Count}...");

            // Resends every stored title and text; nothing is sent while configuration is null.
            foreach(string[] title in liveTexts) configuration?.setLive(title[0], title[2]); } } }
    #endregion
