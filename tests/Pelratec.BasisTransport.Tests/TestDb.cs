/*
 * Builds a throwaway database file for each instance. The constructor opens it with the chosen
 * engine's connection and runs schema.sql plus the seed rows as one command. Query reads results
 * back through a separate SqlCe connection on the same path. Dispose closes the main connection
 * and then deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using VistaDB.Provider;

namespace Pelratec.BasisTransport.Tests
{
    /// <summary>
    /// A database file made from the shipped schema with a few rows in every table, opened
    /// through either engine's stand-in.
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        /// <summary>
        /// The rows are given by position with no column lists, so each VALUES tuple must follow
        /// the column order in schema.sql; a change to that schema needs matching changes here.
        /// </summary>
        public const string Seed = @"
INSERT INTO PANEL VALUES (5, 1, 'Front', 'secret', 3), (0, 2, 'Back', 'pw2', 2);
INSERT INTO READER VALUES
 (10, 1, 1, 'Door A', 4, 1000, 3, 500, 2, 7, 5, 10, 30, 15, 3, 60, 132),
 (11, 2, 1, 'Door B', 2, 0, 0, 100, 1, 0, 5, 10, 0, 0, 3, 60, 0),
 (12, 3, 2, 'Gate', 2, 0, 0, 100, 1, 0, 5, 10, 0, 0, 3, 60, 0);
INSERT INTO READER_FORMAT VALUES (10, 26), (10, 37);
INSERT INTO CARD_FORMAT VALUES (26, 1, 26, 100, 9, 16, 1, 8, 0, 0, 13, 13, 1), (37, 2, 37, 200, 20, 19, 2, 16, 0, 0, 18, 18, 6);
INSERT INTO READER_MODE VALUES (10, 1, 2, 3), (10, 2, 4, 5);
INSERT INTO USERS VALUES
 (1000, 1, '2024-01-02 00:00:00', '2025-06-07 00:00:00', 5, 1234, 9),
 (1001, 2, '2024-02-03 00:00:00', '2025-07-08 00:00:00', 0, 4321, 6),
 (1002, 0, '2024-02-03 00:00:00', '2025-07-08 00:00:00', 0, 1111, 0),
 (2000, 1, '2024-02-03 00:00:00', '2025-07-08 00:00:00', 0, 2222, 0);
INSERT INTO USER_READER_TZ VALUES (1000, 10, 1), (1001, 10, 2), (2000, 11, 1);
INSERT INTO DST_VALUE VALUES ('2024-10-27 03:00:00', '2024-03-31 02:00:00', 0, -60), ('2025-10-26 03:00:00', '2025-03-30 02:00:00', 0, -60);
INSERT INTO HOLIDAY VALUES ('2024-12-25 00:00:00', 1, 2), ('2025-01-01 00:00:00', 2, 1);
INSERT INTO TIMEZONE VALUES (1, '2000-01-01 08:00:00', '2000-01-01 17:30:00', 62, 0), (1, '2000-01-01 18:00:00', '2000-01-01 22:00:00', 65, 1),
 (2, '2000-01-01 06:00:00', '2000-01-01 07:00:00', 127, 0);";

        /// <summary>
        /// A new GUID name keeps instances, and tests run one after another, from sharing a file.
        /// </summary>
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");

        /// <summary>The open connection: a SqlCeConnection or a VistaDBConnection.</summary>
        public readonly dynamic Connection;

        /// <summary>
        /// Any engine name other than "SqlCe" takes the VistaDB branch, and passing sql replaces
        /// the seed rows while keeping the schema.
        /// </summary>
        public TestDb(string engine, string sql = Seed)
        {
            string cs = "Data Source=" + m_Path;
            if (engine == "SqlCe")
            {
                SqlCeConnection c = new SqlCeConnection(cs);
                c.Open();
                // schema.sql is read from the working directory, and the seed is appended directly
                // after its text, so the schema must end so that the next statement can follow it.
                new SqlCeCommand(File.ReadAllText("schema.sql") + sql, c).ExecuteNonQuery();
                Connection = c;
            }
            else
            {
                VistaDBConnection c = new VistaDBConnection(cs);
                c.Open();
                new VistaDBCommand(File.ReadAllText("schema.sql") + sql, c).ExecuteNonQuery();
                Connection = c;
            }
        }

        /// <summary>
        /// Reads the first columns of every row through a second connection, which waits a second
        /// at most for a lock.
        /// </summary>
        public List<object[]> Query(string sql, int columns)
        {
            List<object[]> rows = new List<object[]>();
            // Default Timeout=1 limits the wait for a lock to one second, so a read that meets
            // rows locked through Connection fails quickly instead of hanging.
            SqlCeConnection c = new SqlCeConnection("Data Source=" + m_Path + ";Default Timeout=1");
            c.Open();
            SqlCeDataReader r = new SqlCeCommand(sql, c).ExecuteReader();
            while (r.Read())
            {
                // Copies only the first columns fields, by position; asking for more than the
                // query returns makes the indexer throw.
                object[] row = new object[columns];
                for (int i = 0; i < columns; i++)
                {
                    row[i] = r[i];
                }
                rows.Add(row);
            }
            r.Close();
            c.Close();
            return rows;
        }

        public void Dispose()
        {
            // Only Connection needs closing here, because Query closes its reader and connection
            // before it returns.
            Connection.Close();
            File.Delete(m_Path);
        }
    }
}
