/*
 * Exception thrown when a file token's signature check fails.
 */
using System;
namespace SelroLia.DOCs.AuthenticationService.Contract
{
	[Serializable]
	public class AuthenticationException : Exception
	{
		public AuthenticationException(string message) : base(message)
		{
		}
	}
}
