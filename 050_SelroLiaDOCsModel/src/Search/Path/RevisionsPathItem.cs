/*
 * Models a path step under a group item that stands for an object's revisions. GetValue collects
 * values from each revision into one list value. Serialize writes either a fixed id or the
 * localized name. FindCopyInParent locates the matching child under another parent by item type.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    public class RevisionsPathItem : GroupPathItem
    {
        internal const string Id = "$Revisions";
        private static readonly IconImage _defaultIcon = IconImage.Get("Revisions_small");

        /// <summary>
        /// For a link group the step works on the group at the other end of the link, not on the
        /// link group itself.
        /// </summary>
        internal RevisionsPathItem(PathItem parent, ParameterGroup group)
          : base(parent, group.IsLinkGroup ? group.SlaveGroup : group)
        {
        }

        internal static RevisionsPathItem Create(GroupPathItem parent)
        {
            // Returns null when the parent is already a revisions step, so two revisions steps are
            // never chained directly.
            return !(parent is RevisionsPathItem) ? new RevisionsPathItem(parent, parent.Group) : null;
        }

        internal static string DefaultName => Texts.RevisionsText;

        public override string Name => Texts.RevisionsText;

        public override IconImage Icon => RevisionsPathItem._defaultIcon;

        public override PathItemType Type => PathItemType.Revisions;

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            // If no revisions child exists under the given parent, this throws, with the item type
            // name as the message.
            return (PathItem)parent.FindChildItem<RevisionsPathItem>((object)PathItemType.Revisions, (Func<IEnumerable<RevisionsPathItem>, RevisionsPathItem>)null) ?? throw new InvalidOperationException(PathItemType.Revisions.EnumToString<PathItemType>());
        }

        internal override ObjectValue GetValue(
          int index,
          PathCalculationSettings settings,
          ReferenceObject @object,
          ComplexHierarchyLink link,
          ReferenceObjectInstance objectInstance)
        {
            List<ReferenceObject> revisions = @object.GetRevisions();
            // An object with no revisions yields the null value, not an empty list.
            if (revisions == null || revisions.Count == 0)
                return ObjectValue.Null;
            List<ObjectValue> objectValues = new List<ObjectValue>();
            foreach (ReferenceObject referenceObject in revisions)
            {
                // The container flag is read from the source object, not from the current
                // revision. For a given object, either every revision contributes values or none
                // does, and in the second case the result is an empty list.
                if (@object.Reference.ParameterGroup.OneToOneParameters.Find(SystemParameterType.IsRevisionsContainer) is ParameterInfo one2OneParametersParameter && (bool)@object.ParameterValues[one2OneParametersParameter].Value)
                    this.AddValues(index, settings, objectValues, referenceObject, null);
            }
            return (ObjectValue)new ListObjectValueCollection((IEnumerable<ObjectValue>)objectValues);
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Name mode gives the localized text; every other mode gives the fixed "$Revisions"
            // id.
            return mode != ObjectSerializationMode.Name ? RevisionsPathItem.Id : this.Name;
        }
    }
}
