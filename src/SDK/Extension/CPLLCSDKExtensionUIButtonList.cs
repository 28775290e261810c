/*
 * A list of named buttons shown at the host: the names (joined with "|") and their count are
 * properties of the owner, item + ".items" and item + ".count"; the action item + ".press" takes
 * the index of the pressed button, and the event item + ".pressed" tells the host of a press.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly ICPLLCOwner owner;
        protected readonly string item;
        /// <summary>The button names; replaced whole, never changed in place.</summary>
        protected List<string> names = new List<string>();

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int order, string item, int number)
        {
            this.owner = owner;
            this.item = item;
        }

        public void setItems(List<string> names)
        {
            this.names = new List<string>(names);
            owner.Base.show(item + ".items", string.Join("|", this.names));
            owner.Base.show(item + ".count", this.names.Count);
        }

        /// <summary>
        /// Declares the pressed event and registers the press action: an index in range calls pressed.
        /// </summary>
        public void establish(Action<int> onPress)
        {
            owner.Entity.AddEvent(item + ".pressed");
            SOLNOTECAction.KV(owner, item + ".press", "Press").onExecuted += (n, parameters) =>
            {
                string text = parameters.TryGetValue(CPLLCSDKPlatformExtension.cValue, out DriverEntityValue? v) ? v.ToString() : string.Empty;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) && index >= 0 && index < names.Count) onPress(index);
            };
        }

        /// <summary>
        /// Tells the host the button at index was pressed.
        /// </summary>
        public void pressed(int index) => owner.Entity.RaiseEvent(item + ".pressed", index.ToString(CultureInfo.InvariantCulture));
    }
}
