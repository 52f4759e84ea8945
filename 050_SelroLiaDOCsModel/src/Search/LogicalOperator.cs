using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Common.Serializers;
using SelroLia.DOCs.Common.Serializers.Xml;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
    /// <summary>
    /// Логический оператор
    /// </summary>
	public enum LogicalOperator : int
    {
        /// <summary>
        /// Конъюнкция. Логическое «И».
        /// </summary>
        And,

        /// <summary>
        /// Дизьюнкция. Логическое «ИЛИ»
	    /// </summary>
	    Or,

	    /// <summary>
	    /// Else is 2 and has no summary.
	    /// </summary>
	    Else
    }
}
