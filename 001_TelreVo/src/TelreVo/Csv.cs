/*
 * Reads CSV text through the LumenWorks CsvReader, treating the first line as headers. Get looks
 * up a column of the reader's current record by header name, and the typed getters parse that
 * text. Moving between records is done on the public reader field.
 */
using LumenWorks.Framework.IO.Csv;
using System;
using System.Globalization;
using System.IO;

namespace TelreVo
{
    public class Csv
    {
        public CsvReader reader;

        public Csv(string content)
        {
            StringReader stringreader = new StringReader(content);
            reader = new CsvReader(stringreader, true);
        }

        public string Get(string header)
        {
            // Any failure here, not only an unknown header, surfaces as an ArgumentException with
            // the missing-header message.
            try
            {
                return reader[reader.GetFieldIndex(header)];
            }
            catch (Exception)
            {
                throw new ArgumentException("Missing header: " + header);
            }
        }

        public uint GetBoolInt(string header)
        {
            string v = Get(header);
            // Parsed with the current culture; a negative or empty cell throws.
            return uint.Parse(v);
        }

        public bool GetBool(string header)
        {
            // "0" gives false and any other non-negative integer gives true, while "-1" throws
            // OverflowException.
            return (0 != uint.Parse(Get(header)));
        }

        public int GetInt(string header)
        {
            string v = Get(header);
            return int.Parse(v);
        }

        public float GetFloat(string header)
        {
            string v = Get(header);
            // Parses with the invariant culture, so the decimal separator is always a dot.
            return float.Parse(v, CultureInfo.InvariantCulture);
        }

        public T GetEnum<T>(string header)
        {
            return GetEnum<T>(header, string.Empty);
        }

        public T GetEnum<T>(string header, string defaultEnum)
        {
            T o;

            if (!DrUtils.GetEnum<T>(out o, Get(header)))
            {
                if (!string.IsNullOrEmpty(defaultEnum))
                {
                    // The default is parsed without a guard, so an invalid default name throws
                    // from Enum.Parse.
                    o = (T)Enum.Parse(typeof(T), defaultEnum);
                    return o;
                }
                else
                {
                    throw new ArgumentException("Unsupported " + o.ToString() + " for header " + header);
                }
            }
            return o;
        }
    }
}
