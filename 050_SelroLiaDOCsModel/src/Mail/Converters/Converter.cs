/*
 * Base for mail body converters, using XAML as the common form: a body is turned into XAML by the
 * source converter's ToXaml, then into the target format by the target converter's FromXaml. The
 * request-level Convert turns any exception into a failed ConvertResponse carrying it.
 */
using System;

using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Mail.Converters
{
	public abstract class Converter
	{
		public ConvertResponse Convert(ConvertRequest request)
		{
			return Convert(request, null);
		}

		public virtual ConvertResponse Convert(ConvertRequest request, object context)
		{
			try
			{
				// Same source and target format returns the body untouched; an empty or null body
				// gives the target format's empty document without converting.
				if (request.BodyType == request.ToMailBodyType) return new ConvertResponse(request.Body, request.ToMailBodyType);
				if (string.IsNullOrEmpty(request.Body)) return new ConvertResponse(MailBodyTypeConverter.Conveter(request.ToMailBodyType).GetEmpty(), request.ToMailBodyType);
				return new ConvertResponse(Convert(request.Body, request.ToMailBodyType), request.ToMailBodyType);
			}
			catch (Exception exception)
			{
				return new ConvertResponse(exception);
			}
		}

		public virtual string Convert(string body, MailBodyType to)
		{
			try
			{
				return MailBodyTypeConverter.Conveter(to).FromXaml(ToXaml(body));
			}
			catch (InvalidOperationException invalidOperationException) when (invalidOperationException.Message.IndexOf("STA", StringComparison.CurrentCulture) >= 0)
			{
				throw;
			}
			catch 
			{
				return MailBodyTypeConverter.Conveter(to).GetEmpty();
			}
		}

		protected abstract string ToXaml(string body);

		protected abstract string FromXaml(string xamlBody);

		public abstract string GetEmpty();
	}
}
