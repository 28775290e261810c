/*
 * A client web socket that runs in the background. Open connects, raises onOpened, then passes
 * each text message (put together from its frames) to onMessageReceived until the socket closes,
 * fails or stays silent for SilentSeconds; then it raises onClosed once. A failed connect raises
 * onError and then onClosed. After a close the same object can be opened again. Dispose closes
 * the socket and raises nothing more.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    public class CPLLCWS : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onOpened;
        public Action onClosed;
        public Action<string> onError;
        public Action<string> onMessageReceived;
        /// <summary>
        /// True: the socket makes its own connection. False: it connects through one invoker
        /// shared by all sockets of the process.
        /// </summary>
        public bool UseOwnClient = true;
        /// <summary>
        /// Seconds without any frame (or without the connect completing) after which the socket
        /// is aborted and counted as closed; 0 or less waits forever.
        /// </summary>
        public int SilentSeconds;
        private static readonly HttpMessageInvoker shared = new HttpMessageInvoker(new SocketsHttpHandler());
        private readonly object sync = new object();
        private Uri url;
        private ClientWebSocket socket;
        private CancellationTokenSource cancel;
        private volatile bool disposed;

        public CPLLCWS()
        {
        }

        public void Link(string url)
        {
            onConsole?.Invoke($"CPLLCWS.Link({url})");
            this.url = new Uri(url);
        }

        /// <summary>
        /// Does nothing while a socket is connecting or open, or after Dispose.
        /// </summary>
        public void Open()
        {
            onConsole?.Invoke($"CPLLCWS.Open() {url}");
            ClientWebSocket s;
            CancellationTokenSource c;
            lock (sync)
            {
                if (disposed || socket != null || url == null) return;
                s = socket = new ClientWebSocket();
                c = cancel = new CancellationTokenSource();
            }
            Task.Run(() => run(s, c));
        }

        private async Task run(ClientWebSocket s, CancellationTokenSource c)
        {
            bool opened = false;
            string error = null;
            try
            {
                using (CancellationTokenSource t = silence(c))
                {
                    if (UseOwnClient) await s.ConnectAsync(url, t.Token);
                    else await s.ConnectAsync(url, shared, t.Token);
                }
                opened = true;
                raise(onOpened);
                byte[] buffer = new byte[8192];
                MemoryStream message = new MemoryStream();
                while (s.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r;
                    // Cancelling a receive aborts the socket, which is what silence should do.
                    using (CancellationTokenSource t = silence(c))
                    {
                        r = await s.ReceiveAsync(new ArraySegment<byte>(buffer), t.Token);
                    }
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    if (r.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                        Action<string> m = onMessageReceived;
                        if (m != null) raise(() => m(text));
                    }
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                onConsole?.Invoke("CPLLCWS.run() " + e.Message);
            }
            lock (sync)
            {
                // After Dispose, or once a newer Open replaced this socket, nothing is raised.
                if (disposed || socket != s) return;
                socket = null;
                cancel = null;
            }
            s.Dispose();
            c.Dispose();
            if (!opened)
            {
                Action<string> e = onError;
                if (e != null) raise(() => e(error ?? "not connected"));
            }
            raise(onClosed);
        }

        /// <summary>
        /// A token that fires on Dispose or after SilentSeconds.
        /// </summary>
        private CancellationTokenSource silence(CancellationTokenSource c)
        {
            CancellationTokenSource t = CancellationTokenSource.CreateLinkedTokenSource(c.Token);
            if (SilentSeconds > 0) t.CancelAfter(TimeSpan.FromSeconds(SilentSeconds));
            return t;
        }

        /// <summary>
        /// Runs one callback unless disposed; what it throws goes to onException and does not end
        /// the socket.
        /// </summary>
        private void raise(Action a)
        {
            if (disposed) return;
            try
            {
                a?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCWS", e);
            }
        }

        public void Dispose()
        {
            onConsole?.Invoke("CPLLCWS.Dispose()");
            ClientWebSocket s;
            CancellationTokenSource c;
            lock (sync)
            {
                if (disposed) return;
                disposed = true;
                s = socket;
                c = cancel;
                socket = null;
                cancel = null;
            }
            if (s == null) return;
            try
            {
                c.Cancel();
                s.Abort();
                s.Dispose();
                c.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCWS.Dispose()", e);
            }
        }
    }
}
