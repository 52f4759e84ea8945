/*
 * Base for typed identifiers. For example, two different subclasses that both wrap 5 are unequal,
 * while two instances of one subclass wrapping 5 are equal and hash alike.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models
{
    /// <summary>
    /// Typed identity of an entity: equal when of the same runtime type and holding an equal value.
    /// </summary>
    public abstract class EntityId<T>
    {
        protected EntityId(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (obj is null || GetType() != obj.GetType())
                return false;

            // The static object.Equals treats two null values as equal and a null against a
            // non-null value as unequal.
            return Equals(Value, ((EntityId<T>)obj).Value);
        }

        public override int GetHashCode()
        {
            // A null value hashes to 0, which stays consistent with two null-valued ids being
            // equal.
            return Value?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Value?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The static Equals lets null operands be compared: two nulls are equal, and one null is
        /// unequal to any id.
        /// </summary>
        public static bool operator ==(EntityId<T> left, EntityId<T> right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EntityId<T> left, EntityId<T> right)
        {
            return !Equals(left, right);
        }
    }
}
