/*
 * Maps SSL mode values one-to-one between the model enum and the server data enum, in both
 * directions. Any value other than None, Implicit or Explicit throws NotImplementedException
 * naming that value, instead of being passed through.
 */
using System;

namespace SelroLia.DOCs.Model.Mail
{
    public static class SSLModeExtensions
    {
		public static Data.Mail.SSLMode ToServer(this SSLMode apiValue)
		{
			switch (apiValue)
			{
				case SSLMode.None:		return Data.Mail.SSLMode.None;
				case SSLMode.Implicit:	return Data.Mail.SSLMode.Implicit;
				case SSLMode.Explicit:	return Data.Mail.SSLMode.Explicit;
				default:				throw new NotImplementedException($"{apiValue} cannot be converted to server SSLMode");
			}
		}

		public static SSLMode ToModel(this Data.Mail.SSLMode serverValue)
		{
			switch (serverValue)
			{
				case Data.Mail.SSLMode.None:		return SSLMode.None;
				case Data.Mail.SSLMode.Implicit:	return SSLMode.Implicit;
				case Data.Mail.SSLMode.Explicit:	return SSLMode.Explicit;
				default:							throw new NotImplementedException($"{serverValue} cannot be converted to model SSLMode");
			}
		}
	}
}
