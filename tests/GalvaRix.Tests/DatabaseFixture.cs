using System;
using System.IO;
using EZCommon;
using GalvaRix;
using Npgsql;
using Xunit;

namespace GalvaRix.Tests
{
    public class DatabaseFixture : IDisposable
    {
        private readonly string _sServer;
        private readonly string _sDatabase;
        public readonly string sConnectionString;

        public DatabaseFixture()
        {
            _sServer = Environment.GetEnvironmentVariable("GALVARIX_DB");
            if (string.IsNullOrEmpty(_sServer))
            {
                _sServer = Program.sDefaultConnectionString;
            }
            _sDatabase = "galvarix_test_" + Guid.NewGuid().ToString("N");
            Execute(_sServer, "CREATE DATABASE " + _sDatabase);
            sConnectionString = new NpgsqlConnectionStringBuilder(_sServer) { Database = _sDatabase, Pooling = false }.ConnectionString;
            string sDir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(sDir, "db", "schema.sql")))
            {
                sDir = Path.GetDirectoryName(sDir);
            }
            Execute(sConnectionString, File.ReadAllText(Path.Combine(sDir, "db", "schema.sql")));
        }

        public static void Execute(string sConnectionString, string sSql)
        {
            using (NpgsqlConnection Connection = new NpgsqlConnection(sConnectionString))
            {
                Connection.Open();
                using (NpgsqlCommand Command = new NpgsqlCommand(sSql, Connection))
                {
                    Command.ExecuteNonQuery();
                }
            }
        }

        public void Sql(string sSql)
        {
            Execute(sConnectionString, sSql);
        }

        public string Run(params string[] args)
        {
            StringWriter Out = new StringWriter();
            StringWriter Err = new StringWriter();
            int iResult = Program.Run(new BCDBInterface(sConnectionString), args, Out, Err);
            Assert.True(iResult == 0, Err.ToString());
            return Out.ToString();
        }

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            Execute(_sServer, "DROP DATABASE IF EXISTS " + _sDatabase + " WITH (FORCE)");
        }
    }
}
