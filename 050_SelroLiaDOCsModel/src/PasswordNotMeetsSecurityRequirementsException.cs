namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;

	/// <summary>
	/// Исключение, сообщающее о том, что пароль не соответствует требованиям безопасности.
	/// </summary>
	[Serializable]
	public class PasswordNotMeetsSecurityRequirementsException : ServerErrorException
	{
		/// <summary>
		/// The message comes straight from the caller, not from localized resources.
		/// </summary>
		internal PasswordNotMeetsSecurityRequirementsException(string message)
			: base(message, Common.FaultType.PasswordNotMeetsSecurityRequirements)
		{
		}
	}
}
