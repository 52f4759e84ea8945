using System.ServiceModel.Channels;
using SelroLia.DOCs.WCFExtensions.Bindings;

namespace SelroLia.DOCs.WCFExtensions
{
	/// <summary>
	///     Реализует фабрику кодировщиков, которые обеспечивают кодировку и декодировку SOAP-сообщений,
	///     сжатие и расжатие сообщений, а также вычисление статистики запроса
	/// </summary>
	public class DOCsMessageEncoderFactory : MessageEncoderFactory
	{
		/// <summary>
		///     Возвращает кодировщик, созданный фабрикой.
		/// </summary>
		/// <returns>Созданный кодировщик.</returns>
		public override MessageEncoder Encoder => _encoder;
		/// <summary>Содержит производительность передачи созданного кодировщика.</summary>
		/// <returns>Производительность передачи созданного кодировщика.</returns>
		public override MessageVersion MessageVersion => _factory.MessageVersion;

		/// <summary>
		///     Создает экземпляр сеанса для кодировщиков.
		/// </summary>
		/// <returns>Экземпляр кодировщика.</returns>
		/// <exception cref="T:System.ServiceModel.ProtocolException">
		///     На уровне привязки требуется определить кодировщик сеанса.
		/// </exception>
		public override MessageEncoder CreateSessionEncoder()
		{
			// Each session encoder wraps a new inner session encoder but shares the binding, so
			// traffic counts and compression settings are common.
			return new DOCsMessageEncoder(_encoder.Binding, _factory.CreateSessionEncoder());
		}

		/// <summary>
		///     Инициализирует новый экземпляр класса <see cref="DOCsMessageEncoderFactory" />.
		/// </summary>
		/// <param name="binding">
		///     Привязки, использующая данный объект выполняющий кодировку и декодировку SOAP-сообщений,
		///     сжатие и распаковку сообщений, а также вычисление статистики по запросу.
		/// </param>
		/// <param name="factory">Фабрика кодировщиков, которая обертывается фабрикой кодировщиков.</param>
		public DOCsMessageEncoderFactory(IDOCsBinding binding, MessageEncoderFactory factory)
		{
			_factory = factory;
			// The non-session encoder is created once and reused for every Encoder request.
			_encoder = new DOCsMessageEncoder(binding, _factory.Encoder);
		}
		private readonly DOCsMessageEncoder _encoder;
		private readonly MessageEncoderFactory _factory;
	}
}
