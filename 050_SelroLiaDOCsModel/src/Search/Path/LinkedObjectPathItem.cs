/*
 * Represents a path step that moves from a nomenclature object to its LinkedObject. It can only be
 * placed under a group item whose group, or whose link's slave group, is the system nomenclature
 * group. Its children are the linked groups listed by the nomenclature reference's types, each
 * wrapped in a private item drawn with a link separator. In GetValue, IsLoaded and Match it
 * replaces the current object with the LinkedObject and hands that object to the next path item at
 * index + 1. It serializes to a fixed id, or to its display name in Name mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using Texts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Представляет корневой элемент пути к связи Связанный объект.
    /// </summary>
    [Obsolete]
    public class LinkedObjectPathItem : PathItem
	{
        #region Описание

        /// <summary>
        /// Child item for one linked group. Cloning requires the new parent to be a
        /// LinkedObjectPathItem, and the link separator is always used.
        /// </summary>
        private class LinkedObjectGroupItem : GroupPathItem
        {
            public LinkedObjectGroupItem(LinkedObjectPathItem parent, ParameterGroup group)
                : base(parent, group)
            {
            }

            protected override PathItem Clone(PathItem parent)
            {
                return new LinkedObjectGroupItem((LinkedObjectPathItem)parent, Group);
            }

            public override bool UseLinkSeparator => true;
        }

        /// <summary>
        /// The serialized form in every mode except Name.
        /// </summary>
        internal const string Id = "$LinkedObject";

        private static readonly IconImage _defaultIcon = IconImage.Get("Link_1_1_Unknown_small");
        internal static string DefaultName => Texts.LinkedObject;

        #endregion // Описание

        #region  Свойства

        public override IconImage Icon => _defaultIcon;

		#endregion  // Свойства

        #region Конструкторы

        /// <summary>
        /// Throws ArgumentNullException for a null parent, and ArgumentException when the parent's
        /// group (the slave group, for a link) is not the nomenclature group.
        /// </summary>
        internal LinkedObjectPathItem(GroupPathItem parent)
            : base(parent)
        {
            if (parent is null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            var parentGroup = parent.Group;

            if (parentGroup.IsLinkGroup)
            {
                parentGroup = parentGroup.SlaveGroup;
            }

            if (parentGroup.Guid != SystemParameterGroups.Nomenclature)
            {
                throw new ArgumentException();
            }
        }

        #endregion  // Конструкторы

        #region Члены PathItem

        public override string Name => DefaultName;

		public override PathItemType Type => PathItemType.LinkedObject;

        /// <summary>
        /// The nomenclature reference is found through the parent group's connection, and a missing
        /// one yields an empty list. Its Classes are cast to NomenclatureTypes, so any other type
        /// throws.
        /// </summary>
        protected override List<PathItem> GetItems()
        {
            var items = new List<PathItem>();

            var nomenclatureInfo = ((GroupPathItem)Parent).Group.Connection
                .ReferenceCatalog.Find(SystemParameterGroups.Nomenclature);

            if (nomenclatureInfo is null)
            {
                return items;
            }

            var linkedGroups = ((NomenclatureTypes)nomenclatureInfo.Classes).GetLinkedGroups();

            items.Capacity = linkedGroups.Count;

            foreach (var group in linkedGroups)
            {
                items.Add(new LinkedObjectGroupItem(this, group));
            }

            return items;
        }

        /// <summary>
        /// A string is matched against serialized group names and a ParameterGroup with ==; any
        /// other parameter gives null.
        /// </summary>
        protected override PathItem TryCreateChildItem(object searchParameter)
        {
            if (searchParameter is string name)
            {
                return TryCreateChildItem(group => group.EqualsSerializedName(name));
            }

            if (searchParameter is ParameterGroup searchGroup)
            {
                return TryCreateChildItem(group => group == searchGroup);
            }

            return null;
        }

        /// <summary>
        /// Re-reads the linked groups on each call and wraps the first match, or returns null when
        /// nothing matches or the nomenclature reference is missing.
        /// </summary>
        private PathItem TryCreateChildItem(Predicate<ParameterGroup> groupPredicate)
        {
            var nomenclatureInfo = ((GroupPathItem)Parent).Group.Connection
                .ReferenceCatalog.Find(SystemParameterGroups.Nomenclature);

            if (nomenclatureInfo is null)
            {
                return null;
            }

            var group = ((NomenclatureTypes)nomenclatureInfo.Classes).GetLinkedGroups()
                .FirstOrDefault(group => groupPredicate(group));

            return group is not null ? new LinkedObjectGroupItem(this, group) : null;
        }

        /// <summary>
        /// No operators of its own; search is supported by children only.
        /// </summary>
        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>();
        }

        /// <summary>
        /// The cast requires a GroupPathItem parent, and the constructor's nomenclature check runs
        /// again for the copy.
        /// </summary>
        protected override PathItem Clone(PathItem parent)
        {
            return new LinkedObjectPathItem((GroupPathItem)parent);
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent is null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // The parent must already hold a LinkedObject-type child; otherwise the exception
            // message is that enum value's name.
            return parent.FindChildItem<LinkedObjectPathItem>(PathItemType.LinkedObject)
                ?? throw new InvalidOperationException(PathItemType.LinkedObject.EnumToString());
        }

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

		internal override bool Serializable => true;

        internal override string Serialize(ObjectSerializationMode mode)
        {
            return mode != ObjectSerializationMode.Name ? Id : Name;
        }

        /// <summary>
        /// A non-nomenclature object or a missing LinkedObject yields ObjectValue.Null. If items
        /// follow, the next one evaluates the linked object with no link; as the last item, the
        /// linked object itself is the value.
        /// </summary>
        internal override ObjectValue GetValue(int index, PathCalculationSettings settings, 
            ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            var nomenclatureObject = @object as NomenclatureObject;

            if (nomenclatureObject?.LinkedObject is null)
            {
                return ObjectValue.Null;
            }

            if (Path.Count > index + 1)
            {
                return Path[index + 1].GetValue(index + 1, settings,
                    nomenclatureObject.LinkedObject, null, objectInstance);
            }

            return new ReferenceObjectValue(nomenclatureObject.LinkedObject, null);
        }

        /// <summary>
        /// Objects that are not nomenclature objects count as loaded. Otherwise the linked object
        /// must be loaded, and so must whatever the next item needs from it.
        /// </summary>
        internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            var nomenclatureObject = @object as NomenclatureObject;

            if (nomenclatureObject is null)
            {
                return true;
            }

            if (!nomenclatureObject.IsLinkedObjectLoaded)
            {
                return false;
            }

            return Path.Count == index + 1 
                || Path[index + 1].IsLoaded(index + 1, nomenclatureObject.LinkedObject, null);
        }

        /// <summary>
        /// A child whose group matches the serialized name is appended straight to Path; otherwise
        /// the base lookup decides, including whether to throw.
        /// </summary>
        internal override bool AddItem(string name, bool throwOnError)
        {
            var item = FindChildItem<LinkedObjectGroupItem>(name,
                items => items.FirstOrDefault(i => i.Group.EqualsSerializedName(name)));

            if (item is not null)
            {
                Path.Add(item);
                return true;
            }

            return base.AddItem(name, throwOnError);
        }

        /// <summary>
        /// A missing LinkedObject compares null with value. A following item receives the linked
        /// object with the original link, unlike GetValue; as the last item, the operator is given
        /// the linked object and null.
        /// </summary>
        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link,
            ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
        {
            var nomenclatureObject = @object as NomenclatureObject;

            if (nomenclatureObject is null)
            {
                return false;
            }

            if (nomenclatureObject.LinkedObject is null)
            {
                return @operator.Compare(null, value);
            }

            if (Path.Count > index + 1)
            {
                return Path[index + 1].Match(index + 1, nomenclatureObject.LinkedObject,
                    link, null, @operator, value);
            }

            return @operator.Compare(nomenclatureObject.LinkedObject, null);
        }

        internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
        {
            // Asks the load settings to include the linked-object relation and returns the
            // resulting settings.
            return loadSettings.AddLinkedObjectRelation();
        }

        #endregion

        #region Члены Object

        protected override bool EqualsCore(PathItem other)
        {
            // Any two items reaching EqualsCore are equal, since the step has no state of its own.
            return true;
        }

        protected override int GetHashCodeCore()
        {
            // Type is always LinkedObject, so every instance hashes alike, which matches
            // EqualsCore.
            return Type.GetHashCode();
        }

        #endregion

    }
}
