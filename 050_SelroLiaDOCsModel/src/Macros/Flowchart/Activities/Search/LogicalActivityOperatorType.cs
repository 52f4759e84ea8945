/*
 * Logical operators that join flowchart search conditions. Both are labelled And or Or in English,
 * with Russian labels as well.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Search
{
	public enum LogicalActivityOperatorType
	{
		[CodeDefaultInfoAttribute(Language.EN, @"And", Language.RU, @"И")]
		AndAlso,

		[CodeDefaultInfoAttribute(Language.EN, @"Or", Language.RU, @"Или")]
		OrElse
	}
}
