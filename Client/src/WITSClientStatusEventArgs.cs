/*
 * Event data that carries a single text status message to subscribers.
 */
using System;

namespace Client 
{
    public class WITSClientStatusEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
