/*
 * A path item that groups the system parameters of the group its parent item points at. For a link
 * group other than an any-reference link, that means the link's slave group. Its children are one
 * item per system parameter except the Parent one, plus a name item. TryCreateChildItem applies
 * the same filter. It offers no comparison operators and reports its search support as coming from
 * its children. It is not serialized, so it uses a fixed unique Id, and it only counts equal to
 * another instance through the base class's checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path
{
    public class SystemParametersPathItem : PathItem
    {
        internal SystemParametersPathItem(GroupPathItem parent) : base(parent)
        {
        }

        public override string Name => Resources.Strings.Texts.SystemColumnsGroup;

        public override PathItemType Type => PathItemType.SystemParameters;

        public ParameterGroup Group
        {
            get
            {
                ParameterGroup group = ((GroupPathItem)Parent).Group;
                // Link groups other than any-reference links are resolved to their slave group, so
                // the system parameters come from the linked table rather than the link itself.
                if (group.IsLinkGroup && !group.IsAnyReferenceLink)
                {
                    return group.SlaveGroup;
                }
                return group;
            }
        }

        protected override List<PathItem> GetItems()
        {
            // The Parent system parameter is left out, so it is never offered as a child here. The
            // name item is always appended last.
            return Group.SystemParameters
                .Where(p => p.SystemType != SystemParameterType.Parent)
                .Select(p => (PathItem)new ParameterPathItem(this, p))
                .Concat(new[] { new NamePathItem(this) }).ToList();
        }

        protected override PathItem TryCreateChildItem(object searchParameter)
        {
            // A parameter is accepted only if it belongs to this group's system parameters and is
            // not Parent; anything else falls through.
            if (searchParameter is ParameterInfo parameter &&
                Group.SystemParameters.Contains(parameter) &&
                parameter.SystemType != SystemParameterType.Parent)
            {
                return new ParameterPathItem(this, parameter);
            }

            if (searchParameter is PathItemType type)
            {
                switch (type)
                {
                    // Name is the only PathItemType this item creates. Any other type gives null.
                    case PathItemType.Name:
                        return new NamePathItem(this);
                }
            }

            return null;
        }

        /// <summary>
        /// An empty list means this item cannot be compared directly; searching goes through its
        /// child items.
        /// </summary>
        protected override List<ComparisonOperator> GetOperators() => new List<ComparisonOperator>();

        internal override bool Serializable => false;

        protected override string GetNonSerializableUniqueId() => "$SystemParameters";

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

        /// <summary>
        /// The parent must be a GroupPathItem, or the cast throws InvalidCastException.
        /// </summary>
        protected override PathItem Clone(PathItem parent)
        {
            var item = new SystemParametersPathItem((GroupPathItem)parent);
            CopyTo(item);
            return item;
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            // A parent that has no system-parameters child throws InvalidOperationException
            // instead of returning null.
            return parent.FindChildItem<SystemParametersPathItem>(PathItemType.SystemParameters, null) ??
                   throw new InvalidOperationException(PathItemType.SystemParameters.EnumToString());
        }

        /// <summary>
        /// This class has no state of its own, so it adds no comparison beyond the base class.
        /// </summary>
        protected override bool EqualsCore(PathItem other) => true;

        /// <summary>
        /// The hash depends only on Type, which is the same for every instance, so it matches the
        /// always-true EqualsCore.
        /// </summary>
        protected override int GetHashCodeCore() => Type.GetHashCode();
    }
}
