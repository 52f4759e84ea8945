/*
 * Represents the text content of a file as one step of a search path. It has no child items and
 * offers only the four full-text operators. Any term value is accepted and passed to the server,
 * serialized and parsed back unchanged. Adding it to a search field points that field at file
 * content. It serializes to its display name or to the fixed identifier, depending on the mode.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Параметр, представляющий фрагмент текста файла.
    /// </summary>
    public class FileContentPathItem : PathItem
    {
        #region Private Fields

        internal const string Id = "$FileContent";

        private static readonly IconImage DefaultIcon = IconImage.Get("FieldUnknown_small");

        #endregion

        public override IconImage Icon => DefaultIcon;

        /// <summary>
        /// Создает и инициализирует объект <see cref="FileContentPathItem"/>.
        /// </summary>
        /// <param name="parent"><see cref="GroupPathItem"/>, которому принадлежит данный путевой элемент.</param>
        internal FileContentPathItem(PathItem parent)
            : base(parent)
        {
            // The null check runs only after base(parent) has already received the argument.
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
        }

        #region Public Properties

        /// <summary>
        /// Получает заголовок путевого элемента по умолчанию.
        /// </summary>
        public static string DefaultName => Strings.Texts.FileContent;

        /// <summary>
        /// Получает заголовок данного путевого элемента.
        /// </summary>
        public override string Name => DefaultName;

        /// <summary>
        /// Получает тип данного путевого элемента.
        /// </summary>
        public override PathItemType Type => PathItemType.FileContent;

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

        #endregion

        #region Protected Methods

        protected override PathItem Clone(PathItem parent)
        {
            // The constructor accepts any PathItem, but cloning casts the new parent to
            // GroupPathItem, so any other kind of parent throws InvalidCastException here.
            return new FileContentPathItem((GroupPathItem)parent);
        }

        protected override List<PathItem> GetItems()
        {
            return new List<PathItem>();
        }

        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>
            {
                ComparisonOperator.FullTextSearchByWord,
                ComparisonOperator.FullTextSearchByPhrase,
                ComparisonOperator.FullTextSearchByExactPhrase,
                ComparisonOperator.FullTextSearchMatch,
            };
        }

        #endregion

        #region Internal Methods

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // Returns the FileContent child that already exists under the given parent rather than
            // creating one. If there is none, it throws, and ReferencePathExtensions.TryAddCopy
            // catches that and reports false.
            return parent.FindChildItem<FileContentPathItem>(PathItemType.FileContent) ??
                throw new InvalidOperationException(PathItemType.FileContent.EnumToString());
        }

        /// <summary>
        /// Every value passes validation, and throwOnError has no effect.
        /// </summary>
        internal override bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
        {
            return true;
        }

        /// <summary>
        /// The term value reaches the server exactly as the caller supplied it.
        /// </summary>
        internal override object GetServerTermValue(object value)
        {
            return value;
        }

        internal override void AddToSearchField(SearchField searchField)
        {
            // SearchTarget is assigned after the base call, so FileContent is the target the field
            // ends up with.
            base.AddToSearchField(searchField);
            searchField.SearchTarget = SearchTargets.FileContent;
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Name mode yields the localized title; every other mode yields the fixed
            // "$FileContent" identifier.
            if (mode == ObjectSerializationMode.Name)
            {
                return Name;
            }

            return Id;
        }

        internal override string SerializeTermValue(object value, ObjectSerializationMode mode)
        {
            // A null value stays null rather than becoming an empty string.
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }

        internal override object ParseTermValue(string value)
        {
            // Parsing returns the string unchanged, which mirrors SerializeTermValue for string
            // values.
            return value;
        }

        #endregion

        #region Protected Methods

        protected override bool EqualsCore(PathItem other)
        {
            return true;
        }

        protected override int GetHashCodeCore()
        {
            // Every instance hashes to the same value, which is consistent with EqualsCore
            // returning true.
            return Type.GetHashCode();
        }

        #endregion
    }
}
