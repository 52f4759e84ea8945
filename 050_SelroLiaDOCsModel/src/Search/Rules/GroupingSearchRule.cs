/*
 * A search rule that makes the server group results by a reference path. ToServerSearchRule wraps
 * the base path operand, built from Value as a ReferencePath, in the data-layer grouping rule. XML
 * reading and writing use only the base form: a Value path attribute plus the rule's order in its
 * filter. Clone gives a new rule that shares Value and Owner with the source.
 */
using System.Xml;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Search.Rules;
using SelroLia.DOCs.Resources.Strings;
using DataServerSearchRule = SelroLia.DOCs.Data.Search.Rules.SearchRule;

namespace SelroLia.DOCs.Model.Search.Rules
{
	/// <summary>
	/// Правило поиска, устанавливающее при поиске группировку
	/// </summary>
	public sealed class GroupingSearchRule : SearchRule
	{
		#region Методы

		internal override DataServerSearchRule ToServerSearchRule()
		{
			var serverSearchRule = new SelroLia.DOCs.Data.Search.Rules.GroupingSearchRule()
			{
				Value = ToServerValue()
			};

			return serverSearchRule;
		}

		internal override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
		}

		internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
		}

		public override object Clone()
		{
			var clone = new GroupingSearchRule
			{
				Value = Value,
				Owner = Owner
			};

			return clone;
		}

		public override string ToString() => $"[{Texts.GroupingText} {Texts.TillText} {{{base.ToString()}}}]";

		/// <summary>
		/// Создает новый экземпляр класса SelroLia.DOCs.Model.Search.Rules.GroupingSearchRule.
		/// </summary>
		public GroupingSearchRule()
			: base()
		{
		}
		#endregion
	}
}
