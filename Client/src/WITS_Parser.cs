using System;
using System.Collections.Generic;
using System.Linq;

namespace Client
{
    /// <summary>
    /// Feeds characters one at a time, so a record may be split across any number of Push calls.
    /// </summary>
    class WITS_Parser
    {
        public delegate void WITSRecordParsed(WITS_Record record);
        public WITSRecordParsed recordParsed;

        WITS_Record currentRecord;

        /// <summary>
        /// Outside a record only '&amp;' characters are kept, and other text clears them, so two in
        /// a row can be detected.
        /// </summary>
        List<char> buffer = new List<char>();

        public WITS_Parser(WITSRecordParsed recordParsedDelegate)
        {
            this.recordParsed = recordParsedDelegate;
        }

        public void Push(string str)
        {
            foreach (char c in str)
                Parse(c);
        }

        void Parse(char c)
        {
            // End of the record.
            if (c == '!')
            {
                // A '!' outside a record is ignored.
                if (currentRecord == null)
                    return;
                else if (buffer.Count > 0 && buffer.Last() == '!')
                {
                    buffer.Add(c);

                    Report();
                    return;
                }

                buffer.Add(c);
            }
            // Could be start of a new record.
            else if (c == '&')
            {
                if (currentRecord == null)
                {
                    // Two consecutive '&' open a record.
                    if (buffer.Count > 0 && buffer.Last() == '&')
                    {
                        currentRecord = new WITS_Record();
                    }
                }
                else
                {
                    currentRecord = null;
                    buffer.Clear();
                }

                buffer.Add(c);
                return;
            }
            else if (currentRecord != null)
                buffer.Add(c);
            else
                buffer.Clear();
        }

        void Report()
        {
            if (currentRecord == null || buffer.Count == 0)
                return;

            // "&&\r\n0108123\r\n!!" splits into "&&", "0108123" and "!!"; only the middle lines
            // are data.
            var parts = string.Join("", buffer.ToArray()).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Fewer than three parts means the record has no data lines, so it is dropped.
            if (parts.Length < 3) {
                currentRecord = null;
                buffer.Clear();
                return;
            }

            for (int x = 1; x < parts.Length - 1;x++)
              currentRecord.Add(parts[x]);

            // The record is detached before the handoff, so later input never changes what the
            // listener receives.
            WITS_Record record = currentRecord;
            buffer.Clear();
            currentRecord = null;

            OnReportWITSRecord(record);
        }

        /// <summary>
        /// Called directly, under the caller's parser lock, so records are handed on in the order
        /// they were parsed.
        /// </summary>
        void OnReportWITSRecord(WITS_Record record)
        {
          if (recordParsed != null)
            recordParsed(record);
        }
    }
}
