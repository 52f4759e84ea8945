using System;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Marks a system field whose column never holds NULL.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NotNullableAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a system field whose column may hold NULL (Nullable(true)).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NullableAttribute : Attribute
    {
        public NullableAttribute( bool isNullable )
        {
            IsNullable = isNullable;
        }

        public bool IsNullable { get; }
    }

    /// <summary>
    /// Marks the system field filled by the database as an identity column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IsIdentityAttribute : Attribute
    {
    }
}
