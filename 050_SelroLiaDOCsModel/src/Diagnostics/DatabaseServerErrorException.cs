/*
 * Exception for database server errors. It is built either around an RPC service detail with a
 * standard message, or from a message and the SQL query text. The query is carried through
 * serialization and reported as error details.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Resources;
using SelroLia.DOCs.RPC.Exceptions;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
	[Serializable]
	public class DatabaseServerErrorException : InternalServerErrorException
	{
		internal DatabaseServerErrorException(string code, ServiceDetailException innerException)
			: base(Strings.Messages.DatabaseServerErrorExceptionException, code, innerException)
		{
		}

		internal DatabaseServerErrorException(string code, string message, string query)
			: base(message, code, null)
		{
			Query = query;
		}

		protected DatabaseServerErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The key must match the one written in GetObjectData.
			Query = info.GetString("Query");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Query", Query);
		}

		public string Query { get; }

		public override string ErrorDetails
		{
			get
			{
				// Without a query the base details are used; with one they are replaced by the
				// labelled SQL text.
				if (!string.IsNullOrEmpty(Query))
				{
					return "SQL:" + Environment.NewLine + Query;
				}

				return base.ErrorDetails;
			}
		}
	}
}
