/*
 * Runs WITSClientTCP against TestServer. TestServer listens on loopback, runs the client's Start
 * on another task kept in Started, and queues the client's raw text, parsed records, forwarded
 * writes and status messages for TestServer.Next to take. The tests send WITS text in pieces and
 * in bursts. They check how records are reassembled, merged into one running record, dropped when
 * broken, polled for and forwarded to a serial line. They also check that Start and StopAsync
 * return whichever side closes the connection, and when the connection is refused.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Client.Tests
{
    public class WITSClientTCPTests
    {
        [Fact]
        public void Receives_raw_text_and_merges_parsed_records_until_stopped()
        {
            using (var server = new TestServer())
            {
                server.Start((c, port) => c.Start("127.0.0.1", port));
                // One record is split over three sends. Each piece comes back as raw text
                // unchanged, and only the piece holding "!!" completes a parsed record.
                string[] parts = { "&&\r\n01081", "2.5\r\n0110", "40.0\r\n!!\r\n" };
                foreach (string part in parts)
                {
                    server.Send(part);
                    Assert.Equal(part, TestServer.Next(server.Raw));
                }
                var first = TestServer.Next(server.Parsed);

                // Records that arrive together merge in the order they were sent; their events
                // may come in any order.
                server.Send("&&\r\n010813.0\r\n0112 7\r\n!!\r\n&&\r\n010814.0\r\n!!\r\n&&\r\n0112 8\r\n011041.0\r\n!!\r\n");
                var burst = new[] { TestServer.Next(server.Parsed), TestServer.Next(server.Parsed), TestServer.Next(server.Parsed) };
                // Events are matched by their first new item because their order is not fixed.
                var last = burst.Single(e => e.NewItem.Items[0] == "0112 8");
                Assert.Equal(new[] { "010814.0", "011041.0", "0112 8" }, last.CurrentRecord.Items);
                var second = burst.Single(e => e.NewItem.Items[0] == "010813.0");
                Assert.Equal(new[] { "010813.0", "0112 7" }, second.NewItem.Items);
                Assert.Equal(new[] { "010813.0", "011040.0", "0112 7" }, second.CurrentRecord.Items);
                // What an event reported stays as it was when its record was parsed.
                Assert.Equal(new[] { "010812.5", "011040.0" }, first.NewItem.Items);
                Assert.Equal(new[] { "010812.5", "011040.0" }, first.CurrentRecord.Items);

                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void Parser_drops_broken_records_and_ignores_stray_marks()
        {
            using (var server = new TestServer())
            {
                server.Start((c, port) => c.Start("127.0.0.1", port));
                // A '&' inside a record drops it, "!!" outside one is ignored, and a record without a
                // data line is dropped.
                server.Send("&&\r\n0108 1\r\n&&\r\n0110 2\r\n!!\r\n!!\r\n&&\r\n!!\r\n&&\r\n0112 3\r\n!!\r\n");
                var records = new[] { TestServer.Next(server.Parsed), TestServer.Next(server.Parsed) };
                Assert.Equal(new[] { "0110 2", "0112 3" }, records.Select(r => r.NewItem.Items[0]).OrderBy(s => s));
                // The current record holds no 0108 item, so the dropped "0108 1" was never merged.
                Assert.Equal(new[] { "0110 2", "0112 3" }, records.Single(r => r.NewItem.Items[0] == "0112 3").CurrentRecord.Items);
                WITSRecordParsedEventArgs extra;
                // No third event may follow within 500 ms.
                Assert.False(server.Parsed.TryTake(out extra, 500));
                server.Stop();
            }
        }

        [Fact]
        public void Start_returns_when_the_server_closes_the_connection()
        {
            using (var server = new TestServer())
            {
                server.Start((c, port) => c.Start("127.0.0.1", port));
                server.Send("&&\r\n0116 50.0\r\n!!\r\n");
                Assert.Equal("0116 50.0", TestServer.Next(server.Parsed).NewItem.Items[0]);
                // Disposing the server closes the connection from the server's side. Start must
                // then end on its own and return true, since the connection was made, and a later
                // StopAsync must not hang.
                server.Dispose();

                Assert.True(server.Started.Wait(TestServer.Timeout), "Start did not return");
                Assert.True(server.Started.Result);
                Assert.True(Task.Run(() => server.Client.StopAsync()).Wait(TestServer.Timeout), "StopAsync did not return");
            }
        }

        [Fact]
        public void StopAsync_returns_when_the_server_closes_the_connection_while_it_waits()
        {
            using (var server = new TestServer())
            {
                server.Start((c, port) => c.Start("127.0.0.1", port));
                Task stopping = Task.Run(() => server.Client.StopAsync());
                // Waiting for this status makes sure StopAsync is already waiting when the server
                // closes, which is the case under test.
                server.WaitForStatus("Stopping...");
                server.Dispose();

                Assert.True(stopping.Wait(TestServer.Timeout), "StopAsync did not return");
                Assert.True(server.Started.Wait(TestServer.Timeout), "Start did not return");
            }
        }

        [Fact]
        public void Connects_to_a_host_name_with_one_address_and_raises_events_to_every_handler()
        {
            using (var server = new TestServer())
            {
                var statuses = new BlockingCollection<string>();
                var parsed = new BlockingCollection<WITSRecordParsedEventArgs>();
                // These handlers sit beside TestServer's own, so both queues must receive the same
                // record.
                server.Client.StatusReportedHandler += (s, e) => statuses.Add(e.Message);
                server.Client.WITSRecordParsed += (s, e) => parsed.Add(e);
                // localhost resolves to 127.0.0.1 alone.
                server.Start((c, port) => c.Start("localhost", port));
                server.Send("&&\r\n0116 50.0\r\n!!\r\n");
                Assert.Equal("0116 50.0", TestServer.Next(server.Parsed).NewItem.Items[0]);
                Assert.Equal("0116 50.0", TestServer.Next(parsed).NewItem.Items[0]);
                // Skips earlier status messages until the receive loop reports that it has begun.
                while (TestServer.Next(statuses) != "Starting to receive WITS...") { }
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void Sends_framed_polling_packets()
        {
            using (var server = new TestServer())
            {
                server.Start((c, port) => c.Start("127.0.0.1", port, true, 100, "0111-42"));
                // The packet is 17 characters: 4 for "&&\r\n", 9 for "0111-42\r\n" and 4 for
                // "!!\r\n". Two reads show that it repeats.
                Assert.Equal("&&\r\n0111-42\r\n!!\r\n", server.Read(17));
                Assert.Equal("&&\r\n0111-42\r\n!!\r\n", server.Read(17));
                server.Stop();
            }
        }

        [Fact]
        public void Refused_connection_is_reported_and_Start_returns_false()
        {
            // A listener on port 0 gets a free port from the system. Stopping it at once leaves
            // that port closed, so the connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var client = new WITSClientTCP();
            var statuses = new BlockingCollection<string>();
            client.StatusReportedHandler += (s, e) => statuses.Add(e.Message);
            Task<bool> started = Task.Run(() => client.Start("127.0.0.1", port));

            Assert.True(started.Wait(TestServer.Timeout), "Start did not return");
            Assert.False(started.Result);
            Assert.True(Task.Run(() => client.StopAsync()).Wait(TestServer.Timeout), "StopAsync did not return");
            var reported = new List<string>();
            // Both failure messages must arrive, in any order and among other messages. The loop
            // takes messages until it has seen both.
            while (!reported.Contains("Failed to connect via TCP: ConnectionRefused") || !reported.Contains("Failed to connect via TCP."))
                reported.Add(TestServer.Next(statuses));
        }

        [Fact]
        public void Forwards_each_new_record_to_the_serial_port()
        {
            using (var line = new TestSerialLine())
            using (var server = new TestServer())
            {
                // ForwardPort is set before Start, and Start is given forwardPort: true.
                server.Client.ForwardPort = TestSerialLine.NearEnd;
                server.Start((c, port) => c.Start("127.0.0.1", port, forwardPort: true));
                server.Send("&&\r\n010812.5\r\n011040.0\r\n!!\r\n&&\r\n010813.0\r\n!!\r\n");

                // Each record is written to the line as soon as it is parsed, framed as received.
                // The second record is written alone, not as the merged record.
                Assert.Equal("&&\r\n010812.5\r\n011040.0\r\n!!\r\n", line.ReadRecord());
                Assert.Equal("&&\r\n010813.0\r\n!!\r\n", line.ReadRecord());
                var sent = TestServer.Next(server.Sent);
                Assert.Equal(TestSerialLine.NearEnd, sent.Port);
                // The port stays open while the client runs, and Stop closes it.
                Assert.True(TestSerialLine.NearEndIsOpen());
                server.Stop();
                Assert.False(TestSerialLine.NearEndIsOpen());
            }
        }

        [Fact]
        public void Forwards_the_merged_record_at_a_fixed_interval()
        {
            using (var line = new TestSerialLine())
            using (var server = new TestServer())
            {
                server.Client.ForwardPort = TestSerialLine.NearEnd;
                server.Start((c, port) => c.Start("127.0.0.1", port, forwardPort: true,
                    forwardAtFixedInterval: true, forwardInterval: 100));
                server.Send("&&\r\n010812.5\r\n011040.0\r\n!!\r\n");
                TestServer.Next(server.Parsed);
                server.Send("&&\r\n010813.0\r\n!!\r\n");
                TestServer.Next(server.Parsed);

                // On a 100 ms timer, the line carries the current merged record rather than each
                // new one. After "010813.0" merges into the first record, it reads ["010813.0",
                // "011040.0"]. Earlier ticks may write only the first record, so the loop skips
                // until the merged one appears, and the next tick must repeat it.
                while (line.ReadRecord() != "&&\r\n010813.0\r\n011040.0\r\n!!\r\n") { }
                Assert.Equal("&&\r\n010813.0\r\n011040.0\r\n!!\r\n", line.ReadRecord());
                Assert.Equal(TestSerialLine.NearEnd, TestServer.Next(server.Sent).Port);
                server.Stop();
            }
        }
    }
}
