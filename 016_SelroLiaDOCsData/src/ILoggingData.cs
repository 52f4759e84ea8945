/*
 * Defines a WCF contract for reading data-change logs per reference, plus the enum that classifies
 * logged events. Each operation declares InternalErrorData as a fault, so clients can catch it as
 * a typed FaultException.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.Data
{
	[ServiceContract]
	public interface ILoggingData
	{
		[OperationContract, FaultContract(typeof(InternalErrorData))]
		LoggedReference[] GetReferencesWithDataLogging();

		[OperationContract, FaultContract(typeof(InternalErrorData))]
		LoggedEventBase[] GetDataChangeEvents(int referenceId, LoggedEventFilter filter);

		[OperationContract, FaultContract(typeof(InternalErrorData))]
		LoggedEventDetailsDataChange GetDataChangeEventDetail(int referenceId, long eventId);

		/// <summary>
		/// Batch form of GetDataChangeEventDetail that takes several event ids for one reference.
		/// </summary>
		[OperationContract, FaultContract(typeof(InternalErrorData))]
		LoggedEventDetailsDataChange[] GetDataChangeEventDetails(int referenceId, ICollection<long> events);

		[OperationContract, FaultContract(typeof(InternalErrorData))]
		LoggedEventFilterParameters GetLoggedEventFilterParameters(int referenceId);
	}
}

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	public enum LoggedEventType
	{
		/// <summary>
		/// Undefined = 0 is the value a default-initialized LoggedEventType holds.
		/// </summary>
		[EnumMember]
		Undefined = 0,
		[EnumMember]
		Create = 1,
		[EnumMember]
		Update = 2,
		[EnumMember]
		Delete = 3,
		[EnumMember]
		CreateLink = 4,
		[EnumMember]
		UpdateLink = 5,
		[EnumMember]
		DeleteLink = 6,
		[EnumMember]
		MoveToRecycleBin = 7,
		[EnumMember]
		RestoreFromRecycleBin = 8,
	}
}
