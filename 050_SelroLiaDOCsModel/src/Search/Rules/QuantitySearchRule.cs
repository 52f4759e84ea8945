/*
 * A search rule that limits how many results a search returns, holding a number in Value instead
 * of a reference path. The server rule gets the number as a plain value operand. The XML form
 * keeps the number and the rule's order in the filter. Writing needs an owner, since GetFilter
 * throws without one.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Search.Rules;
using SelroLia.DOCs.Resources.Strings;
using DataServerSearchRule = SelroLia.DOCs.Data.Search.Rules.SearchRule;

namespace SelroLia.DOCs.Model.Search.Rules
{
	/// <summary>
	/// Правило поиска, ограничивающее количество выводимых результатов при поиске
	/// </summary>
	public sealed class QuantitySearchRule : SearchRule
	{
		#region Методы

		internal override DataServerSearchRule ToServerSearchRule()
		{
			var serverSearchRule = new SelroLia.DOCs.Data.Search.Rules.QuantitySearchRule
			{
				Value = ToServerValue()
			};

			return serverSearchRule;
		}

		protected override Operand ToServerValue()
		{
			// Unlike the base, which builds a search field from a ReferencePath, the raw number is
			// sent.
			return ValueOperand.Create(Value);
		}

		internal override void ReadXml(XmlReader reader)
		{
			// A missing attribute reads as 0. The base ReadXml is bypassed because it would parse
			// Value as a path.
			Value = reader.GetIntAttribute("Value", 0);
			reader.Read();
		}

		internal override void WriteXml(XmlWriter writer)
		{
			// Convert.ToInt32 throws if Value is not convertible to an integer.
			writer.WriteStructAttribute("Value", Convert.ToInt32(Value), 0, false);
			writer.WriteStructAttribute(OrderText, GetFilter().GetOrderOfSearchRule(this), 0, false);
		}

		public override object Clone()
		{
			var clone = new QuantitySearchRule
			{
				Value = Value,
				Owner = Owner
			};

			return clone;
		}

		public override string ToString() => $"[{Texts.CountText} = {base.ToString()}]";

		/// <summary>
		/// Создает новый экземпляр класса SelroLia.DOCs.Model.Search.Rules.QuantitySearchRule.
		/// </summary>
		public QuantitySearchRule()
			: base()
		{
			// A new rule limits results to one until Value is changed.
			Value = 1;
		}
		#endregion
	}
}
