// Replaces the SQLite.Net-PCL package (namespace SQLite.Net.Attributes). A working replacement
// written for this project: the attributes that decide a table's key.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Marks the property that is the table's primary key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// On the primary key: an int key gets the row id, an empty Guid key a new Guid, on insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>
    /// Keeps a property out of the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }
}
