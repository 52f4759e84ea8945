/*
 * Represents a hierarchy parameter group as one step of a search path, always shown under a fixed
 * localized link text. It allows only null and not-null tests and leaves search support to its
 * child items. When matching, it passes the work to the next path item if there is one; otherwise
 * it tests the object's parent.
 */
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    public class HierarchyGroupPathItem : GroupPathItem
    {
        internal static string DefaultName => Strings.Texts.HierarchyLinkText;

        internal HierarchyGroupPathItem(GroupPathItem parent, ParameterGroup hierarchyGroup)
            : base(parent, hierarchyGroup)
        {
        }

        public override string Name => DefaultName;

        /// <summary>
        /// The new parent must be a GroupPathItem, or the cast throws; CopyTo then runs on the new
        /// item.
        /// </summary>
        protected override PathItem Clone(PathItem parent)
        {
            HierarchyGroupPathItem clone = new HierarchyGroupPathItem((GroupPathItem)parent, Group);
            CopyTo(clone);
            return clone;
        }

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>
            {
                ComparisonOperator.IsNull,
                ComparisonOperator.IsNotNull,
            };
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // In name mode the fixed link text is returned instead of the group's own serialized
            // form.
            return mode == ObjectSerializationMode.Name ? DefaultName : Group.ToString(mode);
        }

        internal override void AddToSearchField(SearchField searchField)
        {
            base.AddToSearchField(searchField);

            // The base method fills the field first; -2 then replaces the parameter id, but only
            // when this item is the path's current item.
            if (Path.CurrentItem == this)
            {
                searchField.ParameterId = -2;
            }
        }

        public override bool IsOneToMany() => false;

        /// <summary>
        /// If a later item exists, it decides the match and gets no object instance; otherwise the
        /// operator compares the object's parent with null.
        /// </summary>
        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
            => Path.Count > index + 1 ? Path[index + 1].Match(index + 1, @object, link, null, @operator, value) : @operator.Compare(@object.Parent, null);
    }
}
