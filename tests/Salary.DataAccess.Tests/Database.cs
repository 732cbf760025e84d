using System;
using System.IO;
using Npgsql;
using Salary.Common.Context;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Salary.DataAccess.Tests
{
    /// <summary>
    /// Loads db/schema.sql and db/seed.sql anew once before the tests, so every run starts from
    /// the seeded data; the tests share the database one after another.
    /// </summary>
    public class Database
    {
        public Database()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "db", "schema.sql"))) dir = Path.GetDirectoryName(dir);
            using (NpgsqlConnection conn = new NpgsqlConnection(Salary.SystemFramework.ApplicationConfiguration.ConnectionString))
            {
                conn.Open();
                foreach (string file in new string[] { "schema.sql", "seed.sql" })
                {
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(dir, "db", file)), conn).ExecuteNonQuery();
                }
            }
        }

        public static Context Context()
        {
            Logon logon = new Logon("tester");
            return new SystemContext(logon);
        }
    }

    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}
