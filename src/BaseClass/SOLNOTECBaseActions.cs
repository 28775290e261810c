/*
 * The base of a link to a controller that reports devices: where it is, what it is, whether it
 * is online, and the callbacks through which it reports errors, added and changed devices and
 * the end of a round of reports.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseActions
    {
        public string Address { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string FirmwareVersion { get; set; } = string.Empty;
        public bool isCentigrade { get; set; }
        public bool isLinked { get; set; }
        public virtual bool isOnline => isLinked;
        public Action<string>? onConsole;
        public Action<string, Exception>? onException;
        public Action<string>? onError;
        public Action? onInvalidIP;
        public Action? onInvalidToken;
        public Action<SOLNOTECBaseDevice>? onAdd;
        public Action<SOLNOTECBaseDevice>? onUpdate;
        public Action? onEnd;

        public virtual void Dispose()
        {
            isLinked = false;
            onConsole?.Invoke("SOLNOTECBaseActions.Dispose()");
        }
    }
}
