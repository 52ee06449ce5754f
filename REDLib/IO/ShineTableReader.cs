/*
 * Parses a tab-separated text file of tables into DataTables kept in Tables by name. The
 * constructor reads line by line, drops text after ';', and acts on the first field. #table opens
 * the table that later lines fill. #columntype holds type names for the next #columnname, which
 * adds the columns. #record converts each field to its column's type and adds a row. #define
 * values replace matching record fields; they are shared by every table of the file and affect
 * only records after them. A #columnname or #record before any #table throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace REDLib.IO
{
    /// <summary>A Shine text file: its tables by name, each a DataTable with its columns' types.</summary>
    public class ShineTableReader : IDisposable
    {
        public Dictionary<string, DataTable> Tables { get; } = new Dictionary<string, DataTable>();

        /// <summary>
        /// An unknown name yields a new, empty table that is not added to Tables.
        /// </summary>
        public DataTable this[string name] => Tables.TryGetValue(name, out var table) ? table : new DataTable(name);

        public ShineTableReader(string path)
        {
            DataTable table = null;
            string[] types = null;
            var defines = new Dictionary<string, string>();

            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine;
                // A ';' anywhere ends the line's content, inside a field too.
                int comment = line.IndexOf(';');
                if (comment >= 0)
                    line = line.Substring(0, comment);
                line = line.Trim();
                if (line.Length == 0)
                    continue;

                // Adjacent tabs count as one separator, so no field is ever empty.
                string[] fields = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < fields.Length; i++)
                    fields[i] = fields[i].Trim();
                // Directives match in any letter case.
                string directive = fields[0].ToLowerInvariant();

                switch (directive)
                {
                    case "#table":
                        table = new DataTable(fields[1]);
                        Tables[fields[1]] = table;
                        // A new table forgets the last #columntype, so its columns are strings
                        // unless it has its own.
                        types = null;
                        break;
                    case "#columntype":
                        types = new string[fields.Length - 1];
                        Array.Copy(fields, 1, types, 0, types.Length);
                        break;
                    case "#columnname":
                        for (int c = 1; c < fields.Length; c++)
                        {
                            string name = fields[c];
                            for (int n = 1; table.Columns.Contains(name); n++)
                                name = fields[c] + "_" + n;
                            // Column c takes the (c-1)th type name; columns past the end of the
                            // type list become STRING.
                            table.Columns.Add(name, GetColumnType(types != null && c - 1 < types.Length ? types[c - 1] : "STRING"));
                        }
                        break;
                    case "#record":
                        var values = new object[table.Columns.Count];
                        for (int c = 0; c < values.Length; c++)
                        {
                            // Missing trailing fields read as empty, which Convert turns into 0
                            // for numeric columns; extra fields are ignored.
                            string text = c + 1 < fields.Length ? fields[c + 1] : "";
                            if (defines.TryGetValue(text, out var defined))
                                text = defined;
                            values[c] = Convert(text, table.Columns[c].DataType);
                        }
                        table.Rows.Add(values);
                        break;
                    case "#define":
                        // A #define without a value is skipped, and a repeated name keeps the
                        // later value.
                        if (fields.Length > 2)
                            defines[fields[1]] = fields[2];
                        break;
                    default:
                        // #ignore, #exchange, #end and anything else: nothing to keep
                        break;
                }
            }
        }

        public static Type GetColumnType(string type)
        {
            string t = type.ToUpperInvariant();
            // Any name starting with STRING, and INDEX, give string, as does any unknown name
            // below.
            if (t.StartsWith("STRING") || t == "INDEX")
                return typeof(string);
            switch (t)
            {
                case "BYTE": return typeof(byte);
                case "WORD": case "SHORT": return typeof(short);
                case "DWORD": case "INT": case "<INTEGER>": return typeof(int);
                case "QWORD": return typeof(long);
                case "FLOAT": return typeof(float);
                default: return typeof(string);
            }
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            // Empty and '-' mean zero in the column's type.
            if (text.Length == 0 || text == "-")
                return System.Convert.ChangeType(0, type);
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return ChangeType(long.Parse(text.Substring(2), NumberStyles.HexNumber), type);
            if (type == typeof(float))
                return float.Parse(text, CultureInfo.InvariantCulture);
            // Outside short, a value beyond the column type's range throws OverflowException from
            // Convert.ChangeType: BYTE 300 fails.
            return ChangeType(long.Parse(text, CultureInfo.InvariantCulture), type);
        }

        /// <summary>A WORD (kept as a short, as the loaders read it) holds 16 bits: one above 32767 keeps its bits.</summary>
        private static object ChangeType(long value, Type type) => type == typeof(short) ? unchecked((short)value) : System.Convert.ChangeType(value, type);

        /// <summary>
        /// Disposes every table in Tables; tables returned by the indexer for unknown names aren't
        /// tracked there.
        /// </summary>
        public void Dispose()
        {
            foreach (var table in Tables.Values)
                table.Dispose();
        }
    }
}
