using System;
using System.IO;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.WCFExtensions.Extensions
{
	public static class MessageManager
	{
		public static string GetString(ref Message message, int maxLength)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			
			using (var stream = new MemoryStream())
			{
				try
				{
					using (var buffer = message.CreateBufferedCopy(int.MaxValue))
					{
						message = buffer.CreateMessage();
						using (var writer = XmlWriter.Create(stream))
						{
							var copy = buffer.CreateMessage();

							copy.WriteMessage(writer);
							writer.Flush();
						}
					}
				}
				catch (Exception exception)
				{
					throw new ReadWCFMessageException(GetMessage(message, maxLength), exception);
				}

				return GetMessage(stream, maxLength);
			}
		}

		private static string GetMessage(Message message, int maxLength)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = XmlWriter.Create(stream))
				{
					message.WriteMessage(writer);
					writer.Flush();

					return GetMessage(stream, maxLength);
				}
			}
		}

		private static string GetMessage(Stream stream, int maxLength)
		{
			stream.Position = 0;
			int length = (int)stream.Length;
			
			if (maxLength > 0 && length > maxLength)
				length = maxLength;

			var buffer = ArrayBuffers<byte>.Rent(length);
			try
			{
				stream.Read(buffer, 0, length);
				return buffer[0] == (byte)'<'
					? Encoding.UTF8.GetString(buffer, 0, length)
					: Encoding.UTF8.GetString(buffer, 3, length - 3);
			}
			finally
			{
				ArrayBuffers<byte>.Return(buffer, false);
			}
		}

		/// <summary>
		/// Tries to get a value from <see cref="Message"/>'s property bag,
		/// checks that retrieved value type is <typeparamref name="TPropertyValue"/>.
		/// </summary>
		/// <param name="message">A <see cref="Message"/> instance.</param>
		/// <param name="name">A property name.</param>
		/// <param name="value">A retrieved property value.</param>
		public static bool TryGetPropertyValue<TPropertyValue>(Message message, string name, out TPropertyValue value) where TPropertyValue : class
		{
			return TryGetPropertyValue(message?.Properties, name, out value);
		}

		/// <summary>
		/// Tries to get a value from <see cref="MessageProperties"/> instance.
		/// Then checks that retrieved value type is <typeparamref name="TPropertyValue"/>.
		/// </summary>
		/// <param name="messageProperties">A <see cref="MessageProperties"/> instance.</param>
		/// <param name="name">A property name.</param>
		/// <param name="value">A property value retrieved but casted to <typeparamref name="TPropertyValue"/> type.</param>
		public static bool TryGetPropertyValue<TPropertyValue>(MessageProperties messageProperties, string name, out TPropertyValue value) where TPropertyValue : class
		{
			if (messageProperties == null)
				throw new ArgumentNullException(nameof(messageProperties));
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));

			if (messageProperties.TryGetValue(name, out object anyValue))
			{
				value = anyValue as TPropertyValue;
				return value != null;
			}

			value = null;
			return false;
		}

		public static TPropertyValue GetOrAddPropertyValue<TPropertyValue>(MessageProperties messageProperties, string name) where TPropertyValue : class, new()
		{
			if (messageProperties == null)
				throw new ArgumentNullException(nameof(messageProperties));
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));

			if (messageProperties.TryGetValue(name, out object anyValue))
			{
				if (anyValue is TPropertyValue result)
				{
					return result;
				}

				messageProperties.Remove(name);
			}

			var value = new TPropertyValue();
			messageProperties.Add(name, value);
			return value;
		}
	}
}
