/*
 * Base for server fault exceptions: each constructor turns the FaultType into a code of "#" plus
 * its numeric value padded to three digits, optionally followed by a dot and a sub-code, and
 * passes it to ModelException.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Diagnostics
{
	[Serializable]
	public class ServerErrorException : ModelException
	{
		#region Конструкторы

		internal ServerErrorException( string message,FaultType type ) : this( message,type, ( Exception ) null ) { }
		internal ServerErrorException( string message,FaultType type,Exception innerException ) : base( message,$"#{ ( int ) type:000}", innerException ) { }
		/// <summary>
		/// For a type whose value is 5 and sub-code "12", the code is "#005.12".
		/// </summary>
		internal ServerErrorException( string message,FaultType type,string subCode,Exception innerException ) : base( message,$"#{ ( int ) type:000}.{subCode}",innerException ) { }

		protected ServerErrorException( SerializationInfo info,StreamingContext context ) : base( info,context ) { }

		#endregion
	}
}
