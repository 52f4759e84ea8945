/*
 * Turns an exception raised inside a business process into an XML-serializable record that can be
 * stored and later fed back into the process's exception handling. Get checks its arguments, picks
 * the warning or error subclass and stamps it with a state guid, which is Guid.Empty unless one is
 * given. The constructor captures the context's connection and process in an ExceptionWrapper.
 * Throw later passes that wrapper, the subclass's ExceptionType and the guid to the events
 * manager.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Представляет системное исключение в бизнес-процессе
	/// </summary>
	[Serializable, XmlType("Exception")]
	public abstract class NativeException
	{
		/// <summary>
		/// Each subclass supplies this value; it is not serialized, so it comes back from the
		/// subclass after deserialization.
		/// </summary>
		[XmlIgnore]
		internal abstract Type ExceptionType { get; }

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor; ExceptionWrapper stays null
		/// until deserialization or a setter fills it.
		/// </summary>
		public NativeException()
		{ }

		public NativeException(EventContextData data, Exception exception)
		{
			ExceptionWrapper = new ExceptionWrapper(data.Connection, data.Process, exception);
		}

		[XmlAttribute]
		public Guid ExceptionStateGuid { get; set; }

		public ExceptionWrapper ExceptionWrapper { get; set; }

		public static NativeException Get(EventContextData data, Exception exception, bool isWarning = default) => Get(data, exception, Guid.Empty, isWarning);

		public static NativeException Get(EventContextData data, Exception exception, Guid exceptionStateGuid, bool isWarning = default)
		{
			if (data is null)
				throw new ArgumentNullException(nameof(data));

			if (exception is null)
				throw new ArgumentNullException(nameof(exception));

			NativeException nativeException;

			// For example, Get(data, ex, true) builds a SystemWarning, and Get(data, ex) builds
			// the SystemException type assigned here.
			if (isWarning)
				nativeException = new SystemWarning(data, exception);
			else
				nativeException = new SystemException(data, exception);

			nativeException.ExceptionStateGuid = exceptionStateGuid;

			return nativeException;
		}

		/// <summary>
		/// Выбрасывает системное исключение для обработки в бизнес-процессе
		/// </summary>
		/// <param name="data">Данные контекста процесса</param>
		internal void Throw(EventContextData data)
			=> EventsManager.Exceptions.Handle(ExceptionWrapper, ExceptionType, data, ExceptionStateGuid);

		public enum Type : byte
		{
			Error,
			Warning
		}
	}
}
