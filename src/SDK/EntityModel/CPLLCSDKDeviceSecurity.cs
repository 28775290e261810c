/*
 * Holds the shared state of the security page: the device, owner and settings it serves, the UI
 * extensions that make up the page, the mode list shown in the drop-down, and the record of an
 * arming request that is waiting for the panel to confirm it. The constructor only creates the
 * extensions. Link and the establish methods in the other parts of the class wire them up later.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass.EntityModel;

#region SOLNOTEC.SDK.EntityModel

namespace SOLNOTEC.SDK.EntityModel
{
	public partial class CPLLCSDKDeviceSecurity : ICPLLCDevicePage
	{
		/// <summary>
		/// Names of the alert events handed to the change event in establishEvents. ceAlarm is also
		/// removed there before the change event is created again.
		/// </summary>
		public const string ceAlarm = "ceAlarmTriggered";
		public const string ceAlarmCleared = "ceAlarmCleared";
		public const string ioCode = "securityCode";
		/// <summary>
		/// The three standard labels serve both as drop-down choices and as results of
		/// armingModeCurrent. putArmingMode compares a selection against them to choose standard or
		/// custom arming, so a custom mode with one of these names would be sent as a standard one.
		/// </summary>
		public const string cMode = "Arming Mode";
		public const string cDisarmed = "Disarmed";
		public const string cAway = "Armed Away";
		public const string cStay = "Armed Stay";

		private SOLNOTEC.BaseClass.EntityModel.SOLNOTECSecuritySystemDevice _device;
		private ICPLLCOwner _owner;
		private CPLLCSDKDeviceSettings _settings;
		private Action<string> _onConsole;
		public Action<string, Exception> onException;
		public Action addAttributes;

		private CPLLCSDKExtensionUIScreen _screen;
		private CPLLCSDKExtensionUIEnableDisable _enableDisable;
		private CPLLCSDKExtensionUIPinCode _pinCode;
		private CPLLCSDKExtensionUIDropDown _dropModes;
		private CPLLCSDKExtensionUITextList _textList;
		/// <summary>
		/// Replaced by updateAvailableModes only when a rebuilt list differs from it. Read and
		/// written under _lockUI.
		/// </summary>
		private List<string> _availableModes = new List<string>();
		private SOLNOTECChangeEvent _changeEvent;
		/// <summary>
		/// When true, establishAttributes adds the ioCode string attribute and RetrieveAttributes
		/// reads the arming code from it into _armingCode.
		/// </summary>
		private readonly bool _code;
		/// <summary>
		/// Sent as the code with every arming request. When empty, the request passes null instead.
		/// </summary>
		private string _armingCode;
		private bool _availableModesReady;
		private bool _onValueChangedReady;
		private readonly object _lockUI = new object();
		/// <summary>
		/// The pending request: the mode the user picked, the mode the panel reported at that
		/// moment, when it was picked, and the timer that later resolves it. All four are guarded
		/// by _lockUI.
		/// </summary>
		private string _armingModePending;
		private string _armingModePendingVerified;
		private DateTime _armingModePendingChangedAt;
		private SOLNOTECTimer _armingModePendingTimer;

		/// <summary>
		/// Order matters: operationGet returns the first entry the device supports and falls back
		/// to the first element.
		/// </summary>
		private static readonly SOLNOTECSecuritySystemArmingOperation[] _away = new[] { SOLNOTECSecuritySystemArmingOperation.Away, SOLNOTECSecuritySystemArmingOperation.ForceAway, SOLNOTECSecuritySystemArmingOperation.AwayInstant, SOLNOTECSecuritySystemArmingOperation.ForceAwayInstant, SOLNOTECSecuritySystemArmingOperation.ForceAwayBypass };
		private static readonly SOLNOTECSecuritySystemArmingOperation[] _stay = new[] { SOLNOTECSecuritySystemArmingOperation.Stay, SOLNOTECSecuritySystemArmingOperation.ForceStay, SOLNOTECSecuritySystemArmingOperation.StayInstant, SOLNOTECSecuritySystemArmingOperation.ForceStayInstant };

		public CPLLCSDKDeviceSecurity(ICPLLCOwner owner, SOLNOTEC.BaseClass.EntityModel.SOLNOTECSecuritySystemDevice device, bool code = false)
		{
			try
			{
				// Device, owner and settings are stored first because every extension below is
				// built from them.
				inDevice(device);
				inOwner(owner);
				inSettings(owner.Settings);
				_code = code;
				// Without this extension, Link treats the page as always enabled.
				if (inSettings().hasEnableDisable)
				{
					_enableDisable = new CPLLCSDKExtensionUIEnableDisable(inOwner(), SOLNOTECAppConstants.uiEnableDisable, 0);
				}
				_screen = new CPLLCSDKExtensionUIScreen(inOwner(), inDevice(), inSettings(), 10);
				_pinCode = new CPLLCSDKExtensionUIPinCode(inOwner(), inDevice(), inSettings(), 20);
				_dropModes = new CPLLCSDKExtensionUIDropDown(inOwner(), cMode, 30, inSettings())
				{
					SequenceName = SOLNOTECAppConstants.uiSequenceMode,
					hasChoiceEvents = true,
					hasSave = false
				};
				_textList = new CPLLCSDKExtensionUITextList(inOwner(), SOLNOTECAppConstants.uiTextList, 100, 20, false, false);
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice()?.Name + SOLNOTECAppConstants.cPageConstructorException, ex); }
		}

		/// <summary>
		/// Returns the stored delegate only while the owner is testing, or when there is no owner.
		/// Otherwise it returns null, so every logging call short-circuits.
		/// </summary>
		public Action<string> onConsole { get => (inOwner()?.isTesting ?? true) ? _onConsole : null; set => _onConsole = value; }
	}
}

#endregion
