// Stand-in for VistaDB (namespaces VistaDB and VistaDB.Provider), which can't be had here: only
// the members this project calls, with the work handed on to SQLite (see SqliteStandIn.cs).
namespace VistaDB
{
    public enum VistaDBType
    {
        DateTime,
    }
}

namespace VistaDB.Provider
{
    public class VistaDBConnection : StandIn.Connection
    {
        public VistaDBConnection(string connectionString) : base(connectionString) { }
    }

    public class VistaDBDataReader : StandIn.Reader { }

    public class VistaDBCommand : StandIn.Command<VistaDBDataReader, StandIn.ParameterCollection>
    {
        public VistaDBCommand(string commandText, VistaDBConnection connection) : base(commandText, connection) { }
    }
}
