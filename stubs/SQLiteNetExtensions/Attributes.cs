// Replaces the SQLiteNetExtensions package (namespace SQLiteNetExtensions.Attributes). A working
// replacement written for this project: the relationship attributes. Relationship properties are
// not columns.
using System;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Which operations done with children follow a relationship.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1 << 1,
        CascadeInsert = 1 << 2,
        CascadeDelete = 1 << 3,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>
    /// Marks a property that holds a foreign key to the table of foreignType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }

    /// <summary>
    /// Common base of the relationship attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : Attribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// A list of the child rows whose foreign key to the owner's type equals the owner's key.
    /// </summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// One related row, found through the owner's own foreign key.
    /// </summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// One related row, found through the owner's own foreign key.
    /// </summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// Names the text property that would hold this property serialized. Only the attribute is
    /// provided; the property is not a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TextBlobAttribute : Attribute
    {
        public TextBlobAttribute(string textProperty)
        {
            TextProperty = textProperty;
        }

        public string TextProperty { get; }
    }
}
