using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Macros
{
	/// <summary>
	/// Предоставляет методы для работы с исходным кодом макросов класса <see cref="DOCs.Model.Classes.Class">Class</see>:<br/>
	/// <see cref="Macros.CodeMacro">CodeMacro</see> и <see cref="Macros.FlowchartMacro">FlowchartMacro</see>.
	/// </summary>
	public static class CodeManager
	{
		/// <summary>
		/// Возвращает признак того, что переданный исходный код является макросом указанного типа.
		/// </summary>
		/// <param name="code">Исходный код макроса.</param>
		public static Boolean IsFlowchartCode(String code)
		{
			return IsXml(code);
		}

		/// <summary>
		/// Возвращает признак того, что переданный исходный код является XML документом.
		/// </summary>
		/// <param name="value">Исходный код.</param>
		public static Boolean IsXml(String value)
		{
			// This is only a cheap shape check: the value must start with '<' and end with '>',
			// with a length of at least 2. The content is not parsed.
			return value != null && value.Length >= 2 && value[0] == '<' && value[value.Length - 1] == '>';
		}
	}
}
