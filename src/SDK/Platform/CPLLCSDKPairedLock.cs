/*
 * Pairs a lock: lock and unlock as actions, locked and the move state as properties.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLock : CPLLCSDKPlatformExtension
    {
        private readonly SOLNOTECLockDevice device;

        public CPLLCSDKPairedLock(CPLLCSDKPlatform platform, SOLNOTECLockDevice device, bool testing) : base(platform, device, testing, "Lock")
        {
            this.device = device;
        }

        public override void Link()
        {
            act("lock", "Lock", _ => device.setLock());
            act("unlock", "Unlock", _ => device.setUnlock());
        }

        public override void Update()
        {
            show("locked", device.isOn);
            show("state", device.state.ToString());
        }
    }
}
