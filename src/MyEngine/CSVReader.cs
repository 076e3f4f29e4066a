using System;
using System.Collections.Generic;

namespace MyEngine
{
    public class CSVReader
    {
        /// <summary>
        /// The first line is the header. Each following line is one row, keyed by the header.
        /// </summary>
        public List<Dictionary<string, object>> Read(string text)
        {
            var rows = new List<Dictionary<string, object>>();
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return rows;

            var header = lines[0].Split(',');
            for (var n = 1; n < lines.Length; n++)
            {
                var values = lines[n].Split(',');
                var row = new Dictionary<string, object>();
                for (var i = 0; i < header.Length && i < values.Length; i++)
                    row[header[i].Trim()] = values[i].Trim();
                rows.Add(row);
            }
            return rows;
        }
    }
}
