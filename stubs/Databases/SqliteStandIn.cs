// Stand-in: the shared part of the SQL Server Compact and VistaDB replacements. Each engine's
// connection, command and reader hand their work on to SQLite through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace StandIn
{
    public class Connection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        public Connection(string connectionString)
        {
            Sqlite = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }

    /// <summary>
    /// Values are converted to the type the caller asks for, since SQLite keeps every integer as
    /// a 64-bit number.
    /// </summary>
    public class Reader : IDisposable
    {
        private DbDataReader m_Reader;

        internal void Attach(DbDataReader reader)
        {
            m_Reader = reader;
        }

        public bool HasRows { get { return m_Reader.HasRows; } }
        public object this[int i] { get { return m_Reader.GetValue(i); } }

        public bool Read() { return m_Reader.Read(); }
        public byte GetByte(int i) { return Convert.ToByte(m_Reader.GetValue(i)); }
        public short GetInt16(int i) { return Convert.ToInt16(m_Reader.GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(m_Reader.GetValue(i)); }
        public string GetString(int i) { return Convert.ToString(m_Reader.GetValue(i)); }
        public DateTime GetDateTime(int i) { return m_Reader.GetDateTime(i); }
        public void Close() { m_Reader.Close(); }
        public void Dispose() { m_Reader.Dispose(); }
    }

    /// <summary>
    /// A name can be added once: adding it again throws ArgumentException. A type given alone
    /// adds the parameter with no value yet; the value is set through the indexer.
    /// </summary>
    public class ParameterCollection
    {
        internal readonly Dictionary<string, DbParameter> Items = new Dictionary<string, DbParameter>();

        public DbParameter this[string name] { get { return Items[name]; } }

        public DbParameter AddWithValue(string name, object value)
        {
            DbParameter p = new SqliteParameter(name, value);
            Items.Add(name, p);
            return p;
        }

        public DbParameter Add(string name, Enum type)
        {
            return AddWithValue(name, DBNull.Value);
        }
    }

    /// <summary>
    /// Each run prepares a new SQLite command, so a command can be run again while the reader of
    /// an earlier run is still open.
    /// </summary>
    public class Command<TReader, TParameters>
        where TReader : Reader, new()
        where TParameters : ParameterCollection, new()
    {
        private readonly string m_Text;
        private readonly Connection m_Connection;

        public Command(string commandText, Connection connection)
        {
            m_Text = commandText;
            m_Connection = connection;
        }

        public TParameters Parameters { get; } = new TParameters();

        private SqliteCommand Prepare()
        {
            SqliteCommand command = new SqliteCommand(m_Text, m_Connection.Sqlite);
            foreach (DbParameter p in Parameters.Items.Values)
            {
                command.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Prepare())
            {
                return command.ExecuteNonQuery();
            }
        }

        public TReader ExecuteReader()
        {
            return Execute<TReader>();
        }

        protected T Execute<T>() where T : Reader, new()
        {
            T reader = new T();
            reader.Attach(Prepare().ExecuteReader());
            return reader;
        }
    }
}
