/*
 * Pairs a security system through the two pieces its device builds: the page (arming drop-down,
 * pin, text lines, icons and alarm event) and the model (alarm actions).
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedSecurity : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// The factories are called only in Link, with this pairing as the owner. Before Link,
        /// model and page are null, and the "?." calls below do nothing.
        /// </summary>
        private readonly Func<ICPLLCOwner, CPLLCSDKDeviceSecuritySystem> modelOf;
        private readonly Func<ICPLLCOwner, CPLLCSDKDeviceSecurity> pageOf;
        private CPLLCSDKDeviceSecuritySystem? model;
        private CPLLCSDKDeviceSecurity? page;

        public CPLLCSDKPairedSecurity(CPLLCSDKPlatform platform, SOLNOTECSecuritySystemDevice device, Func<ICPLLCOwner, CPLLCSDKDeviceSecuritySystem> modelOf, Func<ICPLLCOwner, CPLLCSDKDeviceSecurity> pageOf, bool testing)
            : base(platform, device, testing, platform.useNativeSecurity ? "Security" : cExtension)
        {
            this.modelOf = modelOf;
            this.pageOf = pageOf;
        }

        /// <summary>
        /// This is null until Link has run.
        /// </summary>
        public CPLLCSDKDeviceSecuritySystem? Model => model;

        public override void Link()
        {
            page = pageOf(this);
            model = modelOf(this);
            // Output is set first so that the steps after it can log. The page's properties,
            // attributes, actions and events are then established, in that order, before
            // page.Link. The model's alarm actions come last.
            page.setOutput(toConsole, onException);
            page.establishProperties();
            // Passing the override below as the apply callback makes every apply of the page's
            // items end with RetrieveAttributes.
            page.establishAttributes(ApplyConfigurationItems);
            page.establishActions();
            page.establishEvents();
            page.Link();
            model.establishSetAlarms();
        }

        /// <summary>
        /// The page reads its own configuration items again after they are applied.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // The result of the base call is discarded. The errors returned come from
            // handleApplyConfigurationItemsReturn after the page has read its attributes again.
            base.ApplyConfigurationItems(action, stepId, values);
            page?.RetrieveAttributes();
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Initialization, update and disposal reach only the page; the model gets none of them
        /// here.
        /// </summary>
        public override void onInitialize() => page?.handleInitialization();

        public override void Update() => page?.update();

        public override void Dispose() => page?.Dispose();
    }
}
