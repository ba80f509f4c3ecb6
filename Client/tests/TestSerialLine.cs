using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The far end (WITS_SERIAL_B) of the serial line that stubs/serial-line.sh starts; the client
    /// under test opens the near end (WITS_SERIAL_A).
    /// </summary>
    sealed class TestSerialLine : IDisposable
    {
        public static string NearEnd { get { return End("WITS_SERIAL_A"); } }

        readonly SerialPort farEnd = new SerialPort(End("WITS_SERIAL_B"));

        public TestSerialLine()
        {
            farEnd.ReadTimeout = (int)TestServer.Timeout.TotalMilliseconds;
            farEnd.Open();
            farEnd.DiscardInBuffer();
        }

        static string End(string variable)
        {
            string name = Environment.GetEnvironmentVariable(variable);
            Assert.False(string.IsNullOrEmpty(name), variable + " is unset: run the tests through stubs/serial-line.sh");
            return name;
        }

        /// <summary>Reads up to the end of the next framed record.</summary>
        public string ReadRecord()
        {
            return farEnd.ReadTo("!!\r\n") + "!!\r\n";
        }

        /// <summary>Whether this process holds the near end open, read from /proc/self/fd.</summary>
        public static bool NearEndIsOpen()
        {
            string device = Target(NearEnd);
            return Directory.GetFiles("/proc/self/fd").Any(fd => Target(fd) == device);
        }

        static string Target(string link)
        {
            var buffer = new byte[256];
            int length = readlink(link, buffer, buffer.Length);
            return length < 0 ? null : Encoding.ASCII.GetString(buffer, 0, length);
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buffer, int size);

        public void Dispose()
        {
            farEnd.Close();
        }
    }
}
