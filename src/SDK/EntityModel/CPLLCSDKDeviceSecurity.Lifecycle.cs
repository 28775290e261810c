/*
 * Implements the page lifecycle and the arming logic. The establish methods register attributes,
 * properties, actions and events. RetrieveAttributes loads saved values, and Link wires handlers
 * and draws the page. After that, update refreshes availability, mode, text lines, icons and alarm
 * events. A drop-down choice becomes an arming request through putArmingMode and is recorded as
 * pending. Later, update (through pendingOk) or pendingTimerElapsed either accepts the panel's
 * reported mode or puts it back in the drop-down. The mode list, the pending request and its timer
 * are shared between timer callbacks and UI-driven calls under _lockUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

#region SOLNOTEC.SDK.EntityModel

namespace SOLNOTEC.SDK.EntityModel
{
	public partial class CPLLCSDKDeviceSecurity : ICPLLCDevicePage
	{
		#region Lifecycle
		internal SOLNOTEC.BaseClass.EntityModel.SOLNOTECSecuritySystemDevice inDevice() { return _device; }
		internal void inDevice(SOLNOTEC.BaseClass.EntityModel.SOLNOTECSecuritySystemDevice value) { _device = value; }
		internal ICPLLCOwner inOwner() { return _owner; }
		internal void inOwner(ICPLLCOwner value) { _owner = value; }
		internal CPLLCSDKDeviceSettings inSettings() { return _settings; }
		internal void inSettings(CPLLCSDKDeviceSettings value) { _settings = value; }

		/// <summary>
		/// The timer and the pending request are cleared under the lock, so a timer callback that
		/// is already running finds nothing pending and returns.
		/// </summary>
		public void Dispose()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice()?.Name + SOLNOTECAppConstants.cDisposing);
			_enableDisable?.Dispose();
			_screen?.Dispose();
			_pinCode?.Dispose();
			_dropModes?.Dispose();
			_textList?.Dispose();
			lock (_lockUI)
			{
				_armingModePendingTimer?.Dispose();
				_armingModePendingTimer = null;
				_armingModePending = null;
			}
		}

		public void setOutput(Action<string> console, Action<string, Exception> exception)
		{
			onConsole = console;
			onException = exception;
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice()?.Name + SOLNOTECAppConstants.cPageSetSession);
		}

		/// <summary>
		/// Without an enable/disable extension, the owner is marked enabled and the full page is
		/// drawn at once. Otherwise enableDisableChanged redraws it when the extension reports. The
		/// drop-down is preset to the current mode, or to empty when the device is unavailable,
		/// before the UI is initialized and refreshed.
		/// </summary>
		public void Link()
		{
			try
			{
				onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cPageLink, SOLNOTECAppConstants.cPage, inDevice().Name, inSettings().isTesting));
				if (_enableDisable != null)
				{
					// The backing field is passed on, so the extensions get the console delegate
					// even when the onConsole getter would return null.
					_enableDisable.onConsole = _onConsole;
					_enableDisable.onException += onException;
					_enableDisable.onValueChanged += enableDisableChanged;
				}
				else
				{
					inOwner().isEnabled = true;
					enableDisableUI(true);
				}
				_screen.onConsole = _onConsole;
				_screen.onException += onException;
				_textList.onConsole = _onConsole;
				_textList.onException = onException;
				_textList.Link(inSettings().isTesting);
				_pinCode.onConsole = _onConsole;
				_pinCode.onException += onException;
				_pinCode.Link(inSettings().isTesting);
				_pinCode.onPinLocked += pinLocked;
				_pinCode.onPinUnLocked += pinUnLocked;
				_dropModes.onConsole = _onConsole;
				_dropModes.onException = onException;
				_dropModes.onValueChanged = dropModeChanged;
				_dropModes.setValue(inDevice().isAvailable ? armingModeCurrent() : string.Empty);
				updateUIInitialize();
				updateUI();
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageLinkException, ex); }
		}

		/// <summary>
		/// Availability is shown only when licensed and the device is available. The call does
		/// nothing if the property is missing or is not a bool property.
		/// </summary>
		public void licenseStateChanged(bool state)
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cPageLicenseStateChaged, SOLNOTECAppConstants.cPage, inDevice().Name, state));
			if (!inOwner().Properties.TryGetValue(SOLNOTECAttributes.atValueAvailable, out ICPLLCProperty att))
			{
				return;
			}
			if (att is SOLNOTECProperty<bool> val)
			{
				val.Value = state && inDevice().isAvailable;
			}
		}

		/// <summary>
		/// All attributes are added between beginExtension and endExtension. addAttributes lets the
		/// caller add its own attributes before endExtension applies func.
		/// </summary>
		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cPageEstablishAttributes, SOLNOTECAppConstants.cPage, inDevice().Name, inOwner().isTesting, _code));
				inOwner().beginExtension(true);
				_screen.establishAttributes();
				_pinCode.establishAttributes();
				_dropModes.establishAttributes();
				_enableDisable?.establishAttributes();
				if (_code)
				{
					inOwner().configuration.addString(ioCode, SOLNOTECTelemetry.ioCode, null, string.Empty, false);
				}
				addAttributes?.Invoke();
				inOwner().endExtension(func);
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageEstablishAttributesException, ex); }
		}

		/// <summary>
		/// The pin code is read first so that hasPin is already set when enableDisableUI builds the
		/// page. A missing stored code becomes empty, and surrounding blanks are trimmed.
		/// </summary>
		public void RetrieveAttributes()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageRetrieveAttributes);
			_pinCode?.retrieveAttributes();
			inSettings().hasPin = _pinCode?.hasPinCode == true;
			_screen?.retrieveAttributes();
			_enableDisable?.retrieveAttributes();
			enableDisableUI(_enableDisable?.State ?? true);
			_armingCode = _code ? (inOwner().configuration.getString(ioCode) ?? string.Empty).Trim() : string.Empty;
			_dropModes.retrieveAttributes(inDevice().isAvailable ? armingModeCurrent() : string.Empty);
			_changeEvent?.Reset();
			update();
		}

		/// <summary>
		/// The availability property starts as true. The mode list is built and handed to the
		/// drop-down under the lock. Setting _availableModesReady then allows updateAvailableModes
		/// to replace the list.
		/// </summary>
		public void establishProperties()
		{
			try
			{
				onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageEstablishProperties);
				inOwner().Base.establishPropertiesUI();
				inOwner().Base.establishPropertiesMain();
				inOwner().Properties[SOLNOTECAttributes.atValueAvailable] = new SOLNOTECProperty<bool>(inOwner(), SOLNOTECAttributes.atValueAvailable) { Value = true };
				_enableDisable?.establishProperties();
				_pinCode?.establishProperties();
				lock (_lockUI)
				{
					_availableModes = availableModesBuild();
					_dropModes.setAvailable(_availableModes);
					_dropModes.establishProperties();
					_availableModesReady = true;
				}
				_textList.establishProperties();
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageEstablishProperties, ex); }
		}

		public void establishActions()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageEstablishActions);
			_enableDisable?.establishActions();
			_pinCode?.establishActions();
			_dropModes.establishActions();
		}

		/// <summary>
		/// The change and alarm events are removed, and _changeEvent is cleared on every call, so
		/// calling again does not register them twice. With events turned off, the method returns
		/// before the drop-down events or the change event are created.
		/// </summary>
		public void establishEvents()
		{
			try
			{
				onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageEstablishEvents);
				_enableDisable?.establishEvents();
				_pinCode?.establishEvents();
				SOLNOTECEvent.Remove(inOwner(), SOLNOTECTelemetry.ceChanged);
				SOLNOTECEvent.Remove(inOwner(), ceAlarm);
				_changeEvent = null;
				if (!inSettings().hasEvents)
				{
					return;
				}
				lock (_lockUI)
				{
					_dropModes.establishEvents();
					// Tells updateAvailableModes to register the drop-down events again after the
					// list changes.
					_onValueChangedReady = true;
				}
				_changeEvent = new SOLNOTECChangeEvent(inOwner(), SOLNOTECTelemetry.ceChanged, SOLNOTECAlertEvent.Information, ceAlarm, ceAlarmCleared)
				{
					onConsole = _onConsole,
					onException = onException
				};
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPageEstablishEvents, ex); }
		}
		#endregion

		/// <summary>
		/// Returns an empty list when the device has no security capability. If no supported
		/// operations are reported, all three standard modes are offered. Otherwise each standard
		/// mode appears only when at least one of its operations is supported. Custom modes are
		/// appended, skipping blank names and duplicates. For example, supported {Disarm,
		/// StayInstant} with custom ["Night", "Night", ""] gives Disarmed, Armed Stay, Night.
		/// </summary>
		private List<string> availableModesBuild()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cGetAvailableArmingModes);
			var modes = new List<string>();
			var system = inDevice().Capabilities.securitySystem;
			if (system == null)
			{
				return modes;
			}
			var supported = system.hasSupportedArmingOperations ? system.supportedArmingOperations ?? new List<SOLNOTECSecuritySystemArmingOperation>() : new List<SOLNOTECSecuritySystemArmingOperation>();
			if (supported.Count == 0)
			{
				modes.Add(cDisarmed);
				modes.Add(cAway);
				modes.Add(cStay);
			}
			else
			{
				if (supported.Contains(SOLNOTECSecuritySystemArmingOperation.Disarm))
				{
					modes.Add(cDisarmed);
				}
				if (supported.Any(p => _away.Contains(p)))
				{
					modes.Add(cAway);
				}
				if (supported.Any(p => _stay.Contains(p)))
				{
					modes.Add(cStay);
				}
			}
			if (system.hasSetCustomArmingMode && system.customArmingOperations != null)
			{
				foreach (var custom in system.customArmingOperations)
				{
					if (!string.IsNullOrWhiteSpace(custom) && !modes.Contains(custom))
					{
						modes.Add(custom);
					}
				}
			}
			return modes;
		}

		/// <summary>
		/// Returns empty when there is no capability or no reported mode. Any mode other than the
		/// four standard ones falls back to the custom mode name, or to empty. Callers treat empty
		/// as unknown: update leaves the drop-down alone and iconState falls back to iconOpen.
		/// </summary>
		private string armingModeCurrent()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cGetCurrentArmingMode);
			var system = inDevice().Capabilities.securitySystem;
			if (system == null || !system.hasArmingMode)
			{
				return string.Empty;
			}
			switch (system.armingMode)
			{
				case SOLNOTECSecuritySystemArmingMode.Disarmed:
					return cDisarmed;
				case SOLNOTECSecuritySystemArmingMode.Away:
				case SOLNOTECSecuritySystemArmingMode.ForceAway:
					return cAway;
				case SOLNOTECSecuritySystemArmingMode.Stay:
				case SOLNOTECSecuritySystemArmingMode.ForceStay:
					return cStay;
				default:
					return system.customArmingMode ?? string.Empty;
			}
		}

		/// <summary>
		/// Expects a non-empty array. For example, a device supporting ForceAway and AwayInstant
		/// gets ForceAway from _away, because ForceAway comes earlier in the array. With nothing
		/// reported or no match, the first entry is sent anyway.
		/// </summary>
		private SOLNOTECSecuritySystemArmingOperation operationGet(SOLNOTECSecuritySystemArmingOperation[] operations)
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cGetAvailableArmingOperation, SOLNOTECAppConstants.cPage, inDevice().Name, operations[0]));
			var supported = inDevice().Capabilities.securitySystem?.supportedArmingOperations;
			if (supported == null || supported.Count == 0)
			{
				return operations[0];
			}
			foreach (var operation in operations)
			{
				if (supported.Contains(operation))
				{
					return operation;
				}
			}
			return operations[0];
		}

		private void putArmingMode(string armingMode)
		{
			// The code is logged only as a mask.
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cArming + armingMode + SOLNOTECAppConstants.cCode + (string.IsNullOrEmpty(_armingCode) ? string.Empty : "****"));
			var system = inDevice().Capabilities.securitySystem;
			var pin = string.IsNullOrEmpty(_armingCode) ? null : _armingCode;
			if (system == null)
			{
				return;
			}
			try
			{
				// Standard labels are mapped to an operation. Any other selection is sent as a
				// custom mode name. A missing handler is only logged, and the pending request is
				// left for the timer to resolve.
				if (armingMode == cDisarmed || armingMode == cAway || armingMode == cStay)
				{
					var operation = armingMode == cDisarmed ? SOLNOTECSecuritySystemArmingOperation.Disarm : operationGet(armingMode == cAway ? _away : _stay);
					if (system.onSetArmingMode == null)
					{
						onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cArmingOperationNull, SOLNOTECAppConstants.cPage, inDevice().Name, operation));
						return;
					}
					system.onSetArmingMode(operation, pin);
					return;
				}
				if (system.onSetCustomArmingMode == null)
				{
					onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cArming + armingMode + SOLNOTECAppConstants.cArmingModeNull);
					return;
				}
				system.onSetCustomArmingMode(armingMode, pin);
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cArming + armingMode, ex); }
		}

		/// <summary>
		/// The current mode is read before taking the lock. Any earlier timer is disposed, so only
		/// the latest selection is tracked. Recording the panel's mode at selection time lets
		/// pendingOk tell "not changed yet" apart from "changed to something else".
		/// </summary>
		private void armingModePendingSet(string value)
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cDropModeChange + value);
			var cur = armingModeCurrent();
			lock (_lockUI)
			{
				_armingModePendingTimer?.Dispose();
				_armingModePending = value;
				_armingModePendingVerified = cur;
				_armingModePendingChangedAt = DateTime.UtcNow;
				_armingModePendingTimer = new SOLNOTECTimer(pendingTimerElapsed, 15.0, false);
			}
		}

		/// <summary>
		/// Returns if nothing is pending. While exit delay is active and the request is younger
		/// than 600 seconds, the timer is restarted and the request stays pending, so a panel that
		/// is still counting down is not taken as refusing. Otherwise the pending request is
		/// cleared, and if the panel reports a known mode different from the request, the drop-down
		/// is set back to it. For example, Armed Away chosen while the panel stays Disarmed after
		/// exit delay ends makes the drop-down show Disarmed again.
		/// </summary>
		private void pendingTimerElapsed()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPendingExpiration);
			try
			{
				var system = inDevice().Capabilities.securitySystem;
				var exitDelayActive = system != null && system.hasIsExitDelayActive && system.isExitDelayActive;
				var cur = inDevice().isAvailable ? armingModeCurrent() : string.Empty;
				string pend;
				lock (_lockUI)
				{
					pend = _armingModePending;
					if (pend == null)
					{
						return;
					}
					if (exitDelayActive)
					{
						var age = (DateTime.UtcNow - _armingModePendingChangedAt).TotalSeconds;
						if (age < 600.0)
						{
							_armingModePendingTimer?.Dispose();
							_armingModePendingTimer = new SOLNOTECTimer(pendingTimerElapsed, 15.0, false);
							return;
						}
					}
					_armingModePending = null;
					_armingModePendingTimer?.Dispose();
					_armingModePendingTimer = null;
				}
				onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + string.Format(SOLNOTECAppConstants.cDropPendingResult, pend, cur));
				if (inOwner().Base._hasError || !inOwner().isLicensed)
				{
					return;
				}
				// An empty mode, meaning unavailable or unknown, leaves the drop-down unchanged.
				if (cur.Length > 0 && cur != pend)
				{
					_dropModes.showValue(cur);
				}
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPendingExpiration, ex); }
		}

		/// <summary>
		/// Decides whether update may write the reported mode into the drop-down. It returns false
		/// only while a request is pending, the report differs from it, and the report still equals
		/// the mode at selection time. Any other report ends the pending state. For example, with
		/// Armed Away pending and Disarmed recorded: Disarmed gives false, while Armed Away or
		/// Armed Stay gives true and clears the request.
		/// </summary>
		private bool pendingOk(string cur)
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cPendingOkEval + cur);
			lock (_lockUI)
			{
				if (_armingModePending == null)
				{
					return true;
				}
				if (_armingModePending != cur && _armingModePendingVerified == cur)
				{
					return false;
				}
				_armingModePending = null;
				_armingModePendingTimer?.Dispose();
				_armingModePendingTimer = null;
				return true;
			}
		}

		/// <summary>
		/// The list is built outside the lock. Nothing happens until establishProperties has run or
		/// when the list is unchanged. SequenceEqual also counts a reordering as a change. The
		/// definition-changed event is raised after the lock is released.
		/// </summary>
		private void updateAvailableModes()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cUpdateAvailableModes);
			var arr = availableModesBuild();
			lock (_lockUI)
			{
				if (!_availableModesReady || arr.SequenceEqual(_availableModes))
				{
					return;
				}
				onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cUpdateAvailableSetUI, SOLNOTECAppConstants.cPage, inDevice().Name, arr.Count));
				_availableModes = arr;
				_dropModes.updateAvailable(_availableModes);
				if (_onValueChangedReady)
				{
					_dropModes.establishEvents();
				}
			}
			inOwner().Entity.RaiseDefinitionChangedEvent();
		}

		/// <summary>
		/// True when any of the general, burglar, fire, medical or tamper alarms is both reported
		/// and set.
		/// </summary>
		private bool isAlarmActive()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cGetAlarmActive);
			var system = inDevice().Capabilities.securitySystem;
			if (system == null)
			{
				return false;
			}
			return (system.hasIsAlarmActive && system.isAlarmActive) || (system.hasIsBurglarAlarmActive && system.isBurglarAlarmActive) || (system.hasIsFireAlarmActive && system.isFireAlarmActive) || (system.hasIsMedicalAlarmActive && system.isMedicalAlarmActive) || (system.hasIsTamperAlarmActive && system.isTamperAlarmActive);
		}

		/// <summary>
		/// Checks in priority order: unavailable, any alarm, entry delay, exit delay, known mode,
		/// then iconOpen. In the known-mode case it returns the mode label itself, which also
		/// becomes the State text line.
		/// </summary>
		private string iconState()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cGetState);
			var system = inDevice().Capabilities.securitySystem;
			if (!inDevice().isAvailable)
			{
				return SOLNOTECAttributes.iconFalse;
			}
			if (isAlarmActive())
			{
				return SOLNOTECLibraryIcons.Alarm10;
			}
			if (system != null && system.hasIsEntryDelayActive && system.isEntryDelayActive)
			{
				return SOLNOTECLibraryIcons.EntryDelay_10;
			}
			if (system != null && system.hasIsExitDelayActive && system.isExitDelayActive)
			{
				return SOLNOTECLibraryIcons.ExitDelay;
			}
			var cur = armingModeCurrent();
			if (cur.Length > 0)
			{
				return cur;
			}
			return SOLNOTECAttributes.iconOpen;
		}

		public void handleInitialization()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cHandleInitialization);
			update();
		}

		/// <summary>
		/// Shows the full page when enabled and an empty page when disabled. Content and title are
		/// set in one batched update, then the icons follow.
		/// </summary>
		public void enableDisableUI(bool state)
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cEnableDisableUI, SOLNOTECAppConstants.cPage, inDevice().Name, state));
			var content = state ? uiPageLink() : uiPageDisabled();
			var title = state ? string.Empty : SOLNOTECAppConstants.cDisabled;
			using (inOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<string>)inOwner().Properties[SOLNOTECAttributes.atValueContent]).Value = content;
				((SOLNOTECProperty<string>)inOwner().Properties[SOLNOTECAttributes.atValueTitle]).Value = title;
			}
			updateAttributes(state);
		}

		private string uiPageLink()
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cPageUILink, SOLNOTECAppConstants.cPage, inDevice().Name, inSettings().hasHome, inSettings().hasRoom, inSettings().hasTileOnly, inSettings().hasPin));
			// A null _pinCode adds nothing to the concatenation, so the page simply has no pin
			// section.
			return CPLLCSDKUIX.uiHeader(inSettings().hasHome, inSettings().hasRoom, false, inSettings().hasTileOnly, inSettings().hasPin) + CPLLCSDKUIX.uiPageBegin(SOLNOTECAppConstants.PAGE_ID, true) + _pinCode?.createUI(15) + CPLLCSDKUIX.uiControlGroupBegin(SOLNOTECAppConstants.uiSecurity, 12) + CPLLCSDKUIX.uiButtonGroupBegin(15) + _dropModes.createUI(18) + CPLLCSDKUIX.uiButtonGroupEnd(15) + CPLLCSDKUIX.uiControlGroupEnd(12) + _textList.createUI(12) + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter(string.Empty);
		}

		private string uiPageDisabled()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cGetUIHtmlDisabled);
			return CPLLCSDKUIX.uiHeader(inSettings().hasHome, inSettings().hasRoom) + CPLLCSDKUIX.uiPageBegin(SOLNOTECAppConstants.PAGE_ID, true) + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter(string.Empty);
		}

		/// <summary>
		/// The quick values use iconFalse when the page is disabled, and iconState otherwise. The
		/// main icon shows the open icon when the device is unavailable, the alarm icon during an
		/// alarm, the open icon when Disarmed, and the close icon for every other mode, including
		/// an unknown one.
		/// </summary>
		private void updateAttributes(bool state)
		{
			var quickIcon = state ? iconState() : SOLNOTECAttributes.iconFalse;
			var mainIcon = !inDevice().isAvailable ? inSettings().iconOpen : isAlarmActive() ? SOLNOTECLibraryIcons.Alarm10 : armingModeCurrent() == cDisarmed ? inSettings().iconOpen : inSettings().iconClose;
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cUpdateAttributes + quickIcon + SOLNOTECAppConstants.cIcon + mainIcon);
			using (inOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<string>)inOwner().Properties[SOLNOTECInterface.ipValueIcon]).Value = mainIcon;
				((SOLNOTECProperty<string>)inOwner().Properties[SOLNOTECAttributes.atValueTitle1]).Value = inSettings().uiTitle;
				((SOLNOTECProperty<string>)inOwner().Properties[SOLNOTECAttributes.atValueQuick]).Value = quickIcon;
				((SOLNOTECProperty<string>)inOwner().Properties[SOLNOTECAttributes.atValueQuickDouble]).Value = quickIcon;
			}
		}

		/// <summary>
		/// Skipped during an error, during initialization or when unlicensed. The mode list is
		/// refreshed first so the drop-down already offers a mode before it is selected. The
		/// drop-down is set only when the device is available, the mode is known and pendingOk
		/// allows it. The alarm event comes last.
		/// </summary>
		public void update()
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cPageUIUpdate, SOLNOTECAppConstants.cPage, inDevice().Name, inDevice().isAvailable));
			if (inOwner().Base._hasError || inOwner().initializing || !inOwner().isLicensed)
			{
				return;
			}
			try
			{
				updateAvailableModes();
				var available = inDevice().isAvailable;
				using (inOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
				{
					((SOLNOTECProperty<bool>)inOwner().Properties[SOLNOTECAttributes.atValueAvailable]).Value = available;
					var current = armingModeCurrent();
					if (available && current.Length > 0 && pendingOk(current))
					{
						_dropModes.setValue(current);
					}
					_dropModes.updateUI(true, available);
					_textList.setLines(uiTextLines());
				}
				updateAttributes(_enableDisable?.State ?? true);
				changeEventUpdate();
			}
			catch (Exception ex) { onException?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cGetUIHtml, ex); }
		}

		/// <summary>
		/// The State line is always first. The detail lines appear only when the capability exists
		/// and the device is available. The manufacturer and model line is added when the combined,
		/// trimmed text is not empty.
		/// </summary>
		private List<string> uiTextLines()
		{
			onConsole?.Invoke(SOLNOTECAppConstants.cPage + inDevice().Name + SOLNOTECAppConstants.cUpdateText);
			var lines = new List<string>();
			var system = inDevice().Capabilities.securitySystem;
			lines.Add(SOLNOTECAppConstants.cState + iconState());
			if (system != null && inDevice().isAvailable)
			{
				if (system.hasIsReady)
				{
					lines.Add(system.isReady ? SOLNOTECAppConstants.cReady : SOLNOTECAppConstants.cNotReady);
				}
				if (system.hasIsBurglarAlarmActive && system.isBurglarAlarmActive)
				{
					lines.Add(SOLNOTECAppConstants.cAlarmActiveBurglar);
				}
				if (system.hasIsFireAlarmActive && system.isFireAlarmActive)
				{
					lines.Add(SOLNOTECAppConstants.cAlarmActiveFire);
				}
				if (system.hasIsMedicalAlarmActive && system.isMedicalAlarmActive)
				{
					lines.Add(SOLNOTECAppConstants.cAlarmActiveMedical);
				}
				if (system.hasIsTamperAlarmActive && system.isTamperAlarmActive)
				{
					lines.Add(SOLNOTECAppConstants.cAlarmActiveTamper);
				}
				if (system.hasIsPowerFailure && system.isPowerFailure)
				{
					lines.Add(SOLNOTECAppConstants.cPowerFailure);
				}
				if (system.hasIsTelcoFailure && system.isTelcoFailure)
				{
					lines.Add(SOLNOTECAppConstants.cTelcoFailure);
				}
				lines.AddRange(uiTextHealth());
			}
			var makeAndModel = (inDevice().Manufacturer + SOLNOTECAppConstants.cUIModelComa + inDevice().Model).Trim();
			if (makeAndModel.Length > 0)
			{
				lines.Add(makeAndModel);
			}
			return lines;
		}

		/// <summary>
		/// A line for each delay that is running, exit delay first.
		/// </summary>
		private List<string> uiTextHealth()
		{
			var lines = new List<string>();
			var system = inDevice().Capabilities.securitySystem;
			if (system.hasIsExitDelayActive && system.isExitDelayActive)
			{
				lines.Add("Exit Delay");
			}
			if (system.hasIsEntryDelayActive && system.isEntryDelayActive)
			{
				lines.Add("Entry Delay");
			}
			return lines;
		}

		private void changeEventUpdate()
		{
			onConsole?.Invoke(string.Format(SOLNOTECAppConstants.cPageCompChanged, SOLNOTECAppConstants.cPage, inDevice().Name, inDevice().isAvailable));
			// No alarm update while the page is disabled or the device is unavailable.
			// _changeEvent is null when events are off.
			if (!(_enableDisable?.State ?? true) || !inDevice().isAvailable)
			{
				return;
			}
			_changeEvent?.Update(isAlarmActive());
		}
	}
}

#endregion
