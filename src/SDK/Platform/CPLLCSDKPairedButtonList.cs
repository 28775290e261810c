/*
 * Pairs a list of buttons, or of entries with a current one such as the location modes, through
 * an SDK button list (an interlock list when the device has a current entry). A press from the
 * host reaches the device; a press at the device reaches the list.
 */
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedButtonList : CPLLCSDKPlatformExtension
    {
        private readonly CPLLCSDKDeviceButtonList list;
        private readonly string icon;

        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform platform, SOLNOTECListButtonsDevice device, string title, string? icon, string? label, int number, bool testing, List<string[]> items)
            : base(platform, device, testing, "Buttons")
        {
            this.icon = icon ?? "iconList";
            if (label != null) _name = label;
            list = device.hasCurrent ? new CPLLCSDKDeviceListInterlock(this, device, title, number) : new CPLLCSDKDeviceButtonList(this, device, title, number);
            list.onConsole = toConsole;
            list.setItems(items);
        }

        public override void Link()
        {
            show(SOLNOTECInterface.ipValueIcon, icon);
            list.Link();
        }

        public override void Update() => list.update();

        /// <summary>
        /// Replaces the entries, e.g. after the device's buttons or modes changed.
        /// </summary>
        public void setItems(List<string[]> items) => list.setItems(items);

        public void pressedAtDevice(int index) => list.pressedAtDevice(index);
    }
}
