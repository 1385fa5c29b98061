// Replaces the SQLiteNetExtensions package (SQLiteNetExtensions.Extensions.WriteOperations). A
// working replacement written for this project: writes an object with its relationships.
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        /// <summary>
        /// Inserts the element after setting its own foreign keys from the objects it holds; when
        /// recursive, also inserts the related objects of cascade-insert relationships.
        /// </summary>
        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            Insert(conn, element, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        /// <summary>
        /// Sets the element's own foreign keys from the objects it holds and updates its row, then
        /// points each child of its OneToMany lists at it and updates the child's row. Rows that
        /// pointed at it but are no longer in its list get their foreign key cleared.
        /// </summary>
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            Relations.SetOwnKeys(element);
            conn.Update(element);
            object key = Relations.Key(element);
            foreach (var (property, attribute) in Relations.Of(element.GetType()).Where(r => r.Attribute is OneToManyAttribute))
            {
                Type childType = Relations.Target(property);
                var foreignKey = Relations.ForeignKey(childType, element.GetType());
                var children = Relations.Related(element, property).ToList();
                foreach (object child in children)
                {
                    foreignKey.SetValue(child, key);
                    conn.Update(child);
                }

                var kept = children.Select(Relations.Key).ToList();
                foreach (object row in conn.Query(childType, foreignKey.Name, key).Where(row => !kept.Contains(Relations.Key(row))))
                {
                    foreignKey.SetValue(row, foreignKey.PropertyType.IsValueType ? Activator.CreateInstance(foreignKey.PropertyType) : null);
                    conn.Update(row);
                }
            }
        }

        /// <summary>
        /// Deletes the element's row; when recursive, first deletes the related objects it holds
        /// through cascade-delete relationships.
        /// </summary>
        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            Delete(conn, element, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        private static void Insert(SQLiteConnection conn, object element, bool recursive, HashSet<object> done)
        {
            if (!done.Add(element))
                return;
            Relations.SetOwnKeys(element);
            conn.Insert(element);
            if (recursive)
            {
                foreach (var (property, attribute) in Cascading(element, CascadeOperation.CascadeInsert))
                    foreach (object related in Relations.Related(element, property))
                        Insert(conn, related, true, done);
            }
            // Related objects inserted after the element only now have keys to point at.
            conn.UpdateWithChildren(element);
        }

        private static void Delete(SQLiteConnection conn, object element, bool recursive, HashSet<object> done)
        {
            if (!done.Add(element))
                return;
            if (recursive)
            {
                foreach (var (property, attribute) in Cascading(element, CascadeOperation.CascadeDelete))
                    foreach (object related in Relations.Related(element, property).ToList())
                        Delete(conn, related, true, done);
            }
            conn.Delete(element);
        }

        private static IEnumerable<(System.Reflection.PropertyInfo Property, RelationshipAttribute Attribute)> Cascading(object element, CascadeOperation operation)
        {
            return Relations.Of(element.GetType()).Where(r => r.Attribute.CascadeOperations.HasFlag(operation));
        }
    }
}
