/*
 * Decides whether debug logging is on by OR-ing four sources: the atStart setting, a file flag
 * named after the assembly, a shared client file flag and an optional alsoOn callback polled
 * through SOLNOTECPolling with an interval argument of 30. Every change of a source leads to
 * onFlagChange, which recomputes the state under a lock, prints a line with module and
 * driverVersion, starts the logger when turning on and raises onChanged. Start must run after the
 * callbacks and alsoOn are assigned, and Dispose stops the poller, the flags and the logger.
 */
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Reflection;

namespace SOLNOTEC.License
{
    public class SOLNOTECDebugSwitch : IDisposable
    {
        public Action<bool> onChanged;
        public Action<string, Exception> onException;
        public Action<string> onConsole;
        /// <summary>
        /// Must be assigned before Start; if it is null then, no poller is created.
        /// </summary>
        public Func<bool> alsoOn;
        private SOLNOTECLogger logger = new SOLNOTECLogger();
        private bool enabled;
        private Assembly assembly;
        private string module;
        private bool atStart;
        /// <summary>
        /// Holds the build version at first; Start replaces it with the assembly's driver version
        /// when that is non-empty.
        /// </summary>
        private string version = SOLNOTECLicenseFiles.buildVersion;
        private SOLNOTECFileFlag assemblyFlag;
        private SOLNOTECFileFlag clientFlag;
        private SOLNOTECPolling polling;
        private object sync = new object();
        /// <summary>
        /// The last polled alsoOn result; a callback that throws counts as false.
        /// </summary>
        private bool alsoOnState;
        /// <summary>
        /// Once set, late callbacks from flags or the poller return without acting.
        /// </summary>
        private bool disposed;

        public SOLNOTECLogger Logger { get { return logger; } private set { logger = value; } }
        public bool isOn { get { return enabled; } private set { enabled = value; } }
        public string driverVersion { get { return version; } private set { version = value; } }

        /// <summary>
        /// With atStart the logger starts at once, and because atStart is one of the OR terms,
        /// logging can then never turn off.
        /// </summary>
        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
        {
            this.assembly = assembly;
            this.module = module;
            this.atStart = atStart;
            isOn = atStart;
            if (isOn)
            {
                startLogger();
            }
        }

        public void Dispose()
        {
            if (onConsole != null)
            {
                onConsole("\u0044\u0053\u003a\u0044\u0069\u0073\u0070\u006f\u0073\u0065\u0020\u003d\u003d\u003d");
            }
            // Set first, so callbacks that fire during teardown return early.
            disposed = true;
            if (polling != null)
            {
                polling.Dispose();
            }
            if (assemblyFlag != null)
            {
                assemblyFlag.Dispose();
            }
            if (clientFlag != null)
            {
                clientFlag.Dispose();
            }
            if (Logger != null)
            {
                Logger.Stop();
            }
        }

        public void Start()
        {
            String assemblyName = assembly.GetName().Name;
            driverVersion = SOLNOTECLicenseFiles.driverVersion(assembly);
            if (driverVersion == String.Empty)
            {
                driverVersion = SOLNOTECLicenseFiles.buildVersion;
            }
            if (onConsole != null)
            {
                onConsole("\u0044\u0053\u003a\u0053\u0074\u0061\u0072\u0074\u0020\u0061\u0073\u0073\u0065\u006d\u0062\u006c\u0079\u003d" + assemblyName);
            }
            if (atStart)
            {
                CrestronConsole.PrintLine(module + "\u003a" + driverVersion + "\u0020\u0064\u0065\u0062\u0075\u0067\u0020\u006c\u006f\u0067\u0067\u0069\u006e\u0067\u0020\u0069\u0073\u0020\u006f\u006e");
            }
            assemblyFlag = new SOLNOTECFileFlag(SOLNOTECLicenseFiles.dummyDirectory, assemblyName);
            clientFlag = new SOLNOTECFileFlag(SOLNOTECLicenseFiles.dummyDirectory, SOLNOTECLicenseFiles.debug_CLIENT);
            foreach (SOLNOTECFileFlag flag in new SOLNOTECFileFlag[] { assemblyFlag, clientFlag })
            {
                // Flag errors are forwarded through flagException, and a flag change goes to the
                // bool overload, which ignores the value and recomputes from all sources.
                flag.onException = flagException;
                flag.onChanged = onFlagChange;
                flag.Start();
            }
            if (alsoOn == null)
            {
                return;
            }
            polling = new SOLNOTECPolling();
            polling.lowPriority = false;
            // Poller errors go to pollingException, which forwards them to onException.
            polling.onException = pollingException;
            polling.onTimedout = onPollAlsoOn;
            polling.Start(30);
            // Polls once at once, so a true alsoOn takes effect without waiting for the first
            // timeout.
            onPollAlsoOn();
        }

        private void onPollAlsoOn()
        {
            if (disposed)
            {
                return;
            }
            Boolean value = false;
            try
            {
                value = alsoOn != null ? alsoOn() : false;
            }
            catch (Exception ex)
            {
                if (onException != null)
                {
                    onException("\u0044\u0053\u003a\u006f\u006e\u0050\u006f\u006c\u006c", ex);
                }
            }
            // Only a change in the callback's result leads to a recompute.
            if (value == alsoOnState)
            {
                return;
            }
            alsoOnState = value;
            onFlagChange();
        }

        public void Log(string message)
        {
            Logger.Log(message);
        }

        private void onFlagChange()
        {
            if (onConsole != null)
            {
                onConsole("\u0044\u0053\u003a\u006f\u006e\u0043\u0068\u0061\u006e\u0067\u0065");
            }
            if (disposed)
            {
                return;
            }
            Boolean nowOn;
            lock (sync)
            {
                nowOn = atStart || alsoOnState || (assemblyFlag != null ? assemblyFlag.isSet : false) || (clientFlag != null ? clientFlag.isSet : false);
                // Nothing is printed or raised when the state is unchanged, so repeated
                // notifications have no effect.
                if (nowOn == isOn)
                {
                    return;
                }
                CrestronConsole.PrintLine(module + "\u003a" + driverVersion + "\u0020\u0064\u0065\u0062\u0075\u0067\u0020\u006c\u006f\u0067\u0067\u0069\u006e\u0067\u0020\u0069\u0073\u0020" + (nowOn ? "\u006f\u006e" : "\u006f\u0066\u0066"));
                isOn = nowOn;
                // Turning off leaves the logger running; only Dispose stops it.
                if (nowOn)
                {
                    startLogger();
                }
            }
            // Raised after the lock is released.
            if (onChanged != null)
            {
                onChanged(nowOn);
            }
        }

        private void startLogger()
        {
            Logger.Start();
            // Logger messages are routed to loggerMessage, which prints them with the module
            // prefix, and only when no handler was set before.
            if (Logger.displayMessage == null)
            {
                Logger.displayMessage = loggerMessage;
            }
        }

        private void flagException(string where, Exception exception)
        {
            if (onException != null)
            {
                onException(where, exception);
            }
        }

        private void onFlagChange(bool ignore)
        {
            onFlagChange();
        }

        private void pollingException(string f, Exception e)
        {
            if (onException != null)
            {
                onException(f, e);
            }
        }

        private void loggerMessage(string message)
        {
            CrestronConsole.PrintLine(module + "\u003a" + message);
        }
    }
}
