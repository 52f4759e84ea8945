/*
 * Holds, without change, an object under a uniqueness check, its unique index and an optional
 * parent object; ToString returns the owner's text so the holder displays as that object.
 */
using JetBrains.Annotations;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace

namespace SelroLia.DOCs.Model.Internal
{
    internal sealed class CheckUniqueCache
    {
        public CheckUniqueCache([NotNull] ReferenceObject owner, [NotNull] UniqueIndex uniqueIndex, ReferenceObject parentObject)
        {
            Owner = owner;
            UniqueIndex = uniqueIndex;
            ParentObject = parentObject;
        }
        
        [NotNull]
        public ReferenceObject Owner { get; }
        
        [NotNull]
        public UniqueIndex UniqueIndex { get; }

        [CanBeNull]
        public ReferenceObject ParentObject { get; }

        public override string ToString()
        {
            return Owner.ToString();
        }
    }
}
