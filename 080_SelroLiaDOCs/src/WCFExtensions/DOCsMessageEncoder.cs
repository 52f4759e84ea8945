using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel.Channels;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.WCFExtensions.Bindings;

namespace SelroLia.DOCs.WCFExtensions
{
	/// <summary>
	///     Обеспечивает кодировку и декодировку SOAP-сообщений, сжатие и расжатия сообщений,
	///     а также вычисление статистики по запросу посредством определения кодировера для использования.
	/// </summary>
	public class DOCsMessageEncoder : MessageEncoder
	{
		/// <summary>
		///     Привязки, использующая данный объект выполняющий кодировку и декодировку SOAP-сообщений,
		///     сжатие и распаковку сообщений, а также вычисление статистики по запросу.
		/// </summary>
		public IDOCsBinding Binding { get; }
		/// <summary>
		///     Возвращает тип MIME (Multipurpose Internet Mail Extensions) на основе закодированных сообщений.
		/// </summary>
		/// <returns>Тип записывается с помощью расширений.</returns>
		public override string ContentType => _encoder.ContentType;
		/// <summary>
		///     Возвращает тип носителя, который ассоциируется с кодировщиком.
		/// </summary>
		/// <returns>
		///     Тип носителя с указанием типа MIME ассоциированного с сообщением.
		/// </returns>
		public override string MediaType => _encoder.MediaType;
		/// <summary>Описывает версии SOAP, которые поддерживает кодировщик сообщений.</summary>
		/// <returns>Версия сообщения, которую поддерживает кодировщик сообщений.</returns>
		/// <exception cref="T:System.ServiceModel.ProtocolException">
		///     На уровне привязки требуется определить версию сообщения.
		/// </exception>
		public override MessageVersion MessageVersion => _encoder.MessageVersion;

		/// <summary>
		///     Декодирует буфер сообщения в сообщение.
		/// </summary>
		/// <param name="buffer">
		///     Содержащий буфер сообщения, который вы хотите декодировать, на котором записаны
		///     смещение в байтов к первому байту сообщения и число байтов, которые необходимо декодировать,
		///     и который содержит байты смещения и отсчеты. Данный метод назначает свойствам этого параметра
		///     новые значения, которые определяют местоположение закодированного сообщения сразу после чтения буфера.
		/// </param>
		/// <param name="bufferManager">
		///     Пул буферов, из которого получают буфер сообщения для декодирующего сообщения
		/// </param>
		/// <param name="contentType">
		///     Тип MIME декодированного сообщения. Данный параметр является выходным параметром.
		/// </param>
		/// <returns>Декодированное сообщение.</returns>
		public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
		{
			// Counts the bytes as they arrived on the wire, before decompression.
			if(Binding.TrafficMeter != null) {
				Binding.TrafficMeter.BytesReceived += buffer.Count;
			}

			if(_compressInEncoder) {
				buffer = CompressionManager.DecompressBuffer(buffer, bufferManager, Binding.CompressionAlgorithm);
			}

			// Counts the bytes after decompression, so the two counters together show the
			// compression ratio.
			if(Binding.TrafficMeter != null) {
				Binding.TrafficMeter.UnzippedBytesReceived += buffer.Count;
			}

			Message message = _encoder.ReadMessage(buffer, bufferManager, contentType);
			// Marks this wrapper as the message's encoder so later stages see the compressing
			// encoder, not the inner one.
			message.Properties.Encoder = this;
			return message;
		}
		/// <summary>
		///     Декодирует поток в сообщение, принимая введенный размер сообщения и тип потока.
		/// </summary>
		/// <param name="stream">Поток для чтения.</param>
		/// <param name="maxSizeOfHeaders">
		///     Максимальный размер сообщения, превышение значения которого приводит к возникновению исключения.
		/// </param>
		/// <param name="contentType">Тип сообщения в потоке.</param>
		/// <returns>Декодированное сообщение.</returns>
		public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
		{
			// The wire-bytes counter wraps the raw stream, and the unzipped counter wraps what
			// comes out of decompression, matching the buffered path.
			Stream bytesReceivedTrafficMeterStream = BytesReceivedTrafficMeterStream.Create(stream, Binding.TrafficMeter);
			if(_compressInEncoder) {
				// Stream names follow CompressionManager: here GetCompressStream is the reading
				// side and gives decompressed data.
				var compressStream = CompressionManager.GetCompressStream(
					bytesReceivedTrafficMeterStream, Binding.CompressionAlgorithm);
				Stream unzippedBytesReceivedTrafficMeterStream =
					UnzippedBytesReceivedTrafficMeterStream.Create(compressStream, Binding.TrafficMeter);
				return _encoder.ReadMessage(unzippedBytesReceivedTrafficMeterStream, maxSizeOfHeaders, contentType);
			} else {
				Stream unzippedBytesReceivedTrafficMeterStream =
					UnzippedBytesReceivedTrafficMeterStream.Create(bytesReceivedTrafficMeterStream, Binding.TrafficMeter);
				return _encoder.ReadMessage(unzippedBytesReceivedTrafficMeterStream, maxSizeOfHeaders, contentType);
			}
		}
		/// <summary>
		///     Кодирует сообщение в массив байтов.
		/// </summary>
		/// <param name="message">
		///     Кодируемое сообщение.
		/// </param>
		/// <param name="bufferManager">
		///     Пул буферов, из которого получают буфер сообщения.
		/// </param>
		/// <param name="messageOffset">
		///     Место в массиве байтов, в котором рекомендуется начать запись сообщения.
		///     В верхней части массива байтов необходимо предоставлять пустое пространство для кадрирования сообщения.
		/// </param>
		/// <param name="maxMessageSize">
		///     Максимальный размер сообщения, превышение которого приводит к возникновению исключения.
		/// </param>
		/// <returns>
		///     <see cref="T:System.ArraySegment`1" /> где хранится закодированное сообщение.
		/// </returns>
		public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
		{
			var buffer = _encoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
			// The unzipped count is taken before compression and the sent count after, mirroring
			// ReadMessage.
			if(Binding.TrafficMeter != null) {
				Binding.TrafficMeter.UnzippedBytesSent += buffer.Count;
			}
			if(_compressInEncoder) {
				// messageOffset is passed on so the compressed buffer keeps the space reserved in
				// front for framing.
				buffer = CompressionManager.CompressBuffer(buffer, bufferManager, messageOffset, Binding.CompressionAlgorithm);
			}
			if(Binding.TrafficMeter != null) {
				Binding.TrafficMeter.BytesSent += buffer.Count;
			}
			return buffer;
		}
		/// <summary>
		///     Кодирует сообщение и записывает его в поток.
		/// </summary>
		/// <param name="message">Кодируемое сообщение.</param>
		/// <param name="stream">Поток для записи сообщения.</param>
		public override void WriteMessage(Message message, Stream stream)
		{
			// Bytes reaching the inner stream are the wire bytes; the counter wrapping the
			// compressing stream sees the uncompressed message.
			Stream bytesSentTrafficMeterStream = BytesSentTrafficMeterStream.Create(stream, Binding.TrafficMeter);
			if(_compressInEncoder) {
				using(var decompressStream = CompressionManager.GetDecompressStream(
					bytesSentTrafficMeterStream, Binding.CompressionAlgorithm)) {
					Stream unzippedBytesSentTrafficMeterStream = UnzippedBytesSentTrafficMeterStream.Create(decompressStream, Binding.TrafficMeter);
					_encoder.WriteMessage(message, unzippedBytesSentTrafficMeterStream);
					// GZip output is flushed before disposal so all compressed data reaches the
					// stream.
					if(decompressStream is GZipStream gZipStream) {
						gZipStream.Flush();
					}
				}
			} else {
				Stream unzippedBytesSentTrafficMeterStream = UnzippedBytesSentTrafficMeterStream.Create(bytesSentTrafficMeterStream,
					Binding.TrafficMeter);
				_encoder.WriteMessage(message, unzippedBytesSentTrafficMeterStream);
			}
		}
		/// <summary>
		///     Возвращает запрошенный объект, если он определен в кодеке.
		/// </summary>
		/// <typeparam name="T">Тип запрошенного объекта.</typeparam>
		/// <returns>Запрошенный объект или значение, равное null, если данный объект не был определен.</returns>
		public override T GetProperty<T>()
		{
			return _encoder.GetProperty<T>();
		}
		/// <summary>
		///     Возвращает значение, которое показывает, поддерживает ли кодировщик сообщений данный тип MIME.
		/// </summary>
		/// <returns>
		///     <see langword="true" />, если кодировщик сообщений соответствует ожиданиям для данного типа MIME;
		///     <see langword="false" />, если кодировщик сообщений соответствует не всем ожиданиям для данного типа MIME.
		/// </returns>
		/// <param name="contentType"> Рассматриваемый тип MIME. </param>
		public override bool IsContentTypeSupported(string contentType)
		{
			return _encoder.IsContentTypeSupported(contentType);
		}

		/// <summary>
		///     Инициализирует новый экземпляр класса <see cref="DOCsMessageEncoder" />.
		/// </summary>
		/// <param name="binding">
		///     Привязки, использующая данный объект выполняющий кодировку и декодировку SOAP-сообщений,
		///     сжатие и распаковку сообщений, а также вычисление статистики по запросу.
		/// </param>
		/// <param name="encoder">
		///     Кодировщик, за который обертывают данный.
		/// </param>
		public DOCsMessageEncoder(IDOCsBinding binding, MessageEncoder encoder)
		{
			Binding = binding;
			_encoder = encoder;
			// Compression is decided once here from the binding; with None, messages pass through
			// uncompressed and are only counted.
			_compressInEncoder = Binding.CompressionAlgorithm != CompressionAlgorithm.None;
		}

		private readonly MessageEncoder _encoder;
		private readonly bool _compressInEncoder;
	}
}
