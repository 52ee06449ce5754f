/*
 * Calls a stored procedure over ODBC, using the connection string from ZoneServer.ini in the
 * test's output folder, so it needs a reachable database that holds a character named Fighter.
 */
using System;
using System.Data.Odbc;
using System.IO;
using REDLib;
using REDLib.SQL;
using Xunit;

namespace ZoneServer.Tests.REDLib
{
    public class StoredProcedureTests
    {
        internal static OdbcConnection Open()
        {
            // Reads the ConnectionString key of the ODBC section; the caller owns the open
            // connection and must dispose it.
            var config = new Config(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZoneServer.ini"));
            var connection = new OdbcConnection(config.GetString("ODBC", "ConnectionString"));
            connection.Open();
            return connection;
        }

        private static int CharNo(OdbcConnection connection, string name)
        {
            using (var stored = new StoredProcedure("p_Char_GetCharNo", connection))
            {
                // The name goes in sized to 40. The output nCharNo starts at -1, and after Run it
                // holds whatever the procedure set, or -1 if it set nothing.
                stored.AddParameter("sID", name, 40);
                stored.AddOutput<int>("nCharNo", -1);
                return stored.Run().GetOutput<int>("nCharNo");
            }
        }

        [Fact]
        public void OutputParameterComesBackFromTheProcedure()
        {
            using (var connection = Open())
            {
                Assert.Equal(2, CharNo(connection, "Fighter"));
                // the output keeps its initial value where the procedure sets nothing
                Assert.Equal(-1, CharNo(connection, "Nobody"));
            }
        }
    }
}
