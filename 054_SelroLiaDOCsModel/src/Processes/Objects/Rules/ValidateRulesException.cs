using System;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	/// <summary>
	/// Ошибки процедуры
	/// </summary>
	public class ValidateRulesException : InvalidOperationException
	{
		/// <summary>
		/// Конструктор с параметрами
		/// </summary>
		/// <param name="message">Сообщение</param>
		public ValidateRulesException(String message)
			: base(message)
		{
		}
	}
}
