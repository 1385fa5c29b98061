// Replaces the SQLite.Net-PCL package (the table mapping behind SQLite.Net). A working replacement
// written for this project: how a type becomes a table and its values become column values.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;

namespace SQLite.Net
{
    /// <summary>
    /// One table per type, named after it. Its columns are the public read/write properties of plain
    /// types, inherited ones included. A Guid is stored as lower-case text, a DateTime or TimeSpan as
    /// its ticks, an enum or bool as an integer, everywhere, key lookups included.
    /// </summary>
    internal sealed class TableMapping
    {
        private static readonly ConcurrentDictionary<Type, TableMapping> mappings = new ConcurrentDictionary<Type, TableMapping>();

        public string TableName { get; }
        public PropertyInfo[] Columns { get; }
        public PropertyInfo PrimaryKey { get; }

        /// <summary>
        /// True for an int AutoIncrement key, which the engine fills with the row id.
        /// </summary>
        public bool KeyIsRowId { get; }

        /// <summary>
        /// True for a Guid AutoIncrement key, which gets a new Guid when empty on insert.
        /// </summary>
        public bool KeyIsAutoGuid { get; }

        private TableMapping(Type type)
        {
            TableName = type.Name;
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && IsPlain(p.PropertyType) && !p.IsDefined(typeof(IgnoreAttribute), true))
                .ToArray();
            PrimaryKey = Columns.FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
            bool auto = PrimaryKey != null && PrimaryKey.IsDefined(typeof(AutoIncrementAttribute), true);
            KeyIsRowId = auto && PrimaryKey.PropertyType == typeof(int);
            KeyIsAutoGuid = auto && PrimaryKey.PropertyType == typeof(Guid);
        }

        public static TableMapping For(Type type)
        {
            return mappings.GetOrAdd(type, t => new TableMapping(t));
        }

        /// <summary>
        /// The primary key property; a type without one can't be read or written by key.
        /// </summary>
        public PropertyInfo Key
        {
            get { return PrimaryKey ?? throw new NotSupportedException(TableName + " has no primary key."); }
        }

        public string CreateTableSql()
        {
            var columns = Columns.Select(c => Quote(c.Name) + " " + ColumnType(c.PropertyType)
                + (c == PrimaryKey ? " PRIMARY KEY" + (KeyIsRowId ? " AUTOINCREMENT" : "") + " NOT NULL" : ""));
            return "CREATE TABLE IF NOT EXISTS " + Quote(TableName) + " (" + string.Join(", ", columns) + ")";
        }

        public static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        public static object ToDb(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case Guid g: return g.ToString("D");
                case DateTime d: return d.Ticks;
                case TimeSpan s: return s.Ticks;
                case Enum e: return Convert.ToInt64(e);
                case bool b: return b ? 1L : 0L;
                default: return value;
            }
        }

        public static object FromDb(object value, Type type)
        {
            if (value is DBNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(Guid))
                return Guid.Parse((string)value);
            if (type == typeof(DateTime))
                return new DateTime((long)value);
            if (type == typeof(TimeSpan))
                return new TimeSpan((long)value);
            if (type.IsEnum)
                return Enum.ToObject(type, (long)value);
            if (type == typeof(bool))
                return (long)value != 0;
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static bool IsPlain(Type type)
        {
            return type.IsEnum || type == typeof(string) || type == typeof(int) || type == typeof(bool)
                || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(TimeSpan);
        }

        private static string ColumnType(Type type)
        {
            return type == typeof(string) || type == typeof(Guid) ? "TEXT" : "INTEGER";
        }
    }
}
