namespace SelroLia.DOCs.Model
{
	using System;
	using System.Runtime.Serialization;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о том, что объект не был найден.
	/// </summary>
	[Serializable]
	public class ObjectNotFoundException : ServerErrorException
	{
		/// <summary>
		/// Server text that is placed into the localized details format; it may be null.
		/// </summary>
		private readonly string _message;

		internal ObjectNotFoundException(string message)
			: base(Messages.ObjectNotFoundException, Common.FaultType.ObjectNotFound)
		{
			_message = message;
		}

		/// <summary>
		/// Конструктор необходим при сериализации исключений.
		/// </summary>
		/// <param name="serializationInfo"><see cref="SerializationInfo"/>.</param>
		/// <param name="streamingContext"><see cref="StreamingContext"/>.</param>
		protected ObjectNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// It must be read under the same name that GetObjectData writes.
			_message = serializationInfo.GetString(nameof(_message));
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue(nameof(_message), _message);
		}

		/// <inheritdoc/>
		public override string ErrorDetails
		{
			get { return string.Format(Messages.ObjectNotFoundDetailsException, _message); }
		}
	}
}
