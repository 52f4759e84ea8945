/*
 * Carries an integer code and optional text for export failures, and builds the message from them
 * instead of from the base exception.
 */
namespace SelroLia.DOCs.DatabaseObjects.Export
{
	using System;

	internal class ExportException : Exception
	{
		public ExportException()
		{
		}

		public ExportException(int code)
		{
			Code = code;
		}

		public ExportException(int code, string info)
		{
			Code = code;
			Information = info;
		}

		public int Code { get; private set; }

		public string Information { get; private set; }

		public override string Message
		{
			get
			{
				// Code 1 reports a deactivated reference. Any other code, including 0 from the
				// parameterless constructor, gives the generic text with Information on a new
				// line. For example, code 2 with "x" gives "Export internal error.\r\nx".
				if (Code == 1)
					return String.Format("Can not export deactivated reference.\r\nReference: {0}", Information);

				string msg = "Export internal error.";
				if (!String.IsNullOrEmpty(Information))
				{
					msg += "\r\n";
					msg += Information;
				}
				return msg;
			}
		}
	}
}
