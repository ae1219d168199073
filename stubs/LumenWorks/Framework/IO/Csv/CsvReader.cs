// Stands in for LumenWorks' CsvReader: reads records through CsvHelper's reader.
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Comma-separated, '"' quotes, lines starting with '#' are comments, blank lines skipped,
    /// spaces around values trimmed. With headers, the first record names the fields and every
    /// later record must hold as many fields (else CsvFormatException).
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly CsvHelper.CsvReader reader;
        private bool onRecord;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            var options = CsvReaderOptions.Default with
            {
                Separator = ',',
                DetectSeparatorHint = false,
                HasHeader = hasHeaders,
                CommentPrefix = '#',
                SkipEmptyLines = true,
                TrimWhitespace = true,
                FieldCountMismatch = CsvFieldCountHandling.Throw,
                MissingField = CsvMissingFieldHandling.Throw
            };
            this.reader = CsvHelper.CsvReader.Create(reader, options, false);
        }

        /// <summary>
        /// The number of fields of the header (read on first use); 0 for empty content. Once a
        /// record is read, the number of fields of that record.
        /// </summary>
        public int FieldCount
        {
            get { return onRecord ? reader.FieldCount : reader.Headers.Count; }
        }

        public string[] GetFieldHeaders()
        {
            return new List<string>(reader.Headers).ToArray();
        }

        /// <summary>
        /// The index of the named field, compared without regard to case; -1 when there is none.
        /// </summary>
        public int GetFieldIndex(string header)
        {
            int index;
            return reader.TryGetFieldIndex(header, out index) ? index : -1;
        }

        public bool ReadNextRecord()
        {
            onRecord = reader.Read();
            return onRecord;
        }

        public string this[int field]
        {
            get
            {
                if (!onRecord)
                    throw new InvalidOperationException("No current record.");
                return reader.GetString(field);
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
