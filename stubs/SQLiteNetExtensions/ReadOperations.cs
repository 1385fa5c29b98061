// Replaces the SQLiteNetExtensions package (SQLiteNetExtensions.Extensions.ReadOperations and
// SQLiteNetExtensionsAsync.Extensions.ReadOperations). A working replacement written for this
// project: reads objects with their relationships.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite.Net;
using SQLite.Net.Async;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Reads the row with the given key and its relationships; throws when there is none.
        /// </summary>
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : class
        {
            return WithChildren(conn, conn.Get<T>(pk), recursive);
        }

        /// <summary>
        /// Reads the rows that match the filter (all rows without one), each with its relationships.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : class
        {
            IEnumerable<T> rows = conn.Query(typeof(T)).Cast<T>();
            if (filter != null)
                rows = rows.Where(filter.Compile());
            return rows.Select(row => WithChildren(conn, row, recursive)).ToList();
        }

        /// <summary>
        /// Reads the row with the given key and its relationships, or null.
        /// </summary>
        internal static T FindWithChildren<T>(SQLiteConnection conn, object pk, bool recursive) where T : class
        {
            var row = (T)conn.Find(typeof(T), pk);
            return row == null ? null : WithChildren(conn, row, recursive);
        }

        private static T WithChildren<T>(SQLiteConnection conn, T row, bool recursive)
        {
            var known = new Dictionary<(Type, object), object> { { (row.GetType(), Relations.Key(row)), row } };
            LoadRelationships(conn, row, recursive, known);
            return row;
        }

        /// <summary>
        /// Fills every relationship of the element; when recursive, goes on into the objects newly
        /// read through cascade-read relationships. An object already read (by table and key) is
        /// reused, not read again, so a child's way back to its owner does not loop.
        /// </summary>
        private static void LoadRelationships(SQLiteConnection conn, object element, bool recursive, Dictionary<(Type, object), object> known)
        {
            foreach (var (property, attribute) in Relations.Of(element.GetType()))
            {
                Type target = Relations.Target(property);
                var newlyRead = new List<object>();
                Func<object, object> reuse = row =>
                {
                    if (row == null)
                        return null;
                    var key = (target, Relations.Key(row));
                    if (known.TryGetValue(key, out object existing))
                        return existing;
                    known.Add(key, row);
                    newlyRead.Add(row);
                    return row;
                };

                if (attribute is OneToManyAttribute)
                {
                    var list = (IList)Activator.CreateInstance(property.PropertyType);
                    string foreignKey = Relations.ForeignKey(target, element.GetType()).Name;
                    foreach (object row in conn.Query(target, foreignKey, Relations.Key(element)))
                        list.Add(reuse(row));
                    property.SetValue(element, list);
                }
                else
                {
                    object foreignKey = Relations.ForeignKey(element.GetType(), target).GetValue(element);
                    property.SetValue(element, known.TryGetValue((target, foreignKey), out object existing)
                        ? existing
                        : reuse(conn.Find(target, foreignKey)));
                }

                if (recursive && attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeRead))
                {
                    foreach (object row in newlyRead)
                        LoadRelationships(conn, row, true, known);
                }
            }
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Reads the row with the given key and its relationships, or null when there is none.
        /// </summary>
        public static Task<T> FindWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : class
        {
            return conn.RunAsync(c => SQLiteNetExtensions.Extensions.ReadOperations.FindWithChildren<T>(c, pk, recursive));
        }

        /// <summary>
        /// Reads the rows that match the filter (all rows without one), each with its relationships.
        /// </summary>
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : class
        {
            return conn.RunAsync(c => SQLiteNetExtensions.Extensions.ReadOperations.GetAllWithChildren(c, filter, recursive));
        }
    }
}
