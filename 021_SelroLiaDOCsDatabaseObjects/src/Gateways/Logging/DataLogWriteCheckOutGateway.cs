#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
#if !NETSTANDARD
using System.Runtime.Caching;
#endif

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Loggers.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	/// <summary>
	/// Логгирование событий получения объектов из справочника для редактирования из хранилища данных.
	/// </summary>
	internal class DataLogWriteCheckOutGateway : Gateway
	{
		public DataLogWriteCheckOutGateway(DatabaseGateway database, ClientSessionData session) 
			: base(database, session)
		{
		}

		public DataLogWriteCheckOutGateway(Gateway parentGateway)
			: base(parentGateway)
		{
		}

		/// <summary>
		/// Логгирует выполнение получения объектов из справочника для редактирования из хранилища данных.
		/// </summary>
		/// <param name="info"> Информация о получении объектов из справочника для редактирования из хранилища данных. </param>
		public void LogPacketOperationInfo(PacketOperationInfo info, CheckOutParameters checkOutParameters)
		{
			foreach (var groupId in info.GetParameterGroups())
			{
				HashSet<int> groupObjects = info.GetGroupObjects(groupId, withDependentObjects: true);
				if (checkOutParameters.MarkAsDeleted)
					LogGroupObjectDelete(groupId, groupObjects);
				else
					LogGroupObjectCheckout(groupId, groupObjects, checkOutParameters);
			}
		}

		#region CheckOut
		/// <summary>
		/// Записывает события получения объектов справочника для редактирования из хранилища данных.
		/// </summary>
		/// <param name="parameterGroupId"> Идентификатор группы параметров получаемых объектов.</param>
		/// <param name="groupObjects"> Набор прошедших проверку и получаемых объектов справочника.</param>
		private void LogGroupObjectCheckout(int parameterGroupId, HashSet<int> groupObjects, CheckOutParameters checkOutParameters)
		{
			ParameterGroup parameterGroup = DatabaseObjectsReader.GetParameterGroup(parameterGroupId, Database);
			if (parameterGroup.LogData == false)
				return;

			var logParameterGroup = new DataLogParameterGroup(parameterGroup);
			var logSession = new LogSession(Session);
			var datalogParameters = new DatalogCheckOutParameters(checkOutParameters);
			var referenceObjectDescriptionReader = new ReferenceObjectDescriptionReader(Database, Session, parameterGroup.Key.Id);
			var descriptions = new List<(DataLogContext, ReferenceObjectDescription, DatalogCheckOutParameters)>(groupObjects.Count);
			var objectVersions = new List<ObjectVersion>();
			objectVersions.AddRange(groupObjects.Select(x => new ObjectVersion(x)));
			var objectDescriptions = referenceObjectDescriptionReader.GetReferenceObjects(objectVersions);
			foreach (var objectDescription in objectDescriptions)
			{
				ReferenceObjectDescription referenceObjectDescription = objectDescription.Value;
				var logClassObject = new LogClassObject(ClassesCache.GetOrAdd(referenceObjectDescription.ClassDescription.Guid));
				var logContext = new DataLogContext(logParameterGroup, logClassObject, logSession, ObjectActionDateTimeProvider, EventGuidProvider);
				descriptions.Add(new(logContext, referenceObjectDescription, datalogParameters));
			}

			new DataLoggerDesktopActions().LogEventCheckoutObjects(descriptions);
		}
		#endregion CheckOut

		#region CheckOutMarkAsDeleted
		/// <summary>
		/// Записывает события получения объектов справочника для редактирования (с отметкой об удалении) из хранилища данных.
		/// </summary>
		/// <param name="parameterGroupId"> Идентификатор группы параметров получаемых объектов.</param>
		/// <param name="groupObjects"> Набор прошедших проверку и получаемых объектов справочника.</param>
		private void LogGroupObjectDelete(int parameterGroupId, HashSet<int> groupObjects)
		{
			ParameterGroup parameterGroup = DatabaseObjectsReader.GetParameterGroup(parameterGroupId, Database);
			if (parameterGroup.LogData == false)
				return;

			var logParameterGroup = new DataLogParameterGroup(parameterGroup);
			var logSession = new LogSession(Session);
			var referenceObjectDescriptionReader = new ReferenceObjectDescriptionReader(Database, Session, parameterGroup.Key.Id)
			{
				IgnoreNotExists = true,
			};
			var descriptions = new List<(DataLogContext, ReferenceObjectDescription)>(groupObjects.Count);
			var objectVersions = new List<ObjectVersion>();
			objectVersions.AddRange(groupObjects.Select(x => new ObjectVersion(x)));
			var objectDescriptions = referenceObjectDescriptionReader.GetReferenceObjects(objectVersions);
			foreach (var objectDescription in objectDescriptions)
			{
				ReferenceObjectDescription referenceObjectDescription = objectDescription.Value;
				if (referenceObjectDescription.ObjectDescription.IsEmpty)
					continue;
				var logClassObject = new LogClassObject(ClassesCache.GetOrAdd(referenceObjectDescription.ClassDescription.Guid));
				var logContext = new DataLogContext(logParameterGroup, logClassObject, logSession, ObjectActionDateTimeProvider, EventGuidProvider);
				descriptions.Add(new(logContext, referenceObjectDescription));
			}

			new DataLoggerObjects().LogEventDeleteRecords(descriptions);
		}
		#endregion CheckOutMarkAsDeleted
	}
}
