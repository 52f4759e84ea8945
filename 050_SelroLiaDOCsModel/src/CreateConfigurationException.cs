namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о невозможности создания конфигурации.
	/// </summary>
	[Serializable]
	public class CreateConfigurationException : ServerErrorException
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public CreateConfigurationException()
			: base(Messages.CreateConfigurationDeniedError, Common.FaultType.CreateConfigurationDeniedError)
		{
		}
	}
}
