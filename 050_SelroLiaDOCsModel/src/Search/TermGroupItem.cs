using System;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Search.Rules;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
	/// <summary>
	/// Базовый элемент группы параметров условия поиска
	/// </summary>
	public abstract class TermGroupItem : ICloneable, IDisposable
	{
		#region Константы

		/// <summary>
		/// Логический оператор между условиями по умолчанию
		/// </summary>
		protected const LogicalOperator DefaultLogicalOperator = LogicalOperator.And;

		#endregion

		#region Абстрактные методы

		/// <summary>
		/// Освобождает ресурсы элемента параметров условия поиска
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Проверяет объект на соответствие элементу параметров условия поиска
		/// </summary>
		/// <param name="obj">Проверяемый объект</param>
		/// <param name="formulaContext">Контекст выполнения</param>
		/// <returns>Признак соответствия</returns>
		public abstract bool Match(object obj, MacroContext formulaContext = null);

		/// <summary>
		/// Converts the item to its server-side counterpart; implementations may add to the shared
		/// configuration settings passed by reference.
		/// </summary>
		internal abstract SelroLia.DOCs.Data.Search.TermGroupItem ToServerItem(MacroContext formulaContext, ref ConfigurationSettings configurationSettings);

		internal abstract void BuildLoadOptions(MacroContext formulaContext, ref LoadOptionsParameters loadOptions);

		internal abstract void BuildConfigurationSettings(MacroContext formulaContext, ref ConfigurationSettings configurationSettings);

		internal abstract void GetParameters(DomainObjectCollection<ParameterInfo>.CreationHelper parameters);

		/// <summary>
		/// Клонирует элемент с указанием группы-владельца
		/// </summary>
		/// <param name="owner">Группа параметров условия поиска, в которую будет добавлена копия</param>
		/// <returns>Копия элемента параметров условия поиска</returns>
		public abstract TermGroupItem Clone(TermGroup owner);

		#endregion

		#region Конструкторы

		/// <summary>
		/// Items created without an explicit operator join their neighbours with And.
		/// </summary>
		internal TermGroupItem()
			: this(DefaultLogicalOperator)
		{
		}

		internal TermGroupItem(LogicalOperator logicalOperator)
		{
			LogicalOperator = logicalOperator;
		}

		/// <summary>
		/// Attaching to the owner goes through TermGroup.Add, so Owner is set by the group rather
		/// than here; a null owner leaves the item detached.
		/// </summary>
		internal TermGroupItem(TermGroup owner)
			: this()
		{
			owner?.Add(this);
		}

		/// <summary>
		/// The operator and type are assigned after the item has already been added to the owner.
		/// </summary>
		internal TermGroupItem(TermGroup owner, LogicalOperator logicalOperator, TermGroupItemType itemType = TermGroupItemType.Default)
			: this(owner)
		{
			LogicalOperator = logicalOperator;
			ItemType = itemType;
		}

		/// <summary>
		/// The copy is added to the new owner before the source is null-checked, so a null source
		/// still attaches a half-built item to the owner before throwing.
		/// </summary>
		internal TermGroupItem(TermGroupItem source, TermGroup owner)
			: this(owner)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			Not = source.Not;
			LogicalOperator = source.LogicalOperator;
			ItemType = source.ItemType;
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Является ли элемент параметров условия поиска группой элементов
		/// </summary>
		public bool IsGroup => AsGroup != null;

		/// <summary>
		/// Является ли элемент параметров условия поиска простым условием
		/// </summary>
		public bool IsTerm => AsTerm != null;

		/// <summary>
		/// Является ли элемент параметров условия поиска условием с объектом
		/// </summary>
		public bool IsReferenceObjectTerm => AsReferenceObjectTerm != null;

		/// <summary>
		/// Тип элемента параметров условия поиска
		/// </summary>
		public TermGroupItemType ItemType { get; private set; }

		/// <summary>
		/// Элемент параметров условия поиска как группа
		/// </summary>
		public virtual TermGroup AsGroup => null;

		/// <summary>
		/// Элемент параметров условия поиска как простое условие
		/// </summary>
		public virtual Term AsTerm => null;

		/// <summary>
		/// Элемент параметров условия поиска как условие с объектом
		/// </summary>
		public virtual ReferenceObjectTerm AsReferenceObjectTerm => null;

		/// <summary>
		/// Логический оператор элемента параметров условия поиска
		/// </summary>
		public LogicalOperator LogicalOperator { get; set; }

		/// <summary>
		/// Признак отрицания результата проверки параметров условия поиска
		/// </summary>
		public bool Not { get; set; }


		/// <summary>
		/// Группа параметров условия поиска, в которую входит элемент
		/// </summary>
		public TermGroup Owner { get; private set; }

		/// <summary>
		/// Assigns the owner first, then raises OnOwnerChanged with the previous value, so
		/// overrides see the new Owner already in place.
		/// </summary>
		internal void SetOwner(TermGroup newOwner)
		{
			TermGroup oldOwner = Owner;
			Owner = newOwner;
			OnOwnerChanged(oldOwner);
		}

		/// <summary>
		/// Вызывается при изменении группы параметров условия поиска, в которую входит элемент
		/// </summary>
		/// <param name="oldOwner">Предыдущий владелец</param>
		protected virtual void OnOwnerChanged(TermGroup oldOwner) { }

		#endregion

		#region Методы

		/// <summary>
		/// Заменяет переменную на значение
		/// </summary>
		public virtual void ReplaceVariablesByValues()
		{
		}

		internal virtual void ReplaceVariableByValue(string variableName)
		{
		}

		/// <summary>
		/// Определяет, является ли элемент параметров условия поиска ошибочными
		/// </summary>
		public bool IsError => !IsValid(null, false);

		/// <summary>
		/// Определяет, является ли элемент параметров условия поиска корректными
		/// </summary>
		/// <param name="formulaContext">Контекст выполнения</param>
		/// <param name="throwOnError">Вызывать исключение при ошибке</param>
		/// <returns>Признак корректности элемента</returns>
		protected virtual bool IsValid(MacroContext formulaContext, bool throwOnError)
		{
			// An item that is not in any group is invalid; this is the base rule that every
			// override builds on.
			if (Owner == null)
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(Messages.ElementNotInConditionGroups, this);

				return false;
			}

			return true;
		}

		internal bool Validate(MacroContext formulaContext, bool throwOnError)
		{
			return IsValid(formulaContext, throwOnError);
		}

		/// <summary>
		/// Изменяет значения элемента параметров условия поиска в соответствии со значением элемента XML
		/// </summary>
		/// <param name="reader">XmlReader, из которого будет производиться чтение</param>
		protected virtual void ReadXml(XmlReader reader)
		{
			// Values other than Or, And and Else leave the operator unchanged, so a missing
			// attribute keeps the constructor's default.
			string logicalOperator = reader.GetAttribute("LogicalOperator");

			if (logicalOperator == Model.Search.LogicalOperator.Or.EnumToString())
				LogicalOperator = Model.Search.LogicalOperator.Or;
			if (logicalOperator == Model.Search.LogicalOperator.And.EnumToString())
				LogicalOperator = Model.Search.LogicalOperator.And;
			if (logicalOperator == Model.Search.LogicalOperator.Else.EnumToString())
				LogicalOperator = Model.Search.LogicalOperator.Else;

			// Any value other than DigitalStructure, including a missing attribute, loads as
			// Default.
			ItemType = reader.GetAttribute("ItemType") == TermGroupItemType.DigitalStructure.EnumToString() ? TermGroupItemType.DigitalStructure : TermGroupItemType.Default;
			Not = reader.GetBoolAttribute("Not");
		}

		/// <summary>
		/// Записывает в XmlWriter значения полей элемента параметров условия поиска
		/// </summary>
		/// <param name="writer">XmlWriter, в который производится запись</param>
		protected virtual void WriteXml(XmlWriter writer)
		{
			// And is never written, because it is the default; reading a missing attribute
			// restores it only if the item still holds And.
			if (LogicalOperator == LogicalOperator.Or)
				writer.WriteAttributeString("LogicalOperator", LogicalOperator.Or.EnumToString());

			if (LogicalOperator == LogicalOperator.Else)
				writer.WriteAttributeString("LogicalOperator", LogicalOperator.Else.EnumToString());

			if (ItemType == TermGroupItemType.DigitalStructure)
				writer.WriteAttributeString("ItemType", TermGroupItemType.DigitalStructure.EnumToString());

			writer.WriteStructAttribute("Not", Not, false);
		}

		/// <summary>
		/// A null offset gives inline text like " And "; a non-null offset puts the operator on its
		/// own indented line.
		/// </summary>
		internal virtual void AppendLogicalOperator(StringBuilder builder, string offset)
		{
			if (offset == null)
			{
				builder.Append(' ').Append(LogicalOperator.GetName()).Append(' ');
			}
			else
			{
				builder.AppendLine().Append(offset).AppendLine(LogicalOperator.GetName());
			}
		}

		/// <summary>
		/// Определяет, является ли элемент группы параметров условия поиска владельцем данного правила поиска
		/// </summary>
		/// <param name="searchRule">Правило поиска</param>
		/// <param name="recursive">Рекурсвиная проверка для групп параметров условия поиска</param>
		/// <returns>Является ли владельцем</returns>
		public bool IsOwnerOfSearchRule(SearchRule searchRule, bool recursive = false)
		{
			// Recursion walks only TermGroup items, and it stops at the first nested owner it
			// finds.
			if (ReferenceEquals(this, searchRule.Owner))
				return true;

			if (recursive && this is TermGroup group)
			{
				foreach (TermGroupItem item in group)
				{
					if (item.IsOwnerOfSearchRule(searchRule, recursive))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A null condition clones unconditionally; only an explicit false skips the item and
		/// returns null.
		/// </summary>
		internal virtual TermGroupItem Clone(TermGroup owner, Func<TermGroupItem, bool> condition)
		{
			if (condition?.Invoke(this) == false)
				return null;

			return Clone(owner);
		}

		/// <summary>
		/// Клонирует элемент
		/// </summary>
		/// <returns>Копия элемента параметров условия поиска</returns>
		public TermGroupItem Clone() => Clone(null);

		object ICloneable.Clone() => Clone();
		#endregion
	}

	/// <summary>
	/// Исключение, сгенерированное при обнаружении некорректного элемента параметров условия поиска
	/// </summary>
	[Serializable]
	public class TermGroupItemNotValidException : ModelException
	{
		/// <summary>
		/// Создает новый экземпляр класса SelroLia.DOCs.Model.Search.TermGroupItemNotValidException с указанием некорректного фильтра.
		/// </summary>
		/// <param name="message">Сообщение об ошибке, в котором указывается причина возникновения исключения</param>
		/// <param name="item">Некорректный фильтр</param>
		public TermGroupItemNotValidException(string message, TermGroupItem item)
			: base(message)
		{
			Item = item;
		}

		/// <summary>
		/// Создает новый экземпляр класса TermGroupItemNotValidException с указанием некорректного фильтра и исключения, которое явилось причиной.
		/// </summary>
		/// <param name="message">Сообщение об ошибке, в котором указывается причина возникновения исключения</param>
		/// <param name="item">Некорректный фильтр</param>
		/// <param name="innerException">Ссылка на исключение, которое явилось причиной возникновения исключения. Если параметр innerException не имеет значения NULL, текущее исключение возникло в блоке catch, обрабатывающем данное исключение</param>
		public TermGroupItemNotValidException(string message, TermGroupItem item, Exception innerException)
			: base(message, innerException)
		{
			Item = item;
		}

		/// <summary>
		/// Фильтр, из-за которого возникла ошибка
		/// </summary>
		public TermGroupItem Item { get; }
	}
}
