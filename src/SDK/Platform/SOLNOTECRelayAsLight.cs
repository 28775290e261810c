using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.Modules;
using Crestron.DeviceDrivers.SDK.DeviceApis;
using Crestron.DeviceDrivers.SDK.EntityModel.Shades;
using Crestron.DeviceDrivers.SDK.EntityModel.Customization;
using Crestron.DeviceDrivers.SDK.EntityModel.Lighting;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Attributes.DeviceDrivers;
using Crestron.DeviceDrivers.EntityModel.Data;
using SimplSharpHelperInterface;

using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform.Interfaces.UC;

namespace SOLNOTEC.SDK.Platform
{
    public class SOLNOTECRelayAsLight: BaseClass.SOLNOTECLightDevice
    {
        /// <summary>
        /// The wrapped relay, set once in the constructor through the private Relay setter.
        /// </summary>
        private BaseClass.SOLNOTECRelayDevice? Rel_Relay;

        public SOLNOTECRelayAsLight(BaseClass.SOLNOTECRelayDevice relay)
        {
            Relay = relay;
            
            ID = relay.ID;
            Name = relay.Name;
            
            Manufacturer = relay.Manufacturer;
            Model = relay.Model;
            SerialNumber = relay.SerialNumber;
            
            Address = relay.Address;
            
            hasPolling = relay.hasPolling;
            pollingSeconds = relay.pollingSeconds;
            pollingMin = relay.pollingMin;
            pollingMax = relay.pollingMax;
            
            // Never dimmable: setI only switches the relay on or off.
            isDimmable = false;
            isInitialized = true;

            // Shares the relay's console delegate, so both report through the same output.
            onConsole = relay.onConsole;
            sync(); }

        public BaseClass.SOLNOTECRelayDevice Relay { get => Rel_Relay; private set => Rel_Relay = value; }
        /// <summary>
        /// Call after the relay changes to copy its current name, on state and availability into
        /// this light.
        /// </summary>
        public void sync()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECRelayAsLight)}.{nameof(sync)} device='{Relay.Name}', on={Relay.isOn}");

            Name = Relay.Name;
            isOn = Relay.isOn;
            isAvailable = Relay.isAvailable;
            I = Relay.isOn ? 1 : 0; }

        public override void setOn()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECRelayAsLight)}.{nameof(setOn)} device='{Name}'");

            Relay.setOn(); }
        public override void setOff()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECRelayAsLight)}.{nameof(setOff)} device='{Name}'");

            Relay.setOff(); }
        public override void setI()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECRelayAsLight)}.{nameof(setI)} device='{Name}', I={I}");

            if(I > 0) Relay.setOn(); else Relay.setOff(); }

        public override void pollingUpdate()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECRelayAsLight)}.{nameof(pollingUpdate)} device='{Name}'");
            // Polling is left to the relay itself.
            Relay.pollingUpdate(); } } }
