using System;
using System.IO.Ports;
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

        public void Dispose()
        {
            farEnd.Close();
        }
    }
}
