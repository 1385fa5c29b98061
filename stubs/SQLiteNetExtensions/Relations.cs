// Replaces the SQLiteNetExtensions package (its relationship helpers). A working replacement
// written for this project: finds the relationships and foreign keys of a type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite.Net;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    internal static class Relations
    {
        /// <summary>
        /// The relationship properties of a type.
        /// </summary>
        public static IEnumerable<(PropertyInfo Property, RelationshipAttribute Attribute)> Of(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(r => r.Item2 != null);
        }

        /// <summary>
        /// The type a relationship points at: a list's element type, or the property's own type.
        /// </summary>
        public static Type Target(PropertyInfo property)
        {
            return property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;
        }

        /// <summary>
        /// The property of holder that is a foreign key able to point at a row of target (its
        /// ForeignKey type is target or one of target's base types).
        /// </summary>
        public static PropertyInfo ForeignKey(Type holder, Type target)
        {
            return holder.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(target) == true)
                ?? throw new InvalidOperationException(string.Format("{0} has no foreign key to {1}.", holder.Name, target.Name));
        }

        public static object Key(object element)
        {
            return TableMapping.For(element.GetType()).Key.GetValue(element);
        }

        /// <summary>
        /// The objects a relationship property holds: none, one, or the list's items.
        /// </summary>
        public static IEnumerable<object> Related(object element, PropertyInfo property)
        {
            object value = property.GetValue(element);
            if (value == null)
                return Enumerable.Empty<object>();
            return value is IEnumerable list ? list.Cast<object>() : new[] { value };
        }

        /// <summary>
        /// Sets the element's own foreign keys from the ManyToOne and OneToOne objects it holds.
        /// </summary>
        public static void SetOwnKeys(object element)
        {
            foreach (var (property, attribute) in Of(element.GetType()).Where(r => !(r.Attribute is OneToManyAttribute)))
            {
                object related = property.GetValue(element);
                if (related != null)
                    ForeignKey(element.GetType(), Target(property)).SetValue(element, Key(related));
            }
        }
    }
}
