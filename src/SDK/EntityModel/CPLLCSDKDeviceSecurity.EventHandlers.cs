/*
 * Holds the UI entry points and the handlers that Link wires to the extensions. updateUIInitialize
 * sets the title, initializes each extension and marks the owner initialized. updateUI makes sure
 * that has happened, refreshes the pin code, then runs update. The handlers react to the
 * enable/disable switch, to pin locking and to drop-down choices.
 */
using System;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK.Extension;

#region SOLNOTEC.SDK.EntityModel

namespace SOLNOTEC.SDK.EntityModel
{
	public partial class CPLLCSDKDeviceSecurity : ICPLLCDevicePage
	{
		#region EventHandlers
		public void updateUIInitialize()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageInitializeUI + inSettings().uiTitle);
			using (inOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<string>)inOwner().Properties[SOLNOTECAttributes.atValueTitle1]).Value = inSettings().uiTitle;
				_enableDisable?.initializeUI();
				_pinCode?.initializeUI();
				_dropModes.initializeUI(cMode);
				_textList.initializeUI();
			}
			updateAttributes(_enableDisable?.State ?? true);
			inOwner().isInitialized = true;
		}

		public void updateUI()
		{
			try
			{
				onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cPageUpdateUI, SOLNOTECAppConstants.cPage, inDevice().Name, inOwner().Base._hasError, inOwner().initializing, inOwner().isLicensed, inOwner().isEnabled));
				// Uses the same guard as update, so nothing is initialized while in error,
				// initializing or unlicensed.
				if (inOwner().Base._hasError || inOwner().initializing || !inOwner().isLicensed)
				{
					return;
				}
				if (!inOwner().isInitialized)
				{
					updateUIInitialize();
				}
				using (inOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
				{
					_pinCode?.updateUI(true, true);
				}
				update();
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageUpdateUI, ex); }
		}

		private void enableDisableChanged(bool value)
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cUIEnableDisableChanged, SOLNOTECAppConstants.cPage, inDevice().Name, value));
			enableDisableUI(value);
		}

		private void pinLocked()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPinLocked);
			// Keeps hasPin in step with the pin extension, and uiPageLink reads it the next time
			// the page is built.
			inSettings().hasPin = _pinCode.hasPinCode;
		}

		private void pinUnLocked()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPinUnLocked);
			inSettings().hasPin = _pinCode.hasPinCode;
		}

		/// <summary>
		/// Every choice extends the pin timer, but only a device-mode setting sends it to the
		/// panel. The pending request is recorded before the request is sent, so a status report
		/// arriving during putArmingMode is already checked against it.
		/// </summary>
		private void dropModeChanged(string value)
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cDropModeChanged, SOLNOTECAppConstants.cPage, inDevice().Name, cMode, value, inSettings().isDevice));
			_pinCode?.timerExtend();
			if (!inSettings().isDevice)
			{
				return;
			}
			armingModePendingSet(value);
			putArmingMode(value);
		}
		#endregion
	}
}

#endregion
