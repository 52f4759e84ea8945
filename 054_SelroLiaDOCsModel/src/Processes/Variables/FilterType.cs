using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Search.Processes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	/// <summary>
	/// Объект, позволяющий хранить фильтр документов
	/// </summary>
	[System.Serializable]
	public class FilterType
	{
		/// <summary>
		/// Фильтр
		/// </summary>
		public ProcessFilter Filter { get; set; }

		/// <summary>
		/// Выражение
		/// </summary>
		public string Expression { get; set; }

		/// <summary>
		/// Возвращает строковое представление объекта типа FilterType
		/// </summary>
		/// <returns>Строковое представление объекта типа FilterType</returns>
		public override string ToString()
		{
			bool haveFilter = this.Filter != null;
			bool haveExpression = !string.IsNullOrEmpty(this.Expression);

			// A filter combined with a formula is shown by one combined label rather than by the
			// filter's own text.
			if (haveFilter && haveExpression)
			{
				return Texts.ConditionWithFormulaText;
			}

			if (haveExpression)
			{
				return Texts.Formula;
			}

			if (haveFilter)
			{
				return this.Filter.ToString();
			}

			// Having neither a filter nor a non-empty expression yields an empty label.
			return string.Empty;
		}
	}
}
