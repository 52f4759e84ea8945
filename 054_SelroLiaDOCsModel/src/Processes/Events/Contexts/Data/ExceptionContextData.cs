/*
 * Wraps another event's context data together with the exception raised while handling it.
 * Deserialization, cache clearing and disposal are passed on to the wrapped data, and the
 * exception can later be rethrown with it.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class ExceptionContextData : EventContextData
	{
		public ExceptionContextData()
		{
		}

		public ExceptionContextData(NativeException exception, EventContextData data)
			: base(data)
		{
			// Only the exception is required; the wrapped data is stored as given, even when null.
			Exception = exception ?? throw new ArgumentNullException(nameof(exception));
			SubData = data;
		}

		public EventContextData SubData { get; set; }

		public NativeException Exception { get; set; }

		protected internal override void OnDeserialized(ServerConnection connection)
		{
			base.OnDeserialized(connection);

			SubData?.OnDeserialized(connection);

			Exception?.ExceptionWrapper?.OnDeserialized(connection);
		}

		protected override void OnProcessLoaded(ProcessReferenceObject process)
		{
			// The loaded process is passed only to wrapped data whose process Guid matches.
			if (SubData != null && SubData.ProcessGuid == process.Guid)
				SubData.Process = process;
		}

		internal void Throw()
		{
			Exception.Throw(SubData);
		}

		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);
			SubData?.ClearDataCache(unregisterData);
		}

		protected override void OnDisposing(bool disposing)
		{
			base.OnDisposing(disposing);

			if (SubData != null)
				SubData.Dispose();

			// Cleared after disposal so the null checks elsewhere skip it.
			SubData = null;
		}
	}
}
