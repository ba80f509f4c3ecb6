/*
 * Event data that carries a port name, a newly parsed record and the current record.
 */
using System;

namespace Client 
{
    public class WITSRecordParsedEventArgs: EventArgs
    {
        public string Port { get; set; }
        public WITS_Record NewItem { get; set; }
        public WITS_Record CurrentRecord { get; set; }
    }
}
