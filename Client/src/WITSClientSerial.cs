/*
 * Reads WITS text from one serial port, feeds each chunk to a WITS_Parser and keeps a running
 * merged record, with the option to relay records to a second serial port. StartSerial opens the
 * input port and, if asked, the forwarding port. It then starts up to two timers: one writes a
 * framed polling message to the input port, the other writes the latest merged record to the
 * forwarding port. Incoming data arrives on the SerialPort event thread in DataReceivedHandler and
 * is pushed to the parser under parserLock. Each parsed record comes back through OnRecordParsed,
 * which updates lastRecord under recordLock. Records are forwarded either at once per parsed
 * record or on the timer, never both, and StopSerial closes the timers and both ports.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Timers;
using System.Net.Sockets;
using System.Threading;

namespace Client
{
    public class WITSClientSerial : INotifyPropertyChanged
    {
        /// <summary>
        /// Input port: received data from it goes to the parser and polling messages are written to
        /// it. It is null before a start, after StopSerial and after a failed start.
        /// </summary>
        private SerialPort mySerialPort;
        /// <summary>
        /// Output port for relayed records, opened with the same baud rate, parity, stop bits, data
        /// bits and handshake as the input port. It stays null when forwarding is off, when
        /// ForwardPort is empty or when opening it failed.
        /// </summary>
        private SerialPort forwardSerialPort;
        /// <summary>
        /// Serializes DataReceivedHandler, so chunks are read and pushed to the parser one at a
        /// time, in arrival order.
        /// </summary>
        private readonly object parserLock = new object();
        /// <summary>
        /// Guards lastRecord between parse callbacks and the forwarding timer, which run on
        /// different threads.
        /// </summary>
        private readonly object recordLock = new object();
        /// <summary>
        /// Copied from StartSerial's arguments; OnRecordParsed forwards at once only when this is
        /// true and forwardingAtFixedInterval is false.
        /// </summary>
        private bool isForwardingPort;
        private bool forwardingAtFixedInterval;

        private System.Timers.Timer requestTimer;
        private System.Timers.Timer forwardTimer;

        private WITS_Parser parser;
        private string portStr;
        private string pollingStr;
        /// <summary>
        /// Running merged record. Neither StopSerial nor StartSerial clears it, so it carries over
        /// to a restart on the same instance.
        /// </summary>
        private WITS_Record lastRecord;
        /// <summary>
        /// Name of the forwarding port. It is read inside StartSerial, so it has to be set before
        /// that call.
        /// </summary>
        public string ForwardPort { get; set; }

        public bool IsOpen
        {
            // False when no port object exists, for example before StartSerial or after
            // StopSerial.
            get { return mySerialPort == null ? false : mySerialPort.IsOpen; }
        }
        #region "Event Handlers"
        public event EventHandler<WITSClientStatusEventArgs> StatusReportedHandler;
        public event EventHandler<WITSRecordParsedEventArgs> WITSRecordParsed;
        public event EventHandler<WITSReceivedEventArgs> WITSReceivedHandler;
        public event EventHandler<WITSRecordSentEventArgs> WITSRecordSentHandler;
        #endregion
        /// <summary>
        /// Returns true once the input port has been opened, even if the forwarding port failed to
        /// open; that failure is reported and forwarding is then skipped. An exception while
        /// opening the input port or creating the timers closes whatever was set up and returns
        /// false.
        /// </summary>
        public bool StartSerial(string port, int baudRate = 9600, bool sendPollingPackets = false,
                                double pollingInterval = 5000,
                                string pollingMessage = "0111-9999.99",
                                bool forwardPort = false, bool forwardAtFixedInterval = false,
                                double forwardInterval = 5000,
                                Parity parity = Parity.None, StopBits stopBits = StopBits.One, int dataBits = 8,
                                Handshake handShake = Handshake.None)
        {
            try 
            {
                // An empty name is only reported; the start goes on to the steps below.
                if (String.IsNullOrEmpty(port))
                {
                    OnReportStatus("Invalid serial port.");
                }

                portStr = port;

                // With the default message, pollingStr becomes "&&\r\n0111-9999.99\r\n!!\r\n": the
                // message on its own line between an "&&" line and a "!!" line.
                pollingStr = "&&\r\n" + pollingMessage + "\r\n!!\r\n";
                isForwardingPort = forwardPort;
                forwardingAtFixedInterval = forwardAtFixedInterval;

                // A new parser is made on each start, and it reports every record it completes
                // through OnRecordParsed.
                parser = new WITS_Parser(OnRecordParsed);

                // Starting again on the same instance stops the previous start first: its timers
                // and both ports are closed.
                if (mySerialPort != null)
                {
                    StopSerial();
                }
                mySerialPort = new SerialPort(port);
                mySerialPort.BaudRate = baudRate;
                mySerialPort.Parity = parity;
                mySerialPort.StopBits = stopBits;
                mySerialPort.DataBits = dataBits;
                mySerialPort.Handshake = handShake;
                // SerialPort raises DataReceived on a thread of its own, not on the caller's
                // thread.
                mySerialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(DataReceivedHandler);

                OnReportStatus("Opening Serial Port [" + port + "]...");
                mySerialPort.Open();

                if (mySerialPort.IsOpen)
                {
                    OnReportStatus("Serial Port [" + port + "] is connected.");
                    OnPropertyChanged("IsOpen");

                    // Forwarding is set up only after the input port is confirmed open, and only
                    // when a forwarding port name was given.
                    if (forwardPort && (!String.IsNullOrEmpty(ForwardPort)))
                    {
                        // Closes a forwarding port that is still open from earlier before a new
                        // one is created.
                        if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
                        {
                            forwardSerialPort.Close();
                            forwardSerialPort = null;
                        }
                        forwardSerialPort = new SerialPort(ForwardPort);
                        forwardSerialPort.BaudRate = baudRate;
                        forwardSerialPort.Parity = parity;
                        forwardSerialPort.StopBits = stopBits;
                        forwardSerialPort.DataBits = dataBits;
                        forwardSerialPort.Handshake = handShake;

                        OnReportStatus("Opening Serial Port [" + ForwardPort + "] for forwarding...");
                        // A failure here is contained: the forwarding port is left null and the
                        // start still succeeds.
                        try
                        {
                            forwardSerialPort.Open();
                            if (forwardSerialPort.IsOpen)
                            {
                                OnReportStatus("Serial Port [" + ForwardPort + "] is connected.");
                            }
                        }
                        catch (Exception ex)
                        {
                            OnReportStatus(ex.Message);
                            if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
                            {
                                forwardSerialPort.Close();
                            }
                            forwardSerialPort = null;
                        }
                    }
                }

                if (sendPollingPackets)
                {
                    // AutoReset makes the timer fire every pollingInterval milliseconds until it
                    // is closed, and each tick runs OnTimedEvent on a thread-pool thread.
                    requestTimer = new System.Timers.Timer(pollingInterval);
                    // Hook up the Elapsed event for the timer. 
                    requestTimer.Elapsed += OnTimedEvent;
                    requestTimer.AutoReset = true;
                    requestTimer.Enabled = true;
                }
                // This timer is created whenever fixed-interval forwarding was asked for, even if
                // the forwarding port did not open; OnTimedForwardEvent then finds no open port
                // and sends nothing.
                if (forwardPort & forwardAtFixedInterval)
                {
                    forwardTimer = new System.Timers.Timer(forwardInterval);
                    // Hook up the Elapsed event for the timer. 
                    forwardTimer.Elapsed += OnTimedForwardEvent;
                    forwardTimer.AutoReset = true;
                    forwardTimer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                OnReportStatus(ex.Message);

                // Unwinds everything this call set up, so a failed start leaves both ports and
                // both timers null.
                if ((requestTimer != null) && (requestTimer.Enabled))
                {
                    requestTimer.Close();
                    requestTimer = null;
                }
                if ((forwardTimer != null) && (forwardTimer.Enabled))
                {
                    forwardTimer.Close();
                    forwardTimer = null;
                }
                if ((mySerialPort != null) && (mySerialPort.IsOpen))
                {
                    mySerialPort.Close();
                }
                mySerialPort = null;
                if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
                {
                    forwardSerialPort.Close();
                }
                forwardSerialPort = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when nothing was started (there is no input port) or when closing throws.
        /// Otherwise it closes the timers, then both ports, clears them and raises the IsOpen
        /// change.
        /// </summary>
        public bool StopSerial()
        {
            try
            {
                if (mySerialPort == null)
                {
                    return false;
                }

                if ((requestTimer != null) && (requestTimer.Enabled))
                {
                    requestTimer.Close();
                }
                requestTimer = null;
                if ((forwardTimer != null) && (forwardTimer.Enabled))
                {
                    forwardTimer.Close();
                }
                forwardTimer = null;

                if ((mySerialPort != null) && (mySerialPort.IsOpen))
                {
                    OnReportStatus("Closing Serial Port [" + portStr + "]...");
                    mySerialPort.Close();

                    if (mySerialPort.IsOpen == false)
                    {
                        OnReportStatus("[" + portStr + "] Serial port closed.");
                    }
                }
                if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
                {
                    OnReportStatus("Closing Serial Port [" + ForwardPort + "]...");
                    forwardSerialPort.Close();

                    if (forwardSerialPort.IsOpen == false)
                    {
                        OnReportStatus("[" + ForwardPort + "] Forwarding serial port closed.");
                    }
                }
                forwardSerialPort = null;
                mySerialPort = null;
                OnPropertyChanged("IsOpen");
                return true;
            }
            catch (Exception ex)
            {
                OnReportStatus(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Writes only while the input port is open and otherwise does nothing. Write errors are
        /// reported with their full text instead of being thrown, and the IsOpen change is raised
        /// after every call.
        /// </summary>
        private void Write(string str)
        {
            try
            {
                if ((mySerialPort != null) && (mySerialPort.IsOpen))
                {
                    mySerialPort.Write(str);
                }
                OnPropertyChanged("IsOpen");
            }
            catch (Exception ex)
            {
                OnReportStatus(ex.ToString());
            }
        }
        /// <summary>
        /// Write catches its own errors, so "Polling packet sent." is reported on every tick,
        /// including when the port was closed and nothing was written.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                Write(pollingStr);
                OnReportStatus("Polling packet sent.");
            }
            catch
            {
                OnReportStatus("[" + portStr + "] failed to send polling request.");
            }
        }
        /// <summary>
        /// Sends a clone of the merged record on every tick, whether or not it has changed since
        /// the last tick; before the first record is parsed, nothing is sent. The clone is taken
        /// under recordLock, so the port write and the event run outside the lock.
        /// </summary>
        private void OnTimedForwardEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
                {
                    WITS_Record cloneRecord = null;
                    lock (recordLock)
                    {
                        cloneRecord = lastRecord != null ? lastRecord.Clone() : null;
                    }
                    if (cloneRecord != null)
                    {
                        forwardSerialPort.Write(cloneRecord.ToWITS());

                        OnReportStatus("Forward To [" + ForwardPort + "] " + cloneRecord.ToString());
                        WITSRecordSentEventArgs recordSentEventArgs = new WITSRecordSentEventArgs();
                        recordSentEventArgs.Port = ForwardPort;
                        recordSentEventArgs.NewItem = cloneRecord;
                        if (WITSRecordSentHandler != null)
                        {
                            WITSRecordSentHandler.BeginInvokeEach(this, recordSentEventArgs);
                        }
                    }
                }
            }
            catch
            {
                OnReportStatus("Forward To [" + ForwardPort + "] failed.");
            }
        }
        /// <summary>
        /// ReadExisting returns whatever has arrived, so a chunk can hold part of a record or
        /// several records. The raw chunk is reported through WITSReceivedHandler before it is
        /// pushed to the parser.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                lock (parserLock)
                {
                    string indata = ((SerialPort)sender).ReadExisting();
                    WITSReceivedEventArgs args = new WITSReceivedEventArgs();
                    args.Port = portStr;
                    args.Message = indata;

                    if (WITSReceivedHandler != null)
                    {
                        WITSReceivedHandler.BeginInvokeEach(this, args);
                    }

                    if (parser != null)
                    {
                        parser.Push(indata);
                    }
                }
            }
            catch (Exception ex)
            {
                OnReportStatus(ex.ToString());
            }
        }
        #region "Event Functions"
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Status messages are raised from the caller's thread, from port event threads and from
        /// timer threads alike.
        /// </summary>
        private void OnReportStatus(String message)
        {
            WITSClientStatusEventArgs args = new WITSClientStatusEventArgs();
            args.Message = message;
            if (StatusReportedHandler != null)
            {
                StatusReportedHandler.BeginInvokeEach(this, args);
            }
        }
        /// <summary>
        /// A copy of the first parsed record becomes lastRecord, and later ones are merged into it
        /// with Update. All of this happens under recordLock, which the timer also takes.
        /// </summary>
        private void OnRecordParsed(WITS_Record record)
        {
            WITS_Record cloneRecord = null;
            lock(recordLock)
            {
                if (lastRecord == null)
                {
                    lastRecord = record.Clone();
                }
                else
                {
                    lastRecord.Update(record);
                }
                // The clone is taken inside the lock, so the event and the write below use a copy
                // separate from lastRecord.
                cloneRecord = lastRecord.Clone();

                if (this.WITSRecordParsed != null)
                {
                    WITSRecordParsedEventArgs args = new WITSRecordParsedEventArgs();
                    args.Port = portStr;
                    // NewItem is the record just parsed; CurrentRecord is the merged snapshot.
                    args.NewItem = record;
                    args.CurrentRecord = cloneRecord;

                    this.WITSRecordParsed.BeginInvokeEach(this, args);
                }
            }
            // The port write happens after recordLock is released, so a slow write does not hold
            // up the forwarding timer or the next parse.
            try
            {
                // Immediate forwarding writes the merged snapshot, not the record just parsed.
                if (isForwardingPort && (!forwardingAtFixedInterval)
                    && (forwardSerialPort != null) && (forwardSerialPort.IsOpen) && (cloneRecord != null))
                {
                    forwardSerialPort.Write(cloneRecord.ToWITS());
                    OnReportStatus("Forward To [" + ForwardPort + "] " + cloneRecord.ToString());
                    WITSRecordSentEventArgs recordSentEventArgs = new WITSRecordSentEventArgs();
                    recordSentEventArgs.Port = ForwardPort;
                    recordSentEventArgs.NewItem = cloneRecord;
                    if (WITSRecordSentHandler != null)
                    {
                        WITSRecordSentHandler.BeginInvokeEach(this, recordSentEventArgs);
                    }
                }
            }
            catch
            {
                OnReportStatus("Forward To [" + ForwardPort + "] failed.");
            }
        }
        #endregion

    }
}
