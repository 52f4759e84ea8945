/*
 * Models an obsolete search-path step that moves from an object to the nomenclature object linked
 * to it. Its group is the nomenclature reference's description, found in the reference catalogue
 * of the parent group's connection. Both GetValue and Match find the linked nomenclature object on
 * each call through the object's reference, then either hand it to the next step in Path or treat
 * it as the final value. IsLoaded always returns false for this step.
 */
namespace SelroLia.DOCs.Model.Search.Path
{
    using System;
    using System.Collections.Generic;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.Configuration;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Nomenclature;
    using SelroLia.DOCs.Model.References.ObjectsInstances;

    /// <summary>
    /// Элемент пути, связанный с разделом справочника Номенклатура.
    /// </summary>
    [Obsolete]
    public partial class NomenclatureObjectPathItem : GroupPathItem
    {
        #region Static members

        internal const string Id = "$NomenclatureObject";

        internal static string DefaultName => Resources.Strings.Texts.NomenclatureObject;

        internal static string ObsoleteDefaultName => Resources.Strings.Texts.ObsoleteNomenclatureObject;
        #endregion

        #region Constructors

        /// <summary>
        /// The step stands for the nomenclature reference's group, looked up in the catalogue of
        /// the parent group's connection.
        /// </summary>
        internal NomenclatureObjectPathItem(GroupPathItem parent)
            : base(parent, parent?.Group.Connection.ReferenceCatalog.Find(SelroLia.DOCs.Common.SystemParameterGroups.Nomenclature)?.Description)
        {
            // Because the base argument uses ?., a null parent passes a null group to the base,
            // and unless the base throws first, this check rejects it.
            if (parent is null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
        }

        #endregion

        #region PathItem members

        public override string Name => DefaultName;

        public override PathItemType Type => PathItemType.NomenclatureObject;

        public override bool UseLinkSeparator => true;

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>();
        }

        protected override PathItem Clone(PathItem parent)
        {
            // Casting means a parent that is not a GroupPathItem throws InvalidCastException, and
            // the nomenclature group is looked up again through the new parent.
            return new NomenclatureObjectPathItem((GroupPathItem)parent);
        }
        #endregion

        #region GroupPathItem members

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // Fails with the enum's text when the parent has no nomenclature child.
            return parent.FindChildItem<NomenclatureObjectPathItem>(PathItemType.NomenclatureObject) ??
                throw new InvalidOperationException(PathItemType.NomenclatureObject.EnumToString());
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Name mode gives the resource text, and any other mode gives the fixed Id.
            if (mode == ObjectSerializationMode.Name)
            {
                return Name;
            }
            return Id;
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
            NomenclatureObject nomenclatureObject = ReferenceExtensions.GetNomenclatureReference(@object.Reference).FindByLinkedObject(@object);

            // Without a linked nomenclature object, the later steps are never evaluated.
            if (nomenclatureObject == null)
            {
                return ObjectValue.Null;
            }

            if (Path.Count > index + 1)
            {
                // Unlike the link, objectInstance is passed on unchanged to the next step.
                return Path[index + 1].GetValue(index + 1, settings, nomenclatureObject, null, objectInstance);
            }

            return new ReferenceObjectValue(nomenclatureObject, null);
        }

        internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            // Returns false whatever index, object and link are given.
            return false;
        }

        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
        {
            // The lookup comes before the branch because both outcomes need its result.
            NomenclatureObject nomenclatureObject = ReferenceExtensions.GetNomenclatureReference(@object.Reference).FindByLinkedObject(@object);

            if (Path.Count > index + 1)
            {
                // With more steps, a missing nomenclature object makes the match false.
                return nomenclatureObject != null && Path[index + 1].Match(index + 1, nomenclatureObject, null, null, @operator, value);
            }

            // As the last step, the found object, or null when none exists, goes to the operator's
            // Compare with null, and value is not used.
            return @operator.Compare(nomenclatureObject, null);
        }
        #endregion
    }
}
