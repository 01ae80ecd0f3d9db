// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which can't be had here: only the
// members this project calls, with the work handed on to SQLite (see SqliteStandIn.cs).
using System.Data;

namespace System.Data.SqlServerCe
{
    public enum ResultSetOptions
    {
        Scrollable = 2,
    }

    public class SqlCeConnection : StandIn.Connection
    {
        public SqlCeConnection(string connectionString) : base(connectionString) { }
    }

    public class SqlCeDataReader : StandIn.Reader { }

    public class SqlCeResultSet : SqlCeDataReader { }

    public class SqlCeParameterCollection : StandIn.ParameterCollection { }

    public class SqlCeCommand : StandIn.Command<SqlCeDataReader, SqlCeParameterCollection>
    {
        public SqlCeCommand(string commandText, SqlCeConnection connection) : base(commandText, connection) { }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return Execute<SqlCeResultSet>();
        }
    }
}
