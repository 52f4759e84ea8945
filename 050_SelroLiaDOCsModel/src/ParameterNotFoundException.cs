namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее об отсутствии переданного в параметры запрооса параметра конфигурации.
	/// </summary>
	[Serializable]
	public class ParameterNotFoundException : ServerErrorException
	{
		/// <summary>
		/// Has no extra state, so base serialization is enough.
		/// </summary>
		internal ParameterNotFoundException()
			: base(Messages.ParameterNotFoundExceptionMessage, Common.FaultType.ParameterNotFound)
		{
		}
	}
}
