/*
 * A serializable ServerErrorException subtype whose constructor only forwards a message and
 * FaultType to its base.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;

namespace SelroLia.DOCs.Model.Access
{
	[Serializable]
	public class AccessDeniedException : ServerErrorException
	{
		/// <summary>
		/// Internal, so only code within this assembly can construct it.
		/// </summary>
		internal AccessDeniedException( string message, FaultType error )
			: base( message, error )
		{
		}
	}
}
