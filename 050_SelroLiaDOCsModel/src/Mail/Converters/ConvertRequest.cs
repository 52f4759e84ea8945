/*
 * Carries a mail body, its current format and the target format, and runs a conversion through the
 * converter that MailBodyTypeConverter.Conveter returns for the source format; Execute yields
 * ConvertResponse.Failed when no converter exists or the converter returns null.
 */
namespace SelroLia.DOCs.Model.Mail.Converters
{
	public sealed class ConvertRequest
	{
		public ConvertRequest(string body, MailBodyType bodyType, MailBodyType to)
		{
			Body = body;
			BodyType = bodyType;

			ToMailBodyType = to;
		}

		public string Body { get; private set; }

		public MailBodyType BodyType { get; private set; }

		public MailBodyType ToMailBodyType { get; private set; }

		private bool _isConverterNull;
		private Converter _converter;

		private Converter Converter
		{
			get
			{
				// The lookup runs once; a null result is remembered in _isConverterNull so later
				// reads skip the search.
				if (!_isConverterNull && _converter == null)
				{
					_converter = GetConverter();
					_isConverterNull = _converter == null;
				}

				return _converter;
			}
		}

		public Converter GetConverter()
		{
			return MailBodyTypeConverter.Conveter(BodyType);
		}

		public ConvertResponse Execute()
		{
			return Execute(null);
		}

		public ConvertResponse Execute(object context)
		{
			return Converter != null ? Converter.Convert(this, context) ?? ConvertResponse.Failed : ConvertResponse.Failed;
		}
	}
}
