/*
 * Reports a version mismatch between client and server as a ServerErrorException with the
 * concurrency fault type. It carries the server's numeric version, an optional update version, an
 * update-required flag and the server's version text. The internal constructors set these values,
 * while the protected constructor and GetObjectData round-trip them, together with ServerAddress,
 * through SerializationInfo by name. ErrorDetails puts a formatted server version beside a fixed
 * client version into a resource message.
 */
namespace SelroLia.DOCs.Model
{
	using System;
	using System.Runtime.Serialization;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о несовместимости версий клиента и сервера.
	/// </summary>
	[Serializable]
	public class ConcurrencyException : ServerErrorException
	{
		/// <summary>
		/// Version text reported by the server; it is private and only shown through
		/// FullServerVersion.
		/// </summary>
		private readonly string _currentServerVersion;

		/// <summary>
		/// Short form for a mismatch with no update information: UpdateVersion stays null and
		/// UpdateRequestRequired stays false.
		/// </summary>
		internal ConcurrencyException(int serverVersion, string currentServerVersion)
			: this(serverVersion, null, false, currentServerVersion)
		{
		}

		internal ConcurrencyException(int serverVersion, Version updateVersion, bool updateRequestRequired, string currentServerVersion)
			: base(Messages.ConcurrencyExceptionMessage, FaultType.ConcurrencyException)
		{
			ServerVersion           = serverVersion;
			UpdateVersion           = updateVersion;
			UpdateRequestRequired   = updateRequestRequired;
			_currentServerVersion   = currentServerVersion;
		}

		/// <summary>
		/// Конструктор необходим при сериализации исключений.
		/// </summary>
		/// <param name="serializationInfo"><see cref="SerializationInfo"/>.</param>
		/// <param name="streamingContext"><see cref="StreamingContext"/>.</param>
		protected ConcurrencyException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// Each key must match a name GetObjectData writes, since SerializationInfo throws on a
			// missing name; keep both lists in step.
			ServerAddress           = serializationInfo.GetString(nameof(ServerAddress));
			ServerVersion           = serializationInfo.GetInt32(nameof(ServerVersion));
			UpdateVersion           = (Version)serializationInfo.GetValue(nameof(UpdateVersion), typeof(Version));
			UpdateRequestRequired   = serializationInfo.GetBoolean(nameof(UpdateRequestRequired));
			_currentServerVersion   = serializationInfo.GetString(nameof(_currentServerVersion));
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo serializationInfo, StreamingContext context)
		{
			// Base data is written first so inherited exception state is stored alongside these
			// values.
			base.GetObjectData(serializationInfo, context);

			serializationInfo.AddValue(nameof(ServerAddress), ServerAddress);
			serializationInfo.AddValue(nameof(ServerVersion), ServerVersion);
			serializationInfo.AddValue(nameof(UpdateVersion), UpdateVersion);
			serializationInfo.AddValue(nameof(UpdateRequestRequired), UpdateRequestRequired);
			serializationInfo.AddValue(nameof(_currentServerVersion), _currentServerVersion);
		}

		/// <summary>
		/// Адрес сервера, вызвавшего ошибку несовместимости.
		/// </summary>
		public string ServerAddress { get; private set; }

		/// <summary>
		/// Версия сервера, вызвавшго ошибку несовместимости.
		/// </summary>
		public int ServerVersion { get; private set; }

		/// <summary>
		/// Версия обновления, требуемого для сервера.
		/// </summary>
		public Version UpdateVersion { get; private set; }

		/// <summary>
		/// Признак необходимости обновления сервера.
		/// </summary>
		public bool UpdateRequestRequired { get; private set; }

		/// <summary>
		/// Версия сервера, необходимая для работы клиента.
		/// </summary>
		public int RequiredServerVersion
		{
			// Fixed value that does not depend on the server; FullClientVersion shows it too.
			get { return 180003000; }
		}

		/// <summary>
		/// Example: text "2.1" with ServerVersion 0 gives "[2.1]", and with ServerVersion 7 gives
		/// "[2.1] (7)"; null or empty text with ServerVersion 7 gives "7".
		/// </summary>
		private string FullServerVersion
		{
			get
			{
				if (!string.IsNullOrEmpty(_currentServerVersion))
				{
					return ServerVersion <= 0
						? $"[{_currentServerVersion}]"
						: $"[{_currentServerVersion}] ({ServerVersion})";
				}

				return ServerVersion.ToString();
			}
		}

		private string FullClientVersion
		{
			// A constant bracketed version string followed by RequiredServerVersion in
			// parentheses, the same "[text] (number)" shape as FullServerVersion.
			get { return $"[{"18.0.3.0"}] ({RequiredServerVersion})"; }
		}

		/// <inheritdoc/>
		public override string ErrorDetails
		{
			// Server text fills the first format slot and client text the second.
			get { return string.Format(Messages.ConcurrencyExceptionDetails, FullServerVersion, FullClientVersion); }
		}
	}
}
