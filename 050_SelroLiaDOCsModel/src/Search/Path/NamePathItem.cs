/*
 * Models a leaf search-path step whose value is the string form of the object reached so far. It
 * has no child steps and no operators, and it reports itself as not searchable. All instances are
 * equal to each other, and the hash comes from Type to keep that rule consistent. A parent finds
 * its copy of the step by type.
 */
namespace SelroLia.DOCs.Model.Search.Path
{
    using System.Collections.Generic;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.ObjectsInstances;
    using SelroLia.DOCs.Model.Structure;

    using NamePathItemResources = Resources.Strings.Texts;

    public class NamePathItem : PathItem
    {
        #region Static members

        internal const string Id = "$Name";

        /// <summary>
        /// A single icon instance is shared by every NamePathItem.
        /// </summary>
        private static readonly IconImage _defaultIcon = IconImage.Get("FieldAux_small", null);

        internal static string DefaultName => NamePathItemResources.NamePathItem;

        #endregion

        #region Constructors

        public NamePathItem(PathItem parent)
            : base(parent)
        {
        }

        #endregion

        #region PathItem members

        public override string Name => DefaultName;

        public override PathItemType Type => PathItemType.Name;

        public override IconImage Icon => _defaultIcon;

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.NotSupported;

        protected override PathItem Clone(PathItem parent)
        {
            return new NamePathItem(parent);
        }

        protected override bool EqualsCore(PathItem other)
        {
            // Equality depends only on type, because the item carries no data of its own.
            return other is NamePathItem;
        }

        protected override int GetHashCodeCore()
        {
            // Hashing on Type means every instance gets the same hash, which matches EqualsCore.
            return Type.GetHashCode();
        }

        protected override List<PathItem> GetItems()
        {
            // An empty child list makes this a terminal step in any path.
            return new List<PathItem>();
        }

        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>();
        }
        #endregion

        #region Search members

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                throw new System.ArgumentNullException("parent");
            }

            // Fails with the enum's text when the parent has no name child.
            return parent.FindChildItem<NamePathItem>(PathItemType.Name) ??
                throw new System.InvalidOperationException(PathItemType.Name.EnumToString());
        }

        /// <summary>
        /// Получает значение свойства, заданного путем поиска в переданном объекте.
        /// </summary>
        /// <param name="index">Индекс текущего элемента пути.</param>
        /// <param name="link">Связь для чтения значения</param>
        internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            // A null object yields a string value holding null. The index, settings, link and
            // instance arguments are not used.
            return new ObjectValue<string>(@object?.ToString()) ?? ObjectValue.Null;
        }
        #endregion
    }
}
