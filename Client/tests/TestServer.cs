using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Client;
using Xunit;

// The client's wait handles are static and shared by every instance, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    /// <summary>
    /// A WITS server on 127.0.0.1 for one test, with the client started against it and every event
    /// the client raises collected.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        NetworkStream stream;
        public readonly WITSClientTCP Client = new WITSClientTCP();
        public Task<bool> Started;
        public readonly BlockingCollection<string> Statuses = new BlockingCollection<string>();
        public readonly BlockingCollection<string> Raw = new BlockingCollection<string>();
        public readonly BlockingCollection<WITSRecordParsedEventArgs> Parsed = new BlockingCollection<WITSRecordParsedEventArgs>();
        public readonly BlockingCollection<WITSRecordSentEventArgs> Sent = new BlockingCollection<WITSRecordSentEventArgs>();

        public TestServer()
        {
            listener.Start();
            Client.StatusReportedHandler += (s, e) => Statuses.Add(e.Message);
            Client.WITSReceivedHandler += (s, e) => Raw.Add(e.Message);
            Client.WITSRecordParsed += (s, e) => Parsed.Add(e);
            Client.WITSRecordSentHandler += (s, e) => Sent.Add(e);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>Starts the client as a caller would and accepts its connection.</summary>
        public void Start(Func<WITSClientTCP, int, bool> start)
        {
            Started = Task.Run(() => start(Client, Port));
            Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
            Assert.True(accepted.Wait(Timeout), "the client did not connect");
            stream = accepted.Result.GetStream();
            // The forwarding port and the timers are set up by then.
            WaitForStatus("Starting to receive WITS...");
        }

        public void Send(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public string Read(int length)
        {
            byte[] bytes = new byte[length];
            int read = 0;
            stream.ReadTimeout = (int)Timeout.TotalMilliseconds;
            while (read < length)
            {
                int count = stream.Read(bytes, read, length - read);
                Assert.True(count > 0, "the client closed the connection");
                read += count;
            }
            return Encoding.ASCII.GetString(bytes);
        }

        public static T Next<T>(BlockingCollection<T> events)
        {
            T item;
            Assert.True(events.TryTake(out item, Timeout), "no event within the timeout");
            return item;
        }

        public void WaitForStatus(string message)
        {
            while (Next(Statuses) != message) { }
        }

        /// <summary>
        /// Stops the client. The receive loop sees the cancellation after the next chunk, so the
        /// server sends once more; Start then returns.
        /// </summary>
        public bool Stop()
        {
            Task stopping = Task.Run(() => Client.StopAsync());
            WaitForStatus("Stopping...");
            Send("\r\n");
            Assert.True(stopping.Wait(Timeout), "StopAsync did not return");
            Assert.True(Started.Wait(Timeout), "Start did not return");
            return Started.Result;
        }

        public void Dispose()
        {
            if (stream != null) stream.Dispose();
            listener.Stop();
        }
    }
}
