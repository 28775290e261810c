/*
 * Makes the button list device use an interlock list: the overridden factory builds a
 * CPLLCSDKExtensionUIListInterlock, and both Current and setMode reach it by casting the inherited
 * _list field. The factory and setMode each write a line to onConsole first, but only when a
 * handler is attached.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A SOLNOTEC List Button Device Class specialized for Interlock Mode.
    /// </summary>
    /// <seealso cref="SOLNOTEC.SDK.Device.CPLLCSDKDeviceButtonList" />
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="CPLLCSDKDeviceListInterlock"/> class.
        /// </summary> 
        /// <param name="owner">The owner.</param>
        /// <param name="device">The device.</param>
        /// <param name="item">The item.</param>
        /// <param name="number">The number.</param>
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
        {
        }

        /// <summary>
        /// Creates the interlock list.
        /// </summary>
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            // Logs only the device name and item.
            onConsole?.Invoke(string.Format("List[{0}].{1}", GetDevice().Name, item));

            // Current and setMode work only with this concrete type. Any other list here would
            // make Current return an empty string and setMode do nothing.
            return new CPLLCSDKExtensionUIListInterlock(GetPanel(), GetConfig().coverType, 100, item, number);
        }

        /// <summary>
        /// Gets the current.
        /// </summary>
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

        /// <summary>
        /// Sets the mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void setMode(string mode)
        {
            // The mode is logged even when _list is null or not an interlock list. In that case
            // the forwarding call below does nothing.
            onConsole?.Invoke("xxx.Interlock." + GetDevice().Name + " " + mode);

            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
