/*
 * Tests of the Support layer the hub link rests on: HTTP status handling, web socket close and
 * silence, the bounded ordered queue and the file flag. Servers are HttpListeners on 127.0.0.1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SOLNOTEC.Support;

namespace Tests
{
    public class SupportTests
    {
        /// <summary>
        /// Serves every request with handle until disposed.
        /// </summary>
        private static HttpListener serve(out int port, Func<HttpListenerContext, Task> handle)
        {
            // Serving runs in the background. Each request gets its own task, so a handler that
            // waits, like the silent socket's 30 seconds, does not hold up the next accept.
            port = Host.FreePort();
            HttpListener l = new HttpListener();
            l.Prefixes.Add($"http://127.0.0.1:{port}/");
            l.Start();
            Task.Run(async () =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext c;
                    // GetContextAsync throws once the listener is disposed, and that ends the
                    // loop.
                    try { c = await l.GetContextAsync(); } catch { return; }
                    _ = Task.Run(() => handle(c));
                }
            });
            return l;
        }

        [Fact]
        public void HttpReportsStatusAndNoAnswer()
        {
            HttpListener l = serve(out int port, c =>
            {
                // Any URL containing "denied" gets 401 and everything else gets 200. The body
                // echoes the raw URL, so the test sees the exact path that arrived.
                c.Response.StatusCode = c.Request.RawUrl.Contains("denied") ? 401 : 200;
                byte[] b = Encoding.UTF8.GetBytes(c.Request.RawUrl);
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
                return Task.CompletedTask;
            });
            using (l)
            using (SOLNOTECHttp h = new SOLNOTECHttp(false, true))
            {
                h.Link($"http://127.0.0.1:{port}/", 5, "application/json");
                // The doubled slash of a mode path reaches the server unchanged.
                Assert.Equal("/apps/api/7//modes/1?access_token=a", h.getString("/apps/api/7//modes/1?access_token=a", 1));
                Assert.True(h.Answered && h.Succeeded);
                Assert.Equal(200, h.Status);
                Assert.Equal(string.Empty, h.NoAnswerReason);
                // A 401 still counts as answered but not as succeeded.
                h.getString("denied", 1);
                Assert.True(h.Answered);
                Assert.False(h.Succeeded);
                Assert.Equal(401, h.Status);
            }
            using (SOLNOTECHttp h = new SOLNOTECHttp(false, true))
            {
                // Nothing listens on a fresh free port. getString returns empty, Status stays 0
                // and NoAnswerReason carries text.
                h.Link($"http://127.0.0.1:{Host.FreePort()}/", 5, "application/json");
                Assert.Equal(string.Empty, h.getString("/x", 2));
                Assert.False(h.Answered || h.Succeeded);
                Assert.Equal(0, h.Status);
                Assert.NotEqual(string.Empty, h.NoAnswerReason);
            }
        }

        /// <summary>
        /// Opens a socket on a server that runs serverSide on the accepted socket, and returns
        /// whether onClosed came within 10 seconds, with the messages received.
        /// </summary>
        private static bool closes(Func<WebSocket, Task> serverSide, int silentSeconds, bool ownClient, List<string> messages)
        {
            HttpListener l = serve(out int port, async c =>
            {
                WebSocket s = (await c.AcceptWebSocketAsync(null)).WebSocket;
                await serverSide(s);
            });
            using (l)
            using (CPLLCWS ws = new CPLLCWS { UseOwnClient = ownClient, SilentSeconds = silentSeconds })
            {
                ManualResetEventSlim opened = new ManualResetEventSlim();
                ManualResetEventSlim closed = new ManualResetEventSlim();
                ws.onOpened = () => opened.Set();
                ws.onClosed = () => closed.Set();
                // The lock is there because callbacks may run on a thread other than the test's.
                ws.onMessageReceived = m => { lock (messages) messages.Add(m); };
                ws.Link($"ws://127.0.0.1:{port}/eventsocket");
                ws.Open();
                // The socket must open within 5 seconds, or the test fails before the close is
                // awaited.
                Assert.True(opened.Wait(5000));
                // The close result is taken before the using blocks dispose the socket, so a close
                // raised by disposal is not counted.
                return closed.Wait(10000);
            }
        }

        [Fact]
        public void SocketClosedByServerRaisesClosed()
        {
            List<string> messages = new List<string>();
            Assert.True(closes(async s =>
            {
                // The JSON is sent in two frames, the first with endOfMessage false. The client is
                // expected to join them into one message before onMessageReceived.
                await s.SendAsync(Encoding.UTF8.GetBytes("{\"a\":"), WebSocketMessageType.Text, false, CancellationToken.None);
                await s.SendAsync(Encoding.UTF8.GetBytes("1}"), WebSocketMessageType.Text, true, CancellationToken.None);
                await s.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            }, 0, false, messages));
            Assert.Equal(new[] { "{\"a\":1}" }, messages);
        }

        [Fact]
        public void SilentSocketRaisesClosed()
        {
            // The server accepts and then says nothing for 30 seconds. With SilentSeconds at 1 the
            // client must close within the 10-second wait, long before the server would.
            Assert.True(closes(s => Task.Delay(30000), 1, true, new List<string>()));
        }

        [Fact]
        public void QueueKeepsOrderAndRefusesPastItsBound()
        {
            PCQueue<int> q = new PCQueue<int>("test", ThreadPriority.Normal, 3);
            List<int> seen = new List<int>();
            ManualResetEventSlim release = new ManualResetEventSlim();
            // The worker blocks on item 0 until release is set, or for at most 5 seconds.
            q.onDequeued = i => { if (i == 0) release.Wait(5000); lock (seen) seen.Add(i); };
            Assert.True(q.TryEnqueue(0));
            // This is only a 200 ms pause, so the worker has taken 0 off the queue before it is
            // filled.
            SpinWait.SpinUntil(() => false, 200);
            // 0 is held by the worker, so 1, 2 and 3 fill the queue and 4 is refused.
            for (int i = 1; i <= 3; i++) Assert.True(q.TryEnqueue(i));
            Assert.False(q.TryEnqueue(4));
            release.Set();
            // Stop(true) is expected to let queued items finish, since seen must hold all four
            // items afterwards.
            q.Stop(true);
            Assert.Equal(new[] { 0, 1, 2, 3 }, seen);
            // Once stopped, the queue refuses new items.
            Assert.False(q.TryEnqueue(5));
        }

        [Fact]
        public void FileFlagFollowsTheFile()
        {
            // A unique temp directory keeps parallel runs from seeing each other's flag file.
            string dir = Path.Combine(Path.GetTempPath(), "flag" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "SOLNOTEC.debug");
            using (SOLNOTECFileFlag f = new SOLNOTECFileFlag(dir, "SOLNOTEC.debug"))
            {
                List<bool> changes = new List<bool>();
                f.onChanged = v => { lock (changes) changes.Add(v); };
                f.Start();
                Assert.False(f.isSet);
                // An empty file is enough to set the flag. The state is polled for up to 5 seconds
                // each way.
                File.WriteAllText(file, string.Empty);
                Assert.True(SpinWait.SpinUntil(() => f.isSet, 5000));
                File.Delete(file);
                Assert.True(SpinWait.SpinUntil(() => !f.isSet, 5000));
                // Exactly one change is reported for each edge, true on creation and false on
                // deletion.
                lock (changes) Assert.Equal(new[] { true, false }, changes);
            }
            // The directory is removed only after the using block has disposed the flag.
            Directory.Delete(dir, true);
        }
    }
}
