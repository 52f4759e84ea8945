/*
 * Links a Work to a Resource with a decimal usage amount, an exclusivity flag and optional extra
 * info. Equality and hashing rest only on the Guid, so two instances with different usage values
 * but the same Guid count as equal. Clone rebuilds an instance against new Work and Resource
 * objects looked up by their Guids, and it keeps the usage's own Guid so that clones compare equal
 * to their originals.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
    public sealed partial class ResourceUsage
    {
        public readonly Work Work;

        public readonly Resource Resource;

        /// <summary>
        /// Usage is set at construction only. Hashing uses Guid.
        /// </summary>
        public decimal Usage { get; private set; }

        public readonly Guid Guid;

        public readonly bool IsExclusive;

        public readonly AdditionalResourceUsageInfo Info;

        public ResourceUsage(Work work, Resource resource, decimal usage, Guid guid, bool isExclusive, AdditionalResourceUsageInfo info = null)
        {
            Work = work;
            Resource = resource;
            Usage = usage;
            Guid = guid;
            IsExclusive = isExclusive;
            Info = info;
        }

        public override string ToString()
        {
            // Work and Resource are dereferenced here, so the constructor, which does not check
            // for null, must have been given non-null values.
            return "{0} -> {1:P} -> {2} {3}".FormatWith(Work.Name, Usage, IsExclusive ? "Exclusive" : string.Empty, Resource.Name);
        }
    }

    public sealed partial class ResourceUsage : IEquatable<ResourceUsage>
    {
        #region Equals

        public bool Equals(ResourceUsage other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Only the Guid is compared; Work, Resource, Usage, IsExclusive and Info play no part
            // in equality.
            return Guid.Equals(other.Guid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check can only pass for ResourceUsage, since the class is sealed.
            if (obj.GetType() != GetType())
                return false;
            return Equals((ResourceUsage)obj);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public static bool operator ==(ResourceUsage left, ResourceUsage right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is, so neither operator throws on null.
            return Equals(left, right);
        }

        public static bool operator !=(ResourceUsage left, ResourceUsage right)
        {
            return !Equals(left, right);
        }

        #endregion
    }

    public sealed partial class ResourceUsage
    {
        public ResourceUsage Clone(Dictionary<Guid, Work> workMap, Dictionary<Guid, Resource> resourceMap)
        {
            // Both maps must hold the Guids of the current Work and Resource, or the indexer
            // throws KeyNotFoundException. Info is passed on as the same reference, so the clone
            // and the original share it.
            return new ResourceUsage(workMap[Work.Guid], resourceMap[Resource.Guid], Usage, Guid, IsExclusive, Info);
        }
    }
}
