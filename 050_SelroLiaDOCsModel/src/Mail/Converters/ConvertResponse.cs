/*
 * Holds a conversion result: success with a body and format, failure carrying an exception, or the
 * shared Failed instance.
 */
using System;

namespace SelroLia.DOCs.Model.Mail.Converters
{
	public class ConvertResponse
	{
		public ConvertResponse(bool isSuccessed)
		{
			IsSuccessed = isSuccessed;
		}

		public ConvertResponse(Exception exception)
		{
			ConvertException = exception ?? throw new ArgumentNullException("exception");
			IsSuccessed = false;
		}

		public ConvertResponse(string body, MailBodyType bodyType) : this(true)
		{
			// A null body is stored as an empty string, so Body is never null on this success
			// path.
			Body = body ?? string.Empty;
			BodyType = bodyType;
		}

		public bool IsSuccessed { get; private set; }

		public string Body { get; private set; }

		public MailBodyType BodyType { get; private set; }

		public Exception ConvertException { get; }

		private static ConvertResponse _failed;

		public static ConvertResponse Failed
		{
			get
			{
				// Created on first use, then the same instance is returned on every read.
				if (_failed == null)
					_failed = new ConvertResponse(false);

				return _failed;
			}
		}
	}
}
