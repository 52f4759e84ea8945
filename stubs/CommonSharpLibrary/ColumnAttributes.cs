// Stand-in for CommonSharpLibrary (not available from any registry): the column attributes that
// SystemFields and LinkSystemFields (014) put on their members.
using System;

namespace CommonSharpLibrary
{
    /// <summary>
    /// Marks a field whose column never holds NULL.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class NotNullableAttribute : Attribute
    {
    }

    /// <summary>
    /// Says whether a field's column may hold NULL.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class NullableAttribute : Attribute
    {
        public NullableAttribute( bool isNullable )
        {
            IsNullable = isNullable;
        }

        public bool IsNullable { get; }
    }

    /// <summary>
    /// Marks the field filled by the database as an identity column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class IsIdentityAttribute : Attribute
    {
    }
}
