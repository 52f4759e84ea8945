namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о том, что значение параметра не было сохранено.
	/// </summary>
	[Serializable]
	public class ParameterNotSavedException : ServerErrorException
	{
		/// <summary>
		/// Has no extra state, so base serialization is enough.
		/// </summary>
		internal ParameterNotSavedException()
			: base(Messages.ParameterNotSavedExceptionMessage, Common.FaultType.ParameterNotSaved)
		{
		}
	}
}
