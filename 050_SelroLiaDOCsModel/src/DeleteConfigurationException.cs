namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о невозможности удаления конфигурации.
	/// </summary>
	[Serializable]
	public class DeleteConfigurationException : ServerErrorException
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public DeleteConfigurationException()
			: base(Messages.DeleteConfigurationDeniedError, Common.FaultType.DeleteConfigurationDeniedError)
		{
		}
	}
}
