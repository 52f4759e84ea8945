/*
 * Models a path step that walks from an object up to its topmost parent. It either returns that
 * root as the value or hands it to the next step in the path. For link groups it works on the
 * group at the other end of the link. When relation load settings are used, it asks for recursive
 * parent loading.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    public class RootObjectPathItem : GroupPathItem
    {
        internal const string Id = "$RootObject";

        internal static string DefaultName => Texts.RootObject;

        /// <summary>
        /// A link group is replaced by its slave group, matching the group the root object belongs
        /// to.
        /// </summary>
        internal RootObjectPathItem(GroupPathItem parent)
          : base((PathItem)parent, parent.Group.IsLinkGroup ? parent.Group.SlaveGroup : parent.Group)
        {
        }

        public override string Name => Texts.RootObject;

        public override PathItemType Type => PathItemType.RootObject;

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.NotSupported;

        internal override bool Serializable => true;

        /// <summary>
        /// Each object has exactly one root, so this step never fans out.
        /// </summary>
        public override bool IsOneToMany() => false;

        internal override string Serialize(ObjectSerializationMode mode)
        {
            return mode != ObjectSerializationMode.Name ? "$RootObject" : this.Name;
        }

        protected override PathItem Clone(PathItem parent)
        {
            // The new parent must be a GroupPathItem, because the constructor takes that type.
            RootObjectPathItem rootObjectPathItem = new RootObjectPathItem((GroupPathItem)parent);
            this.CopyTo((PathItem)rootObjectPathItem);
            return (PathItem)rootObjectPathItem;
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            // Throws if the new parent has no root-object child, with the item type name as the
            // message.
            return (PathItem)parent.FindChildItem<RootObjectPathItem>((object)PathItemType.RootObject, (Func<IEnumerable<RootObjectPathItem>, RootObjectPathItem>)null) ?? throw new InvalidOperationException(PathItemType.RootObject.EnumToString<PathItemType>());
        }

        internal override ObjectValue GetValue(
          int index,
          PathCalculationSettings settings,
          ReferenceObject @object,
          ComplexHierarchyLink link,
          ReferenceObjectInstance objectInstance)
        {
            ReferenceObject objectValue = @object;
            ReferenceObject obj;
            // Follows Parent until it reaches null. For C under B under A, the result is A; an
            // object with no parent is its own root.
            while ((obj = objectValue.Parent) != null)
                objectValue = obj;
            int index1 = index + 1;
            // When this is the last step (Path.Count is at most index + 1), the root itself is the
            // value. Otherwise the next step is evaluated on the root, with no link or instance
            // passed on.
            return this.Path.Count <= index1 ? (ObjectValue)new ReferenceObjectValue(objectValue, (ComplexHierarchyLink)null) : (ObjectValue)this.Path[index1].GetValue(index1, settings, objectValue, (ComplexHierarchyLink)null, (ReferenceObjectInstance)null);
        }

        internal override bool IsLoaded(
          int index,
          ReferenceObject @object,
          ComplexHierarchyLink link)
        {
            // Always reports the value as not loaded.
            return false;
        }

        internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
        {
            RelationLoadSettings relationLoadSettings = loadSettings as RelationLoadSettings;
            // Only relation load settings get recursive parent loading, which supplies the Parent
            // chain walked in GetValue. Any other settings are returned unchanged.
            relationLoadSettings?.AddParentsRecursiveLoad();
            return loadSettings;
        }
    }
}
