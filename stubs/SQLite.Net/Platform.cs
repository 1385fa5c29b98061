// Replaces the SQLite.Net-PCL package (namespaces SQLite.Net.Interop, SQLite.Net.Platform.Generic
// and SQLite.Net's SQLiteException). A working replacement written for this project: every
// platform uses the same engine, Microsoft.Data.Sqlite.
using System;

namespace SQLite.Net.Interop
{
    /// <summary>
    /// The platform a connection runs on. The engine is Microsoft.Data.Sqlite on every platform, so
    /// this only names the platform.
    /// </summary>
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.Generic
{
    /// <summary>
    /// The platform of a desktop or server host.
    /// </summary>
    public class SQLitePlatformGeneric : SQLite.Net.Interop.ISQLitePlatform
    {
    }
}

namespace SQLite.Net
{
    /// <summary>
    /// An error reported by the database engine, such as a repeated primary key.
    /// </summary>
    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
