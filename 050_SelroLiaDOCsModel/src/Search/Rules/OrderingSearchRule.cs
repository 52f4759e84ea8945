using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Search.Rules;
using SelroLia.DOCs.Resources.Strings;
using DataServerSearchRule = SelroLia.DOCs.Data.Search.Rules.SearchRule;

namespace SelroLia.DOCs.Model.Search.Rules
{
	/// <summary>
	/// Правило поиска, устанавливающее порядок сортировки результатов при поиске
	/// </summary>
	public sealed class OrderingSearchRule : SearchRule
	{
		#region Свойства

		/// <summary>
		/// Сортировка по убыванию
		/// </summary>
		public bool Descending { get; set; }

		#endregion

		#region Методы

		internal override DataServerSearchRule ToServerSearchRule()
		{
			var serverSearchRule = new SelroLia.DOCs.Data.Search.Rules.OrderingSearchRule
			{
				Value = ToServerValue(),
				Descending = Descending
			};

			return serverSearchRule;
		}

		internal override void ReadXml(XmlReader reader)
		{
			// Descending is read before the base call, because the base ReadXml advances the
			// reader past the element.
			Descending = reader.GetBoolAttribute("Descending");

			base.ReadXml(reader);
		}

		internal override void WriteXml(XmlWriter writer)
		{
			// Descending is written only when true, so a missing attribute reads back as
			// ascending.
			base.WriteXml(writer);

			writer.WriteStructAttribute("Descending", Descending, false);
		}

		/// <summary>
		/// The constructor argument and the initializer both set Descending; the result is the same
		/// either way.
		/// </summary>
		public override object Clone()
		{
			var clone = new OrderingSearchRule(Descending)
			{
				Descending = Descending,
				Value = Value,
				Owner = Owner
			};

			return clone;
		}

		public override string ToString()
		{
			return $"[{(Descending ? Texts.SortDescending : Texts.SortAscending)} {Texts.TillText} {{{base.ToString()}}}]";
		}

		/// <summary>
		/// Создает новый экземпляр класса SelroLia.DOCs.Model.Search.Rules.OrderingSearchRule.
		/// </summary>
		public OrderingSearchRule()
			: base()
		{
		}

		/// <summary>
		/// Создает новый экземпляр класса SelroLia.DOCs.Model.Search.Rules.OrderingSearchRule с указанием порядка сортировки.
		/// </summary>
		/// <param name="descending">Признак того, что сортировка по убыванию</param>
		public OrderingSearchRule(bool descending = false)
			: base()
		{
			Descending = descending;
		}
		#endregion
	}
}
