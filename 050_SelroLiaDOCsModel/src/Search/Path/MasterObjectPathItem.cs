/*
 * Models the search-path step that moves from a detail-table object to its master object. It is
 * valid only under a group step whose group, or that group's slave group when it is a link group,
 * is a one-to-many table. Construction resolves the master group from the parent before the base
 * constructor runs. Value reading and matching pass the master object on to the next step in Path;
 * when this is the last step, the master object itself becomes the value. The step offers no
 * comparison operators of its own, and searching is left to its children.
 */
namespace SelroLia.DOCs.Model.Search.Path
{
    using System;
    using System.Collections.Generic;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.Configuration;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.ObjectsInstances;
    using SelroLia.DOCs.Model.Structure;

    public class MasterObjectPathItem : GroupPathItem
    {
        #region Static members

        internal const string Id = "$MasterObject";

        internal static string DefaultName => Resources.Strings.Texts.OwnerText;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs as an argument to the base constructor, so an invalid parent is rejected before any
        /// base setup; for example, a parent on a link group whose slave is a one-to-many table
        /// yields that table's master group.
        /// </summary>
        private static ParameterGroup GetMasterGroup(PathItem parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (!(parent is GroupPathItem parentGroup))
            {
                throw new ArgumentException("parent");
            }

            ParameterGroup parentParameterGroup = parentGroup.Group;

            // The table check has to see the group the link leads to, because a link group is not
            // itself the one-to-many table.
            if (parentParameterGroup.IsLinkGroup)
            {
                parentParameterGroup = parentParameterGroup.SlaveGroup;
            }

            if (!parentParameterGroup.IsTableOneToMany)
            {
                // Any group that is not a one-to-many table is rejected, and the exception carries
                // no parameter name.
                throw new ArgumentException();
            }

            return parentParameterGroup.MasterGroup;
        }

        internal MasterObjectPathItem(PathItem parent)
            : base(parent, GetMasterGroup(parent))
        {
        }

        #endregion

        #region PathItem members

        public override string Name => DefaultName;

        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>();
        }

        public override PathItemType Type => PathItemType.MasterObject;

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

        internal override bool Serializable => true;

        /// <summary>
        /// Name mode returns the resource text, and every other mode returns the fixed Id constant,
        /// so the stored form does not depend on resource strings.
        /// </summary>
        internal override string Serialize(ObjectSerializationMode mode)
        {
            if (mode == ObjectSerializationMode.Name)
            {
                return Name;
            }
            return Id;
        }

        protected override PathItem Clone(PathItem parent)
        {
            // Building through the constructor recomputes the master group from the new parent;
            // CopyTo is then called on the new item.
            var result = new MasterObjectPathItem(parent);
            CopyTo(result);
            return result;
        }

        #endregion

        #region GroupPathItem members

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // Fails with the enum's text when the parent has no master-object child.
            return parent.FindChildItem<MasterObjectPathItem>(PathItemType.MasterObject) ??
                throw new InvalidOperationException(PathItemType.MasterObject.EnumToString());
        }

        internal override void AddToSearchField(Data.Search.SearchField searchField)
        {
            // This step cannot be placed in a search field directly.
            throw new NotSupportedException();
        }

        public override bool IsOneToMany()
        {
            // Returns false because moving from a detail row reaches a single master object.
            return false;
        }
        #endregion

        #region Search members

        /// <summary>
        /// Получает значение свойства, заданного путем поиска в переданном объекте.
        /// </summary>
        /// <param name="index">Индекс текущего элемента пути.</param>
        /// <param name="link">Связь для чтения значения</param>
        internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            // index is this item's position in Path; with three items and this one at 0,
            // Path[1].GetValue(1, ...) receives the master object, with link and instance cleared.
            if (Path.Count > index + 1)
            {
                return Path[index + 1].GetValue(index + 1, settings, @object.MasterObject, null, null);
            }

            // As the last step, the value is a reference to the master object.
            return new ReferenceObjectValue(@object.MasterObject, null);
        }

        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
        {
            // When this is the last step the result is false, because there is nothing to compare
            // against.
            return Path.Count > index + 1 && Path[index + 1].Match(index + 1, @object.MasterObject, null, null, @operator, value);
        }
        #endregion
    }
}
