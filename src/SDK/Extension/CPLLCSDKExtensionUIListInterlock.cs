/*
 * A button list with one selected entry at a time: Current is the selected name, shown as the
 * property item + ".current"; selecting a name not in the list clears it.
 */
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int order, string item, int number) : base(owner, coverType, order, item, number)
        {
        }

        /// <summary>The selected entry's name, null when none.</summary>
        public string? Current { get; private set; }

        public void setMode(string mode)
        {
            Current = names.Contains(mode) ? mode : null;
            owner.Base.show(item + ".current", Current ?? string.Empty);
        }
    }
}
