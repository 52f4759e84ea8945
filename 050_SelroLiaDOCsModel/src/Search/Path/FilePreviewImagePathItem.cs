/*
 * Represents a file's rendered preview image for one page as a path step. The step only yields a
 * value and cannot be searched on: it has no children, no operators and reports search as not
 * supported. It carries a page index that is kept at 1 or above, and that index travels through
 * cloning, copy-in-parent, serialization, equality and hashing. When evaluated against a file
 * object, it produces a preview value for that page.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Параметр, представляющий графическое представление файла на указанной странице.
    /// </summary>
    public class FilePreviewImagePathItem : PathItem
    {
        #region Private Fields

        private static readonly IconImage DefaultIcon = IconImage.Get("FieldUnknown_small");

        internal const string Id = "$FilePreviewImage";

        /// <summary>
        /// The page index is never below 1, and the constructor and the PageIndex setter both keep
        /// it that way.
        /// </summary>
        private int _pageIndex = 1;

        #endregion

        internal static string DefaultName => Strings.Texts.FilePreviewImage;

        /// <summary>
        /// Создает и инициализирует объект <see cref="FilePreviewImagePathItem"/>.
        /// </summary>
        /// <param name="parent"><see cref="GroupPathItem"/>, которому принадлежит данный путевой элемент.</param>
        /// <param name="pageIndex">Индекс страницы.</param>
        internal FilePreviewImagePathItem(GroupPathItem parent, int pageIndex = 1)
            : base(parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // A value of 1 or less, including 0 and negative numbers, leaves the default of 1 in
            // place.
            if (pageIndex > 1)
            {
                _pageIndex = pageIndex;
            }
        }

        #region Public Properties

        /// <summary>
        /// Получает имя данного путевого элемента.
        /// </summary>
        public override string Name => DefaultName;

        /// <summary>
        /// Получает тип данного путевого элемента.
        /// </summary>
        public override PathItemType Type => PathItemType.FilePreviewImage;

        public override IconImage Icon => DefaultIcon;

        /// <summary>
        /// Получает или устанавливает индекс страницы.
        /// </summary>
        public int PageIndex
        {
            get => _pageIndex;
            // For example, setting 0 or -5 stores 1, while setting 3 stores 3.
            set => _pageIndex = value > 1 ? value : 1;
        }

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.NotSupported;
        #endregion

        #region Internal Methods

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Name mode uses the localized title; any other mode uses the "$FilePreviewImage"
            // identifier.
            var id = mode == ObjectSerializationMode.Name ? Name : Id;
            if (_pageIndex > 1)
            {
                // For example, page 3 in identifier mode gives "$FilePreviewImage(3)". Page 1 has
                // no suffix.
                return String.Format("{0}({1})", id, _pageIndex);
            }

            return id;
        }

        #endregion

        #region Protected Methods

        protected override List<PathItem> GetItems()
        {
            return [];
        }

        protected override List<ComparisonOperator> GetOperators()
        {
            return [];
        }

        protected override PathItem Clone(PathItem parent)
        {
            return new FilePreviewImagePathItem((GroupPathItem)parent, _pageIndex);
        }

        #endregion

        #region Internal Methods

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            var copy = parent.FindChildItem<FilePreviewImagePathItem>(PathItemType.FilePreviewImage);
            if (copy == null)
            {
                throw new InvalidOperationException(PathItemType.FilePreviewImage.EnumToString());
            }

            // The found child item receives this item's page index, so the returned copy matches
            // this one.
            copy._pageIndex = _pageIndex;

            return copy;
        }

        internal override ObjectValue GetValue(int index, PathCalculationSettings settings,
            ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            // Only a FileObject produces an image value. Any other object, or null, gives
            // ObjectValue.Null, and the link and instance arguments are ignored.
            if (@object is FileObject file)
            {
                return new FilePreviewImageObjectValue(file, _pageIndex);
            }

            return ObjectValue.Null;
        }

        internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            // Always reports the value as not loaded.
            return false;
        }

        #endregion

        #region Protected Methods

        protected override bool EqualsCore(PathItem obj)
        {
            var image = obj as FilePreviewImagePathItem;
            // Equality holds only for another preview item with the same page index.
            return image is not null && _pageIndex == image._pageIndex;
        }

        protected override int GetHashCodeCore()
        {
            // The page index itself serves as the hash, so equal items hash alike.
            return _pageIndex;
        }

        #endregion
    }
}
