/*
 * A flag that is set while a file of the given name exists in the given directory. Start reads
 * the file once and then checks it every second; every change, including a file already present
 * at Start, raises onChanged with the new state.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFileFlag : IDisposable
    {
        public Action<string, Exception> onException;
        public Action<bool> onChanged;
        private readonly string path;
        private readonly object sync = new object();
        private SOLNOTECTimer timer;
        private volatile bool set;
        private volatile bool disposed;

        public bool isSet => set;

        public SOLNOTECFileFlag(string directory, string name)
        {
            path = Path.Combine(directory ?? string.Empty, name ?? string.Empty);
        }

        public void Start()
        {
            check();
            lock (sync)
            {
                if (disposed || timer != null) return;
                timer = new SOLNOTECTimer(check, 1, true);
            }
        }

        private void check()
        {
            try
            {
                bool now;
                lock (sync)
                {
                    if (disposed) return;
                    now = File.Exists(path);
                    if (now == set) return;
                    set = now;
                }
                onChanged?.Invoke(now);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECFileFlag", e);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
