/*
 * Event data that pairs a received text message with its port name.
 */
using System;

namespace Client
{
    public class WITSReceivedEventArgs: EventArgs
    {
        public string Port { get; set; }
        public string Message { get; set; }
    }
}
