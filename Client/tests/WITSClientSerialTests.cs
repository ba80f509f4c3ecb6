/*
 * Tests WITSClientSerial over a TestSerialLine: the client opens the line's near end, and the test
 * reads whole records from the other end. Starting must open the port, raise PropertyChanged for
 * IsOpen and write the request framed between "&&" and "!!" lines. After a second start and then a
 * stop, nothing may still poll or report. The second test needs no line: a stop before any start
 * and a port path that cannot open both return false, and every status handler gets the same
 * messages.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Client.Tests
{
    public class WITSClientSerialTests
    {
        [Fact]
        public void Opens_the_port_sends_polling_packets_and_closes()
        {
            using (var line = new TestSerialLine())
            {
                var client = new WITSClientSerial();
                var changed = new List<string>();
                client.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                var statuses = new BlockingCollection<string>();
                client.StatusReportedHandler += (s, e) => statuses.Add(e.Message);

                Assert.True(client.StartSerial(TestSerialLine.NearEnd, 9600, true, 100, "0111-42"));
                Assert.True(client.IsOpen);
                Assert.Contains("IsOpen", changed);
                Assert.Equal("&&\r\n0111-42\r\n!!\r\n", line.ReadRecord());

                // Starting again replaces the first start's timer, so nothing polls after the stop.
                Assert.True(client.StartSerial(TestSerialLine.NearEnd, 9600, true, 100, "0111-42"));
                Assert.Equal("&&\r\n0111-42\r\n!!\r\n", line.ReadRecord());
                Assert.True(client.StopSerial());
                Assert.False(client.IsOpen);
                // The sleep lets a tick that is already running finish and report. The loop then
                // empties the queue, so the final 500 ms wait fails only if a timer is still alive
                // after the stop.
                Thread.Sleep(300);
                string status;
                while (statuses.TryTake(out status)) { }
                Assert.False(statuses.TryTake(out status, 500), "still reporting: " + status);
            }
        }

        [Fact]
        public void Reports_a_port_that_cannot_open_and_a_stop_before_any_start()
        {
            var client = new WITSClientSerial();
            var statuses = new BlockingCollection<string>();
            client.StatusReportedHandler += (s, e) => statuses.Add(e.Message);
            var alsoReported = new BlockingCollection<string>();
            client.StatusReportedHandler += (s, e) => alsoReported.Add(e.Message);

            Assert.False(client.StopSerial());
            Assert.False(client.StartSerial("/nonexistent/ttyWITS"));
            Assert.False(client.IsOpen);
            // Status messages arrive asynchronously, in either order.
            var reported = new[] { TestServer.Next(statuses), TestServer.Next(statuses) };
            Assert.Contains("Opening Serial Port [/nonexistent/ttyWITS]...", reported);
            Assert.DoesNotContain(reported, m => string.IsNullOrEmpty(m));
            // Both handlers were added before the failed start, so the one message taken from the
            // second queue must be one of the two read from the first.
            Assert.Contains(TestServer.Next(alsoReported), reported);
        }
    }
}
