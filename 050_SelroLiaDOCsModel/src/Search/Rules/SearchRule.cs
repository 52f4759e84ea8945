using System;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Search.Rules;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using DataServerSearchRule = SelroLia.DOCs.Data.Search.Rules.SearchRule;

namespace SelroLia.DOCs.Model.Search.Rules
{
	/// <summary>
	/// Базовое правило поиска
	/// </summary>
	public abstract class SearchRule : ICloneable
	{
		#region Константы

		/// <summary>
		/// Строковый эквивалент для атрибута очередности выполнения правила в фильтре
		/// </summary>
		protected const string OrderText = "Order";

		#endregion

		#region Методы

		internal abstract DataServerSearchRule ToServerSearchRule();

		#endregion

		#region Методы

		/// <summary>
		/// Возвращает операнд элементов он клиента для сервера
		/// </summary>
		/// <returns>Операнд</returns>
		protected virtual Operand ToServerValue()
		{
			// Throws InvalidCastException when Value is not a ReferencePath; subclasses that store
			// something else must override this.
			return ((ReferencePath)Value).CreateSearchField();
		}

		/// <summary>
		/// Получение фильтра, к которому приндлежит правило поиска
		/// </summary>
		/// <returns>Фильтр</returns>
		protected Filter GetFilter()
		{
			// The filter is found through the owner: either the owner is itself a group, or it is
			// the owner's group; a detached rule throws.
			if (Owner == null)
				throw new InvalidOperationException(Messages.SearchRuleFilterInOwnerIsNullError);

			var group = Owner as TermGroup ?? Owner.Owner;

			if (group == null)
				throw new InvalidOperationException(Messages.SearchRuleFilterInOwnerIsNullError);

			return group.Filter;
		}

		/// <summary>
		/// Читает значения правила поиска из xml
		/// </summary>
		/// <param name="reader">XmlReader, из которого будет производиться чтение</param>
		internal virtual void ReadXml(XmlReader reader)
		{
			// Needs an owned rule whose filter has a master group, because the path is parsed
			// against that group.
			ParameterGroup parameterGroup = GetFilter().MasterGroup;

			string value = reader.GetAttribute("Value");

			if (parameterGroup == null || string.IsNullOrEmpty(value))
				throw new InvalidOperationException("Value");

			// An unparsable path is rejected the same way as a missing value.
			if (!ReferencePath.TryParse(value, parameterGroup, out ReferencePath referencePath))
				throw new InvalidOperationException("Value");
			Value = referencePath;

			// Moves the reader past the rule element so the caller can go on with the next node.
			reader.Read();
		}

		/// <summary>
		/// Записывает в XmlWriter значения полей правила поиска
		/// </summary>
		/// <param name="writer">XmlWriter, в который производится запись</param>
		internal virtual void WriteXml(XmlWriter writer)
		{
			var referencePath = Value as ReferencePath;

			if (referencePath == null)
				throw new InvalidOperationException(Value?.GetType().Name);

			// Order is this rule's position within the filter; 0 is not written.
			writer.WriteAttributeString("Value", referencePath.Serialize(GetFilter().SerializationMode, false));
			writer.WriteStructAttribute(OrderText, GetFilter().GetOrderOfSearchRule(this), 0, false);
		}

		/// <summary>
		/// Клонирует правило поиска
		/// </summary>
		/// <returns>Правило поиска</returns>
		public virtual object Clone()
		{
			// The base class returns null; every concrete rule must override this to produce a
			// real copy.
			return null;
		}
		#endregion
		
		#region Свойства

		/// <summary>
		/// SelroLia.DOCs.Model.Search.TermGroupItem, в котором содержится правило поиска
		/// </summary>
		public TermGroupItem Owner { get; internal set; }

		/// <summary>
		/// Значение правила поиска
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Throws NullReferenceException when no Value has been set.
		/// </summary>
		public override string ToString() => Value.ToString();

		#endregion

		#region Сериализация

		internal static int GetOrderFromXml(XmlReader reader)
		{
			return reader.GetIntAttribute(OrderText, 0);
		}

		#endregion
	}
}
