/*
 * Presents a device of buttons as a list at the host: the rows' first elements are the button
 * names; a press from the host goes to the device with its row, a press made at the device is
 * told to the host, and for a device with a current entry the interlock list selects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceButtonList
    {
        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECListButtonsDevice device;
        /// <summary>The rows; replaced whole, never changed in place.</summary>
        private List<string[]> items = new List<string[]>();

        public Action<string>? onConsole;
        protected CPLLCSDKExtensionUIButtonList? _list;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            // Set before newList, which an override builds from them.
            this.owner = owner;
            this.device = device;
            _list = newList(item, number);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number) => new CPLLCSDKExtensionUIButtonList(GetPanel(), GetConfig().coverType, 100, item, number);

        public SOLNOTECListButtonsDevice GetDevice() => device;

        public ICPLLCOwner GetPanel() => owner;

        public CPLLCSDKDeviceSettings GetConfig() => owner.Settings;

        public void setItems(List<string[]> items)
        {
            this.items = new List<string[]>(items);
            onConsole?.Invoke($"List[{device.Name}].setItems {this.items.Count}");
            _list?.setItems(this.items.Select(row => row.Length > 0 ? row[0] : string.Empty).ToList());
            owner.Entity.RaiseDefinitionChangedEvent();
        }

        /// <summary>
        /// Registers the press action: a press at index i goes to the device with row i.
        /// </summary>
        public void Link()
        {
            _list?.establish(index =>
            {
                List<string[]> rows = items;
                if (index >= rows.Count) return;
                onConsole?.Invoke($"List[{device.Name}].press {index}");
                try { device.setPress(index, rows[index]); }
                catch (Exception e) { onConsole?.Invoke($"List[{device.Name}].press {index} failed: {e.Message}"); }
            });
        }

        /// <summary>
        /// A press made at the device itself.
        /// </summary>
        public void pressedAtDevice(int index) => _list?.pressed(index);

        /// <summary>
        /// Selects the device's current entry in an interlock list; a current index out of range
        /// leaves the selection as it is.
        /// </summary>
        public void update()
        {
            List<string[]> rows = items;
            if (!device.hasCurrent || device.current < 0 || device.current >= rows.Count) return;
            string[] row = rows[device.current];
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(row.Length > 0 ? row[0] : string.Empty);
        }
    }
}
