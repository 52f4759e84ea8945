using System;

using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data.Logging.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.DataLog.LogRecords.Stage
{
	/// <summary>
	/// Класс/запись DataLog связанное с удалением/установкой стадий объекта данных/документа
	/// </summary>
	internal class LogRecordUpdateObjectStage : LogRecordBaseData
	{
		/// <summary>
		/// Adds no state of its own; the constructor only narrows the description to
		/// UpdateObjectStageXmlDescription.
		/// </summary>
		public LogRecordUpdateObjectStage(Guid objectGuid, UpdateObjectStageXmlDescription description, DataLogContext context) :
			base(objectGuid, description, context)
		{
		}
	}
}
