/*
 * Turns the device's alarm capabilities into host-visible actions and then drives the alarm flags
 * when those actions run. establishSetAlarms rebuilds the action list from the capability flags
 * and wires each action's onExecuted to a private handler. Each handler discards the action
 * arguments and calls setAlarm or clearAlarms. Those methods write straight to the shared
 * securitySystem capability object and then call Update to publish the new state.
 */
namespace SOLNOTEC.SDK.EntityModel;

using System;
using System.Collections.Generic;

using BaseClass.EntityModel;
using ArmingMode = BaseClass.EntityModel.SOLNOTECSecuritySystemArmingMode;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

public class CPLLCSDKDeviceSecuritySystem : CPLLCSDKDeviceModel {
    #region Alarm
    /// <summary>
    /// Selects which per-type flag setAlarm raises; the aggregate isAlarmActive flag is raised
    /// alongside every choice.
    /// </summary>
    public enum Alarm {
		Burglar,
		Fire,
		Medical,
		Tamper
	}
	#endregion

	#region Constants
	public const string cnBurglarAlarm = "securityBurglarAlarm";
	public const string cnFireAlarm    = "securityFireAlarm";
	public const string cnMedicalAlarm = "securityMedicalAlarm";
	public const string cnTamperAlarm  = "securityTamperAlarm";
	public const string cnClearAlarms  = "securityClearAlarms";
	#endregion

	#region Constructors
	public CPLLCSDKDeviceSecuritySystem(ICPLLCOwner owner, SOLNOTECSecuritySystemDevice device) : base(owner, device) {
	}
	#endregion

	#region Actions
	/// <summary>
	/// All five actions are removed before any are re-added, so repeated calls never stack
	/// duplicate actions or handlers, and a type whose capability flag has gone false disappears.
	/// RaiseDefinitionChangedEvent then makes the host re-read the action list, and any exception
	/// is reported through onException.
	/// </summary>
	public void establishSetAlarms() {
		onConsole?.Invoke($"Updating Alarm Actions for {dvc.Name}");

		try {
			var securitySystem = system;

			SOLNOTECAction.Remove(driver, cnBurglarAlarm);
			SOLNOTECAction.Remove(driver, cnFireAlarm);
			SOLNOTECAction.Remove(driver, cnMedicalAlarm);
			SOLNOTECAction.Remove(driver, cnTamperAlarm);
			SOLNOTECAction.Remove(driver, cnClearAlarms);

			if (securitySystem.hasIsBurglarAlarmActive) {SOLNOTECAction.KV(driver, cnBurglarAlarm, "Activate Burglar Alarm").onExecuted += setBurglarAlarm;}
			if (securitySystem.hasIsFireAlarmActive   ) {SOLNOTECAction.KV(driver, cnFireAlarm   , "Activate Fire Alarm"   ).onExecuted += setFireAlarm;}
			if (securitySystem.hasIsMedicalAlarmActive) {SOLNOTECAction.KV(driver, cnMedicalAlarm, "Activate Medical Alarm").onExecuted += setMedicalAlarm;}
			if (securitySystem.hasIsTamperAlarmActive ) {SOLNOTECAction.KV(driver, cnTamperAlarm , "Activate Tamper Alarm" ).onExecuted += setTamperAlarm;}
			// The clear action depends only on hasIsAlarmActive, not on any per-type flag.
			if (securitySystem.hasIsAlarmActive        ) {SOLNOTECAction.KV(driver, cnClearAlarms , "Clear Alarms"         ).onExecuted += clearAlarms;     }

			driver.Entity.RaiseDefinitionChangedEvent();
		} catch (Exception e) {
			onException?.Invoke($"Updating Alarm Actions for {dvc.Name}", e);
        }
    }
	#endregion


	#region Methods
	/// <summary>
	/// Only the chosen flag is set and the others are left alone, so alarms accumulate: Fire then
	/// Medical leaves both flags true, with isAlarmActive true.
	/// </summary>
	public void setAlarm(Alarm alarm) {
		onConsole?.Invoke($"Set Alarm on {dvc.Name} ({alarm} - {driver.isLicensed} / {dvc.isAvailable})");

		// When unlicensed or unavailable it returns silently, changing nothing and skipping
		// Update.
		if (!driver.isLicensed || !dvc.isAvailable) {return;}

		switch (alarm) {
			case Alarm.Burglar: system.isBurglarAlarmActive = true; break;
			case Alarm.Fire   : system.isFireAlarmActive    = true; break;
			case Alarm.Medical: system.isMedicalAlarmActive = true; break;
			case Alarm.Tamper : system.isTamperAlarmActive  = true; break;
		}

		system.isAlarmActive = true;
		Update();
	}

	/// <summary>
	/// Resets all five flags, including types the device does not support, then publishes them with
	/// one Update.
	/// </summary>
	public void clearAlarms() {
		onConsole?.Invoke($"Clear Alarms on {dvc.Name} ({driver.isLicensed} / {dvc.isAvailable})");

		if (!driver.isLicensed || !dvc.isAvailable) {return;}

		system.isBurglarAlarmActive = false;
		system.isFireAlarmActive    = false;
		system.isMedicalAlarmActive = false;
		system.isTamperAlarmActive  = false;
		system.isAlarmActive        = false;
		Update();
	}
	#endregion

	#region Support
	/// <summary>
	/// Re-read through the cast on every access, so it always reflects the current Capabilities
	/// object.
	/// </summary>
	private SOLNOTECSecuritySystem system => ((SOLNOTECSecuritySystemDevice)dvc).Capabilities.securitySystem;
	private void setBurglarAlarm(string s, IDictionary<string,DriverEntityValue> d) {
		setBurglarAlarm();
	}

	private void setBurglarAlarm() {
		onConsole?.Invoke($"{dvc.Name} is {system.armingMode}");

		// With arming Off it returns before setAlarm, so no flag changes and no Update runs.
		if (system.armingMode == ArmingMode.Off) {return;}

        setAlarm(Alarm.Burglar);
    }

	private void setFireAlarm (string s, IDictionary<string,DriverEntityValue> d) {setAlarm(Alarm.Fire);}
	private void setMedicalAlarm(string s, IDictionary<string,DriverEntityValue> d) {setAlarm(Alarm.Medical);}
	private void setTamperAlarm (string s, IDictionary<string,DriverEntityValue> d) {setAlarm(Alarm.Tamper);}
    private void clearAlarms(string s, IDictionary<string,DriverEntityValue> d) {clearAlarms();}
	#endregion
}
