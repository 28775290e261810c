/*
 * The base of a device model a paired device presents: it knows the device, the paired device
 * that owns it (its driver at the host) and publishes the device's state through it.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.EntityModel
{
    public class CPLLCSDKDeviceModel
    {
        public CPLLCSDKDeviceModel(ICPLLCOwner owner, SOLNOTECBaseDevice device)
        {
            driver = owner;
            dvc = device;
        }

        public SOLNOTECBaseDevice dvc { get; }
        public ICPLLCOwner driver { get; }
        public Action<string>? onConsole => driver.Base.onConsole;
        public Action<string, Exception>? onException => driver.Base.onException;

        /// <summary>
        /// Publishes the device's state through the paired device.
        /// </summary>
        public void Update() => driver.Base.deviceChanged(dvc);
    }
}
