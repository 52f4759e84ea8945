namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о невозможности изменения конфигурации.
	/// </summary>
	[Serializable]
	public class ChangeConfigurationException : ServerErrorException
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public ChangeConfigurationException()
			: base(Messages.ChangeConfigurationDeniedError, Common.FaultType.ChangeConfigurationDeniedError)
		{
		}
	}
}
