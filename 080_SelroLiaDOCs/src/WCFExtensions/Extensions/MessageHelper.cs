/*
 * Renders a message as XML text without consuming the caller's copy, and reads typed entries from
 * a message's property bag.
 */
using System;
using System.IO;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;

namespace SelroLia.DOCs.WCFExtensions.Extensions {
    /// <summary>
    /// Предоставляет вспомогательные методы для читаемого преобразования сообщения в строку.
    /// </summary>
    public static class MessageHelper {
        /// <summary>
        /// Создает читаемое представление экземпляра <see cref="Message"/> - xml.
        /// </summary>
        /// <param name="message">Обрабатываемое сообщение.</param>
        /// <returns>Строку с xml представлением обрабатываемого сообщения.</returns>
        public static string GetString(ref Message message) {
            if (message == null) throw new ArgumentNullException(nameof(message));
            using (var stream = new MemoryStream()) {
                byte[] buffer;
                // A Message can be read only once, so it is buffered, the caller's reference is
                // replaced with a fresh copy, and a second copy is written out.
                using (var messageBuffer = message.CreateBufferedCopy(int.MaxValue)) {
                    message = messageBuffer.CreateMessage();
                    using (var writer = XmlWriter.Create(stream)) {
                        messageBuffer.CreateMessage().WriteMessage(writer);
                        writer.Flush();
                    }
                }
                stream.Position = 0;
                buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                // If the output does not start with '<', the first three bytes are taken as the
                // UTF-8 byte order mark the default writer settings emit, and are skipped.
                return buffer[0] != '<' ? Encoding.UTF8.GetString(buffer, 3, buffer.Length - 3) : Encoding.UTF8.GetString(buffer);
            }
        }


        public static bool TryGetPropertyValue<TPropertyValue>(Message message, string name, out TPropertyValue value) where TPropertyValue : class {
            // A null message passes null properties on, so the call fails with
            // ArgumentNullException naming messageProperties.
            return TryGetPropertyValue(message?.Properties, name, out value);
        }

        public static bool TryGetPropertyValue<TPropertyValue>(MessageProperties messageProperties, string name, out TPropertyValue value) where TPropertyValue : class {
            if (messageProperties == null) throw new ArgumentNullException(nameof(messageProperties));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (messageProperties.TryGetValue(name, out var propertyValue)) {
                // An entry of another type yields null and false, as a missing entry does.
                value = propertyValue as TPropertyValue;
                return value != null;
            }
            value = default(TPropertyValue);
            return false;
        }
    }
}
