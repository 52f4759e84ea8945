/*
 * Wraps a value as an identifier whose equality depends on both the value and the exact runtime
 * type, so ids of different subclasses never match.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal abstract class EntityId<T>
    {
        protected EntityId(T value)
        {
            this.Value = value;
        }

        public T Value { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj is null)
            {
                return false;
            }

            // A subclass with the same value still compares unequal here.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            if (obj is EntityId<T> entityId)
            {
                return this.Value.Equals(entityId.Value);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // A null Value hashes to 0.
            return this.Value?.GetHashCode() ?? 0;
        }

        public static bool operator ==(EntityId<T> left, EntityId<T> right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal before
            // calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(EntityId<T> left, EntityId<T> right)
        {
            return !Equals(left, right);
        }
    }
}
