/*
 * Wraps one stored-procedure call on a private ODBC connection. Add inputs and outputs in the
 * procedure's own argument order, since each appends its placeholder to Arguments; then call Run
 * or RunReader once, read OUT values with GetOutput, and dispose to close the connection. OUT
 * values pass through session variables that are set before the call and selected after it, which
 * works because all three commands share one connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace REDLib.SQL
{
    /// <summary>Calls a stored procedure: CALL name(?, ..., @out) with the inputs bound in order, then SELECT of the OUT
    /// variables. Each call has a connection of its own to the server's database, so that a procedure can run while
    /// another's reader is open, and from any thread.</summary>
    public class StoredProcedure : IDisposable
    {
        private readonly string Name;
        private readonly OdbcConnection Connection;
        private readonly OdbcCommand Command;
        private readonly List<string> Arguments = new List<string>();
        private readonly List<KeyValuePair<string, object>> Outputs = new List<KeyValuePair<string, object>>();
        private readonly Dictionary<string, object> OutputValues = new Dictionary<string, object>();
        private OdbcDataReader Reader;

        public StoredProcedure(string name, OdbcConnection connection)
        {
            // SQL Server's database.dbo.name is database.name in MariaDB
            Name = name.Replace(".dbo.", ".");
            // Only the connection string is copied, so the given connection is left untouched;
            // opening here means a bad string throws from the constructor.
            Connection = new OdbcConnection(connection.ConnectionString);
            Connection.Open();
            Command = Connection.CreateCommand();
        }

        public void AddParameter(string name, object value)
        {
            Arguments.Add("?");
            // OdbcCommand binds ? markers by position, so call order, not the @name, decides which
            // value each marker gets; null is sent as DBNull.
            Command.Parameters.AddWithValue("@" + name, value ?? DBNull.Value);
        }

        public void AddParameter(string name, object value, int size)
        {
            AddParameter(name, value);
            Command.Parameters[Command.Parameters.Count - 1].Size = size;
        }

        /// <summary>An OUT value of type T (read with GetOutput), set to initial before the call.</summary>
        public void AddOutput<T>(string name, object initial = null)
        {
            Arguments.Add("@" + name);
            Outputs.Add(new KeyValuePair<string, object>(name, initial));
        }

        private void Prepare()
        {
            if (Outputs.Count > 0)
                using (var set = Connection.CreateCommand())
                {
                    // For outputs a and b this runs SET @a = ?, @b = ?, binding each initial
                    // value, or NULL, in order.
                    set.CommandText = "SET " + string.Join(", ", Outputs.Select((o, i) => $"@{o.Key} = ?"));
                    foreach (var output in Outputs)
                        set.Parameters.AddWithValue("@" + output.Key, output.Value ?? DBNull.Value);
                    set.ExecuteNonQuery();
                }
            // For name db.dbo.proc with one input and output a, this gives {CALL db.proc(?, @a)}
            // in ODBC call syntax.
            Command.CommandText = $"{{CALL {Name}({string.Join(", ", Arguments)})}}";
        }

        private void ReadOutputs()
        {
            if (Outputs.Count == 0)
                return;
            using (var select = Connection.CreateCommand())
            {
                select.CommandText = "SELECT " + string.Join(", ", Outputs.Select(o => "@" + o.Key));
                using (var reader = select.ExecuteReader())
                {
                    reader.Read();
                    for (int i = 0; i < Outputs.Count; i++)
                        OutputValues[Outputs[i].Key] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
            }
        }

        public StoredProcedure Run()
        {
            Prepare();
            Command.ExecuteNonQuery();
            ReadOutputs();
            return this;
        }

        public OdbcDataReader RunReader()
        {
            Prepare();
            Reader = Command.ExecuteReader();
            return Reader;
        }

        public T GetOutput<T>(string name)
        {
            if (Reader != null && !Reader.IsClosed)
                Reader.Close();
            // After RunReader the outputs have not been read yet, so the first GetOutput reads
            // them all; after Run they are already cached.
            if (OutputValues.Count == 0)
                ReadOutputs();
            object value = OutputValues.TryGetValue(name, out var v) ? v : null;
            if (value == null)
                return default;
            // A missing name or NULL gives default(T); otherwise ChangeType converts the value,
            // for example a long 5 to int 5, and throws if it cannot.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public void Dispose()
        {
            Reader?.Dispose();
            Command.Dispose();
            Connection.Dispose();
        }
    }
}
