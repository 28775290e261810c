/*
 * Names and texts of the security page: the properties and icons it shows and the lines it logs.
 * Format texts take the page prefix and the device name first.
 */
namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Every member is a const string, so other assemblies that use one hold their own copy of its
    /// value; after changing a value, rebuild those callers too.
    /// </summary>
    public static class SOLNOTECAppConstants
    {
        public const string cPage = "Page.";
        public const string PAGE_ID = "securityPage";
        public const string uiSecurity = "Security";
        public const string uiEnableDisable = "enableDisable";
        public const string uiSequenceMode = "armingSequence";
        public const string uiTextList = "securityText";

        /// <summary>
        /// cState ends with a space so a state text can follow it directly: cState + cReady reads
        /// "State: Ready".
        /// </summary>
        public const string cState = "State: ";
        public const string cReady = "Ready";
        public const string cNotReady = "Not Ready";
        public const string cAlarmActiveBurglar = "Burglar Alarm";
        public const string cAlarmActiveFire = "Fire Alarm";
        public const string cAlarmActiveMedical = "Medical Alarm";
        public const string cAlarmActiveTamper = "Tamper Alarm";
        public const string cPowerFailure = "Power Failure";
        public const string cTelcoFailure = "Telephone Line Failure";
        public const string cUIModelComa = " ";
        public const string cDisabled = "Disabled";

        /// <summary>
        /// Texts that begin with a dot and have no placeholders are pieces appended after a name;
        /// several, such as cArming and cCode, keep a trailing space for the value written after
        /// them.
        /// </summary>
        public const string cArming = ".arming ";
        public const string cArmingModeNull = " has no custom arming handler";
        /// <summary>
        /// Formatted with three arguments, where the third follows ".arming "; string.Format throws
        /// FormatException when fewer arguments are passed than the highest placeholder needs.
        /// </summary>
        public const string cArmingOperationNull = "{0}{1}.arming {2} has no arming handler";
        public const string cCode = " code ";
        public const string cDisposing = ".Dispose";
        public const string cDropModeChange = ".pending ";
        /// <summary>
        /// Takes five arguments: e.g. "P.", "Hall", "mode", "Away", false format to
        /// "P.Hall.dropModeChanged mode=Away isDevice=False", since a bool formats as True or
        /// False.
        /// </summary>
        public const string cDropModeChanged = "{0}{1}.dropModeChanged {2}={3} isDevice={4}";
        /// <summary>
        /// Unlike the other format texts, it starts with a dot and its {0} and {1} are what is
        /// pending and what the panel reports, so it follows a name and takes just those two
        /// arguments.
        /// </summary>
        public const string cDropPendingResult = ".pending {0} resolved, panel reports {1}";
        public const string cEnableDisableUI = "{0}{1}.enableDisableUI {2}";
        public const string cGetAlarmActive = ".isAlarmActive";
        public const string cGetAvailableArmingModes = ".availableModes";
        public const string cGetAvailableArmingOperation = "{0}{1}.operation {2}";
        public const string cGetCurrentArmingMode = ".currentMode";
        public const string cGetState = ".iconState";
        public const string cGetUIHtml = ".update";
        public const string cGetUIHtmlDisabled = ".disabledPage";
        public const string cHandleInitialization = ".handleInitialization";
        public const string cIcon = " icon ";
        public const string cPageCompChanged = "{0}{1}.changeEvent available={2}";
        public const string cPageConstructorException = ".constructor";
        public const string cPageEstablishActions = ".establishActions";
        public const string cPageEstablishAttributes = "{0}{1}.establishAttributes isTesting={2} code={3}";
        public const string cPageEstablishAttributesException = ".establishAttributes";
        public const string cPageEstablishEvents = ".establishEvents";
        public const string cPageEstablishProperties = ".establishProperties";
        public const string cPageInitializeUI = ".initializeUI ";
        public const string cPageLicenseStateChaged = "{0}{1}.licenseStateChanged {2}";
        public const string cPageLink = "{0}{1}.Link isTesting={2}";
        public const string cPageLinkException = ".Link";
        public const string cPageRetrieveAttributes = ".RetrieveAttributes";
        public const string cPageSetSession = ".setOutput";
        /// <summary>
        /// Needs six arguments, {0} to {5}; the last four fill home, room, tileOnly and pin in that
        /// order.
        /// </summary>
        public const string cPageUILink = "{0}{1}.page home={2} room={3} tileOnly={4} pin={5}";
        public const string cPageUIUpdate = "{0}{1}.update available={2}";
        /// <summary>
        /// Also six arguments; the four values after the prefix and name appear as error,
        /// initializing, licensed and enabled.
        /// </summary>
        public const string cPageUpdateUI = "{0}{1}.updateUI error={2} initializing={3} licensed={4} enabled={5}";
        public const string cPendingExpiration = ".pendingTimerElapsed";
        public const string cPendingOkEval = ".pendingOk ";
        public const string cPinLocked = ".pinLocked";
        public const string cPinUnLocked = ".pinUnLocked";
        public const string cUIEnableDisableChanged = "{0}{1}.enableDisableChanged {2}";
        public const string cUpdateAttributes = ".updateAttributes ";
        public const string cUpdateAvailableModes = ".updateAvailableModes";
        public const string cUpdateAvailableSetUI = "{0}{1}.availableModes {2}";
        public const string cUpdateText = ".textLines";
    }

    /// <summary>
    /// Names of the properties a page shows, and the icons it shows when nothing else applies.
    /// </summary>
    public static class SOLNOTECAttributes
    {
        public const string atValueAvailable = "available";
        /// <summary>
        /// These five names, with SOLNOTECInterface.ipValueIcon, are the string properties
        /// CPLLCSDKPlatformExtension.establishPropertiesUI creates, each replacing any property
        /// already under that name.
        /// </summary>
        public const string atValueContent = "content";
        public const string atValueTitle = "title";
        public const string atValueTitle1 = "title1";
        public const string atValueQuick = "quick";
        public const string atValueQuickDouble = "quickDouble";
        public const string iconFalse = "iconUnavailable";
        public const string iconOpen = "iconOpen";
    }

    public static class SOLNOTECInterface
    {
        public const string ipValueIcon = "icon";
    }

    public static class SOLNOTECLibraryIcons
    {
        public const string Alarm10 = "Alarm10";
        public const string EntryDelay_10 = "EntryDelay_10";
        public const string ExitDelay = "ExitDelay";
    }

    public static class SOLNOTECTelemetry
    {
        public const string ceChanged = "ceChanged";
        public const string ioCode = "Security Code";
    }
}
