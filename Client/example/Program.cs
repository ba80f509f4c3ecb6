using System;
using System.Threading.Tasks;
using Client;

namespace WITSClientExample
{
    /// <summary>
    /// Receives WITS from a server (tcp HOST PORT) or a serial port (serial PORTNAME), prints what
    /// the client reports, and stops at the end of standard input (Ctrl-D) or when the server
    /// closes the connection.
    /// Options: --poll sends polling packets; --forward PORTNAME forwards each record to a serial
    /// port, or the merged record at a fixed interval with --fixed.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] == "tcp" ? args.Length < 3 : args[0] != "serial"))
            {
                Console.Error.WriteLine("usage: WITSClientExample.exe (tcp HOST PORT | serial PORTNAME) [--poll] [--forward PORTNAME [--fixed]]");
                return 2;
            }
            bool poll = Array.IndexOf(args, "--poll") >= 0;
            bool atFixedInterval = Array.IndexOf(args, "--fixed") >= 0;
            int forwardAt = Array.IndexOf(args, "--forward");
            string forwardPort = forwardAt >= 0 && forwardAt + 1 < args.Length ? args[forwardAt + 1] : null;

            EventHandler<WITSClientStatusEventArgs> onStatus = (s, e) => Console.WriteLine("Status: " + e.Message);
            EventHandler<WITSRecordParsedEventArgs> onParsed = (s, e) =>
                Console.WriteLine("Record [" + e.Port + "]: " + e.NewItem.ToCSV() + "\n  merged: " + e.CurrentRecord.ToCSV());
            EventHandler<WITSRecordSentEventArgs> onSent = (s, e) =>
                Console.WriteLine("Forwarded to [" + e.Port + "]: " + e.NewItem.ToCSV());
            Task input = Task.Run(() => Console.In.ReadToEnd());

            if (args[0] == "tcp")
            {
                var client = new WITSClientTCP { ForwardPort = forwardPort };
                client.StatusReportedHandler += onStatus;
                client.WITSRecordParsed += onParsed;
                client.WITSRecordSentHandler += onSent;
                Task<bool> run = Task.Run(() => client.Start(args[1], int.Parse(args[2]), poll,
                    forwardPort: forwardPort != null, forwardAtFixedInterval: atFixedInterval));
                if (Task.WaitAny(input, run) == 0)
                {
                    client.StopAsync();
                    run.Wait();
                }
                return run.Result ? 0 : 1;
            }

            var serial = new WITSClientSerial { ForwardPort = forwardPort };
            serial.StatusReportedHandler += onStatus;
            serial.WITSRecordParsed += onParsed;
            serial.WITSRecordSentHandler += onSent;
            if (!serial.StartSerial(args[1], 9600, poll, forwardPort: forwardPort != null, forwardAtFixedInterval: atFixedInterval))
                return 1;
            input.Wait();
            return serial.StopSerial() ? 0 : 1;
        }
    }
}
