/*
 * Connects to a WITS server over TCP, receives its stream chunk by chunk into a WITS_Parser, keeps
 * a merged record and can relay records to a serial port. Start resolves the address, connects
 * with BeginConnect and blocks on connectDone, then opens the optional forwarding port and starts
 * the polling and forwarding timers. It then runs a loop that issues one BeginReceive at a time
 * and waits on receiveDone. ReceiveCallback decodes the bytes as ASCII and pushes them under
 * parserLock, and parsed records return through OnRecordParsed, which updates lastRecord under
 * recordLock. StopAsync cancels the token and waits on cancellationDone for an acknowledgement
 * before Stop shuts the socket down.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.IO.Ports;
using System.Threading.Tasks;

namespace Client
{
    public class WITSClientTCP : INotifyPropertyChanged
    {
        /// <summary>
        /// Connected socket. The receive loop, the polling timer and OnRecordParsed all read it;
        /// Stop and a failed connect set it to null, which ends the receive loop.
        /// </summary>
        private Socket client;
        private WITS_Parser parser;
        private WITS_Record lastRecord;
        private bool isForwardingPort;
        private bool forwardingAtFixedInterval;
        private SerialPort forwardSerialPort;

        /// <summary>
        /// Signalling events between Start, StopAsync and the socket callbacks. They are static
        /// fields, so every instance of this class shares them.
        /// </summary>
        private static readonly ManualResetEvent connectDone = new ManualResetEvent(false);
        private static readonly ManualResetEvent sendDone = new ManualResetEvent(false);
        private static readonly ManualResetEvent receiveDone = new ManualResetEvent(false);
        private static readonly ManualResetEvent cancellationDone = new ManualResetEvent(false);

        /// <summary>
        /// Remote TCP port, set by Start; its text is also the Port of received-data events.
        /// </summary>
        private int port = 11000;
        private System.Timers.Timer requestTimer;
        private System.Timers.Timer forwardTimer;

        private readonly object parserLock = new object();
        private readonly object recordLock = new object();

        /// <summary>
        /// Created once in the constructor. StopAsync cancels it, and the receive loop, Receive and
        /// the forwarding timer check its token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken token;

        private string pollingStr = string.Empty;

        public string ForwardPort { get; set; }
        public WITSClientTCP()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            this.token = this.cancellationTokenSource.Token;
        }
        #region "Event Handlers"
        public event EventHandler<WITSClientStatusEventArgs> StatusReportedHandler;
        public event EventHandler<WITSRecordParsedEventArgs> WITSRecordParsed;
        public event EventHandler<WITSReceivedEventArgs> WITSReceivedHandler;
        public event EventHandler<WITSRecordSentEventArgs> WITSRecordSentHandler;
        #endregion
        /// <summary>
        /// Returns at once, and the bool that Start returns is not observed. If the token is
        /// already cancelled when Task.Run is called, the task is cancelled without running Start.
        /// </summary>
        public void StartAsync(string server, int tcpPort, bool sendPollingPackets = false,
                                double pollingInterval = 5000,
                                string pollingMessage = "0111-9999.99",
                                bool forwardPort = false,
                                bool forwardAtFixedInterval = false,
                                double forwardInterval = 5000,
                                int baudRate = 9600, Parity parity = Parity.None,
                                StopBits stopBits = StopBits.One, int dataBits = 8,
                                Handshake handShake = Handshake.None)
        {
            Task.Run(() => this.Start(server, tcpPort, sendPollingPackets, pollingInterval,
                                pollingMessage, forwardPort, forwardAtFixedInterval, forwardInterval,
                                baudRate, parity, stopBits, dataBits, handShake), token);
        }
        /// <summary>
        /// Blocks the calling thread for the whole session and returns only after the receive loop
        /// ends. It returns true when the loop ends through cancellation or a lost connection, and
        /// false when connecting, setting up polling or receiving fails.
        /// </summary>
        public bool Start(string server, int tcpPort, bool sendPollingPackets = false,
                                double pollingInterval = 5000,
                                string pollingMessage = "0111-9999.99",
                                bool forwardPort = false, bool forwardAtFixedInterval = false,
                                double forwardInterval = 5000,
                                int baudRate = 9600,
                                Parity parity = Parity.None, StopBits stopBits = StopBits.One, int dataBits = 8,
                                Handshake handShake = Handshake.None)
        {
            try
            {
                port = tcpPort;
                pollingStr = "&&\r\n" + pollingMessage + "\r\n!!\r\n";
                isForwardingPort = forwardPort;
                forwardingAtFixedInterval = forwardAtFixedInterval;
                parser = new WITS_Parser(OnRecordParsed);

                // Parse IP address
                IPAddress ipAddress = null;
                // A literal IP address is used as given. For a host name the second address is
                // used, or the first when it resolves to only one.
                if (IPAddress.TryParse(server, out ipAddress))
                {
                    OnReportStatus("*Address[0]: " + ipAddress.ToString());
                }
                else
                {
                    IPHostEntry ipHostInfo = Dns.GetHostEntry(server);
                    // With three resolved addresses the index is 1; with one address it is 0. An
                    // empty list makes AddressList[0] throw, and the catch turns that into a false
                    // return.
                    int index = Math.Min(1, ipHostInfo.AddressList.Length - 1);
                    OnReportStatus("Address[0]: " + ipHostInfo.AddressList[0].ToString());
                    OnReportStatus("*Address[" + index + "]: " + ipHostInfo.AddressList[index].ToString());
                    ipAddress = ipHostInfo.AddressList[index];
                }
                if (ipAddress == null)
                {
                    throw (new Exception("Server address cannot be resolved."));
                }

                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);
                // Connect to a remote device.
                if (client != null)
                {
                    // A socket from an earlier Start is shut down first, together with its timers
                    // and forwarding port.
                    Stop();
                }
                client = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                client.ReceiveTimeout = 30000;
                // Reset before connecting, so a Set left over from an earlier connect does not
                // release the wait at once.
                connectDone.Reset();
                client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
                // Waits until ConnectCallback signals a completed or failed connection.
                connectDone.WaitOne();
            }
            catch (Exception ex)
            {
                OnReportStatus("Failed to connect via TCP.");
                OnReportStatus(ex.ToString());

                if (client != null)
                {
                    Stop();
                }

                return false;
            }

            // ConnectCallback clears client when the connect failed. Stop here only stops the
            // timers, since there is no socket.
            if (client == null)
            {
                OnReportStatus("Failed to connect via TCP.");
                Stop();
                return false;
            }

            try
            {
                // Failures in forwarding setup are reported but do not abort Start; forwarding is
                // then skipped because forwardSerialPort stays null.
                if (forwardPort && (!String.IsNullOrEmpty(ForwardPort)))
                {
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
            catch
            {
                OnReportStatus("Failed to open forwarding serial port.");
            }

            try
            {
                if (sendPollingPackets)
                {
                    // The polling message is sent over the TCP socket every pollingInterval
                    // milliseconds.
                    requestTimer = new System.Timers.Timer(pollingInterval);
                    // Hook up the Elapsed event for the timer. 
                    requestTimer.Elapsed += OnTimedPollingEvent;
                    requestTimer.AutoReset = true;
                    requestTimer.Enabled = true;
                }
            }
            catch (Exception)
            {
                OnReportStatus("Failed to setup polling.");

                Stop();

                return false;
            }
            try
            {
                // Unlike the polling timer, this timer is created only when the forwarding port
                // actually opened.
                if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen) & forwardPort & forwardAtFixedInterval)
                {
                    forwardTimer = new System.Timers.Timer(forwardInterval);
                    // Hook up the Elapsed event for the timer. 
                    forwardTimer.Elapsed += OnTimedForwardEvent;
                    forwardTimer.AutoReset = true;
                    forwardTimer.Enabled = true;
                }
                OnReportStatus("Starting to receive WITS...");

                // Only one receive is outstanding at a time. Each pass waits for ReceiveCallback
                // to finish a chunk, then resets receiveDone so the next wait blocks again.
                // Cancellation is checked only between receives, so it is seen after the pending
                // receive completes. It is checked before client, so a StopAsync that is waiting
                // is released also when the connection has ended.
                while (true)
                {
                    if (this.token.IsCancellationRequested)
                    {
                        cancellationDone.Set();
                        break;
                    }

                    if (client != null)
                    {
                        Receive(client);
                        receiveDone.WaitOne();
                        receiveDone.Reset();
                    }
                    else
                    {
                        // Reached after Stop has already cleared client, because the server closed
                        // the connection or receiving failed. This second Stop only stops the
                        // timers again and returns false.
                        Stop();
                        break;
                    }
                }
                return true;
            }
            catch
            {
                OnReportStatus("Failed to receive WITS data.");

                // The timers are stopped even when there is no socket left for Stop to close.
                StopTimers();
                if (client != null)
                {
                    Stop();
                }
                return false;
            }
        }
        /// <summary>
        /// Stops the timers and requests cancellation, then, while a socket exists, waits for the
        /// receive loop, Receive or a failed connect to acknowledge through cancellationDone. Only
        /// after that is the socket closed. After Start has failed or ended it does not wait.
        /// </summary>
        public void StopAsync()
        {
            StopTimers();

            this.cancellationTokenSource.Cancel();
            OnReportStatus("Stopping...");
            if (client != null)
                cancellationDone.WaitOne();
            // Reset so that the next StopAsync waits for a fresh acknowledgement.
            cancellationDone.Reset();
            Stop();
        }
        /// <summary>
        /// Closes the timers and the forwarding port, and drops the references to them.
        /// </summary>
        private void StopTimers()
        {
            if ((requestTimer != null) && (requestTimer.Enabled))
            {
                requestTimer.Close();
            }
            requestTimer = null;
            // forwardTimer is closed only when it is enabled, but its reference is dropped either
            // way.
            if ((forwardTimer != null) && (forwardTimer.Enabled))
            {
                forwardTimer.Close();
            }
            if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
            {
                forwardSerialPort.Close();
            }
            forwardTimer = null;
            forwardSerialPort = null;
        }
        /// <summary>
        /// Returns false when there is no socket, after stopping the timers anyway. Shutdown,
        /// Disconnect and Close run in that order; if any of them throws, the socket is still
        /// closed and client is cleared.
        /// </summary>
        private bool Stop()
        {
            StopTimers();
            if (client == null)
                return false;
            try
            {
                OnReportStatus("Disconnecting...");
                client.Shutdown(SocketShutdown.Both);
                client.Disconnect(false);
                client.Close();
                client = null;
                OnReportStatus("TCP client stopped.");
            }
            catch
            {
                OnReportStatus("Failed to stop client.");
                client.Close();
                client = null;
            }

            return true;
        }
        /// <summary>
        /// Releases the wait in Start. On failure it reports the socket error code, closes the
        /// socket and clears client, so Start reports the failure and returns false.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket clientSocket = (Socket)ar.AsyncState;
                clientSocket.EndConnect(ar);
                OnReportStatus("Socket connected to " + clientSocket.RemoteEndPoint.ToString());
                // Setting connectDone lets Start go on to forwarding, the timers and the receive
                // loop.
                connectDone.Set();
            }
            catch (Exception ex)
            {
                SocketException s = ex as SocketException;
                if (s != null)
                {
                    OnReportStatus("Failed to connect via TCP: " + s.SocketErrorCode.ToString());
                }
                else
                {
                    OnReportStatus(ex.ToString());
                }
                ((Socket)ar.AsyncState).Close();
                client = null;
                connectDone.Set();
                // Releases a StopAsync that is already waiting.
                if (token.IsCancellationRequested)
                    cancellationDone.Set();
            }
        }
        /// <summary>
        /// Starts one receive of up to StateObject.BufferSize bytes. If
        /// cancellation is pending, it signals cancellationDone instead of receiving.
        /// </summary>
        private void Receive(Socket client)
        {
            try
            {
                if (this.token.IsCancellationRequested)
                {
                    cancellationDone.Set();
                    return;
                }

                // Each receive gets a new StateObject, so it has its own buffer.
                StateObject state = new StateObject();
                state.workSocket = client;
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch
            {
                OnReportStatus("Failed to receive WITS from TCP.");
                Stop();
            }
        }
        /// <summary>
        /// receiveDone is set once a non-empty chunk has been handed to the parser, or once the
        /// client has stopped because the server closed the connection or receiving failed.
        /// Records can span several chunks.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                if (client == null)
                {
                    return;
                }
                // Read data from the remote device.
                int bytesRead = client.EndReceive(ar);

                if (bytesRead > 0)
                {
                    try
                    {
                        lock (parserLock)
                        {
                            // Only the bytesRead bytes are decoded, and ASCII decoding turns any
                            // byte above 127 into '?'.
                            string indata = Encoding.ASCII.GetString(state.buffer, 0, bytesRead);

                            WITSReceivedEventArgs args = new WITSReceivedEventArgs();
                            // Port here is the TCP port number as text, for example "11000",
                            // whereas parsed-record events carry the remote endpoint.
                            args.Port = port.ToString();
                            args.Message = indata;

                            if (WITSReceivedHandler != null)
                            {
                                WITSReceivedHandler.BeginInvokeEach(this, args);
                            }

                            if (parser != null)
                            {
                                // Parse
                                parser.Push(indata);
                            }
                        }
                        // Set only after the push, so the loop does not issue the next
                        // BeginReceive while this chunk is still being handled.
                        receiveDone.Set();
                    }
                    catch (Exception ex)
                    {
                        OnReportStatus(ex.ToString());
                    }
                }
                else
                {
                    // The server closed the connection.
                    Stop();
                    receiveDone.Set();
                }
            }
            catch (Exception)
            {
                OnReportStatus("Failed to receive WITS from TCP.");
                Stop();
                receiveDone.Set();
            }
        }
        /// <summary>
        /// BeginSend returns before the data is sent, and SendCallback later reports the byte
        /// count. Errors are reported, not thrown.
        /// </summary>
        private void Send(Socket client, String data)
        {
            try
            {
                // Convert the string data to byte data using ASCII encoding.
                byte[] byteData = Encoding.ASCII.GetBytes(data);

                // Begin sending the data to the remote device.
                client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), client);
            }
            catch
            {
                OnReportStatus("Failed to forward WITS record.");
            }
        }
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);

                OnReportStatus("Sent " + bytesSent.ToString() + " bytes to server.");

                sendDone.Set();
            }
            catch (Exception)
            {
                OnReportStatus("Failed to forward WITS record.");
            }
        }
        #region "Event Functions"
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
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
        /// Merges the record the same way as the serial client. Immediate forwarding here writes
        /// the record just parsed, while the fixed-interval timer writes the merged copy.
        /// </summary>
        private void OnRecordParsed(WITS_Record record)
        {
            lock (recordLock)
            {
                if (lastRecord == null)
                {
                    lastRecord = record.Clone();
                }
                else
                {
                    lastRecord.Update(record);
                }

                var recordClone = lastRecord.Clone();

                if (this.WITSRecordParsed != null)
                {
                    WITSRecordParsedEventArgs args = new WITSRecordParsedEventArgs();
                    // While connected, Port is the remote endpoint as "address:port"; once client
                    // is null, it is the port number alone.
                    args.Port = client != null?client.RemoteEndPoint.ToString():port.ToString();
                    args.NewItem = record;
                    args.CurrentRecord = recordClone;

                    this.WITSRecordParsed.BeginInvokeEach(this, args);
                }
            }
            // The serial write happens after recordLock is released.
            try
            {
                if (isForwardingPort && (!forwardingAtFixedInterval)
                    && (forwardSerialPort != null) && (forwardSerialPort.IsOpen) && (record != null))
                {
                    forwardSerialPort.Write(record.ToWITS());
                    OnReportStatus("Forward To [" + ForwardPort + "] " + record.ToString());
                    WITSRecordSentEventArgs recordSentEventArgs = new WITSRecordSentEventArgs();
                    recordSentEventArgs.Port = ForwardPort;
                    recordSentEventArgs.NewItem = record;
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
        private void OnTimedForwardEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Ticks that start after StopAsync has cancelled send nothing.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
                {
                    WITS_Record cloneRecord = null;

                    lock (recordLock)
                    {
                        cloneRecord = lastRecord != null ? lastRecord.Clone() : null;
                    }

                    if (cloneRecord != null)
                    {
                        // The port is checked again just before writing because StopTimers, on
                        // another thread, can close and clear it meanwhile; if it has, the status
                        // message and sent event are still raised without a write.
                        if ((forwardSerialPort != null) && (forwardSerialPort.IsOpen))
                        {
                            forwardSerialPort.Write(cloneRecord.ToWITS());
                        }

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
        /// Send catches its own errors and only starts the send, so "Polling packet sent." is
        /// reported even when there is no socket or the send fails.
        /// </summary>
        private void OnTimedPollingEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                if (client != null)
                {
                    Send(client, pollingStr);
                }
                OnReportStatus("Polling packet sent.");
            }
            catch
            {
                OnReportStatus("Failed to send polling request.");
            }
        }
        #endregion
    }
}
