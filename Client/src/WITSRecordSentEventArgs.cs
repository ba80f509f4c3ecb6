/*
 * Event data that pairs a port name with one record item.
 */
using System;

namespace Client
{
    public class WITSRecordSentEventArgs: EventArgs
    {
        public string Port { get; set; }
        public WITS_Record NewItem { get; set; }
    }
}
