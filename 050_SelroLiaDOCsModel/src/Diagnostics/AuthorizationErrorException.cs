/*
 * Reports that the server rejected the user name or password. It passes a resource message and
 * FaultType.WrongLogin to ServerErrorException, and its details also come from resources.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
	/// <summary>
	/// Указывает, что сервер не принял имя пользователя или пароль.
	/// </summary>
	[Serializable]
	public class AuthorizationErrorException : ServerErrorException
	{
		/// <summary>
		/// Internal, so only code in this assembly raises it.
		/// </summary>
		internal AuthorizationErrorException()
			: base(Messages.AuthorizationErrorExceptionMessage, FaultType.WrongLogin)
		{
		}

		protected AuthorizationErrorException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Returns the same resource text every time, whatever the server sent.
		/// </summary>
		public override string ErrorDetails => Messages.AuthorizationErrorExceptionDetails;
	}
}
