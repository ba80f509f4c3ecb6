/*
 * Stores a record as an ordered list of text lines. Updates are merged by matching each line's
 * first four characters, and the lines can be rendered comma-joined or framed between '&&' and
 * '!!' lines.
 */
using System.Collections.Generic;

namespace Client
{
    public class WITS_Record
    {
        public List<string> Items { get; set; }

        public WITS_Record()
        {
            Items = new List<string>();
        }

        public void Add(string str)
        {
            Items.Add(str);
        }

        /// <summary>
        /// Replaces the first item that shares str's first four characters, or appends str
        /// otherwise; for example, updating with "0108250" replaces an existing "0108100".
        /// </summary>
        public void Update(string str)
        {
          if (str.Length < 4)
            return;

          for (int x = 0; x < Items.Count; x++)
          {
            if(Items[x].Length >= 4)
              try
              {
                if(Items[x].Substring(0, 4) == str.Substring(0, 4))
                {
                  Items[x] = str;
                  return;
                }
              }
              catch { }
          }

          Items.Add(str);
        }

        public void Update(WITS_Record record)
        {
          if (record == null)
            return;

          foreach (var item in record.Items)
            Update(item);
        }

        public WITS_Record Clone()
        {
            return new WITS_Record
            {
                Items = new List<string>(Items),
            };
        }

        public override string ToString()
        {
            return string.Join(",", Items.ToArray());
        }

        public string ToCSV()
        {
            return string.Join(",", Items.ToArray());
        }

        /// <summary>
        /// Uses CRLF line breaks and the same '&amp;&amp;' and '!!' frame that the parser detects.
        /// </summary>
        public string ToWITS()
        {
            return "&&\r\n" + string.Join("\r\n", Items.ToArray()) + "\r\n!!\r\n";
        }
    }
}
