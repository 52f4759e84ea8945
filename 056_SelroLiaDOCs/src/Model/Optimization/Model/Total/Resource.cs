/*
 * Models a resource with a priority, a maximum usage and a calendar, linked into a many-to-many
 * hierarchy in which each child records its parents and each parent its children. AddChild and
 * RemoveChild keep the two lists in step. Equality and hashing use only the Guid. Cloning is done
 * in two passes: Clone copies the scalar fields without links, and once every clone sits in a
 * Guid-keyed map, CopyLinksTo rebuilds the links between the clones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
    public sealed partial class Resource
    {
        public readonly string Name;

        public readonly decimal Priority;

        public readonly decimal MaxUsage;

        public readonly Guid Guid;

        public readonly Calendar Calendar;

        /// <summary>
        /// Changed only through AddChild and RemoveChild, so a link always appears in both the
        /// parent's and the child's list.
        /// </summary>
        readonly List<Resource> _childs = new List<Resource>();

        public ReadOnlyCollection<Resource> Childs =>
            _childs.AsReadOnly();

        readonly List<Resource> _parents = new List<Resource>();

        public ReadOnlyCollection<Resource> Parents =>
            _parents.AsReadOnly();

        /// <summary>
        /// A resource counts as a folder when it has at least one child, whatever its parents.
        /// </summary>
        public bool IsFolder =>
            Childs.Count > 0;

        public Resource(string name, decimal priority, decimal maxUsage, Guid guid, Calendar calendar)
        {
            Name = name;
            Priority = priority;
            MaxUsage = maxUsage;
            Guid = guid;
            Calendar = calendar;
        }

        public void AddChild(Resource child)
        {
            // Removing first stops duplicates, so adding the same child twice still leaves one
            // entry in each list.
            RemoveChild(child);
            _childs.Add(child);
            child._parents.Add(this);
        }

        public void RemoveChild(Resource child)
        {
            // List.Remove just returns false when the item is absent, so removing a child that was
            // never added does nothing.
            _childs.Remove(child);
            child._parents.Remove(this);
        }

        public override string ToString()
        {
            // The P specifier shows MaxUsage as a percentage, so 0.5 appears as 50 %.
            return "{0} {1:P} {2}".FormatWith(Priority, MaxUsage, Name);
        }
    }

    public sealed partial class Resource : IEquatable<Resource>
    {
        #region Equals

        public bool Equals(Resource other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Guid.Equals(other.Guid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Resource)obj);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public static bool operator ==(Resource left, Resource right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Resource left, Resource right)
        {
            return !Equals(left, right);
        }

        #endregion
    }

    public sealed partial class Resource
    {
        public Resource Clone()
        {
            // The clone starts with no children or parents, and CopyLinksTo must be called to
            // restore them.
            return new Resource(Name, Priority, MaxUsage, Guid, Calendar);
        }

        /// <summary>
        /// Every linked resource's Guid must be in the map, or the indexer throws
        /// KeyNotFoundException. If this runs for every resource, each link is added twice, once
        /// from the parent's Childs and once from the child's Parents, but AddChild removes the
        /// link first, so each list ends up with a single entry.
        /// </summary>
        public void CopyLinksTo(Dictionary<Guid, Resource> resources)
        {
            var target = resources[Guid];
            Childs.ForEach(x => target.AddChild(resources[x.Guid]));
            Parents.ForEach(x => resources[x.Guid].AddChild(target));
        }
    }
}
