/*
 * Reconstructs a server-side internal error as an exception with fault type InternalServerError,
 * turning the messages and stack traces carried in InternalErrorData into a chain of inner
 * exceptions. The data arrives either directly or inside a ServiceDetailException, and the chain
 * becomes the InnerException passed to the base constructor. ErrorDetails then walks that chain
 * and joins every message, so a caller sees the whole server-side cause in one string.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Diagnostics
{
	[Serializable]
	public class InternalServerErrorException : ServerErrorException
	{
		#region Вложенные классы

		[Serializable]
		private class InternalServerErrorInnerException : Exception
		{
			private readonly string _stackTrace;

			#region Конструкторы

			public InternalServerErrorInnerException( string message,string stackTrace,Exception innerException ) : base( message,innerException )
			{
				_stackTrace = stackTrace;
			}

			protected InternalServerErrorInnerException( SerializationInfo info,StreamingContext context ) : base( info,context )
			{
				// The "_stackTrace" key must match the one written in GetObjectData, or
				// deserialization loses the trace.
				_stackTrace = info.GetString( "_stackTrace" );
			}

			#endregion

			#region Переопределенные методы

			public override void GetObjectData( SerializationInfo info,StreamingContext context )
			{
				base.GetObjectData( info,context );
				info.AddValue( "_stackTrace",_stackTrace );
			}

			#endregion

			#region Свойства

			/// <summary>
			/// These exceptions are built, not thrown, so the base trace would be empty; returning
			/// the stored text shows the server's trace instead.
			/// </summary>
			public override string StackTrace => _stackTrace;

			#endregion
		}
		#endregion

		#region Конструкторы

		internal InternalServerErrorException( string code,ServiceDetailException innerException ) : this( Messages.InternalServerErrorExceptionMessage,code,innerException ) { }

		internal InternalServerErrorException( string message,string code,ServiceDetailException innerException ) : base( message,FaultType.InternalServerError,code,GetInnerException( innerException ) ) { }

		internal InternalServerErrorException( string code,InternalErrorData errorData ) : base( Messages.InternalServerErrorExceptionMessage,FaultType.InternalServerError,code,GetInnerException( errorData ) ) { }

		protected InternalServerErrorException( SerializationInfo info,StreamingContext context ) : base( info,context ) { }

		#endregion

		#region Вспомогательные методы

		private static Exception GetInnerException( ServiceDetailException e )
		{
			// A null exception or an Error of any other type gives a null inner exception rather
			// than failing.
			if( e?.Error is not InternalErrorData internalErrorData )
				return null;
			
			var innerException = GetInnerException( internalErrorData );
			
			return innerException;
		}
		
		private static Exception GetInnerException( InternalErrorData errorData )
		{
			Exception innerException = null;

			// Building from the last index backwards makes Messages[0] the outermost: for Messages
			// [A, B], A wraps B, which has no inner. StackTraces needs an entry at each index of
			// Messages; empty Messages yields null.
			for( int i = errorData.Messages.Count - 1; i >= 0; i-- )
				innerException = new InternalServerErrorInnerException( errorData.Messages[ i ],errorData.StackTraces[ i ],innerException );

			return innerException;
		}

		#endregion

		#region Свойства

		public override string ErrorDetails
		{
			get
			{
				var sb = new StringBuilder();

				var ex = InnerException;

				// For the chain A wrapping B, the result is "A", a blank line, then "B", each line
				// ending with a newline.
				while( ex != null )
				{
					sb.AppendLine( ex.Message );
					ex = ex.InnerException;

					if( ex != null )
						sb.AppendLine();
				}

				return sb.ToString();
			}
		}
		
		#endregion
	}
}
