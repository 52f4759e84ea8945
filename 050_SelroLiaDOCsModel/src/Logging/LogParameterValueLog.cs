/*
 * Read-only view of one logged field value: table and field names, the item's id, GUID and name,
 * and the new value. Each is read on demand from the wrapped XML element, and subclasses add old
 * values or linked objects.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class LogParameterValueLog
	{
		private readonly LogParameterValueXml _logParameterValueXml;

		internal LogParameterValueLog(LogParameterValueXml logParameterValueXml)
		{
			_logParameterValueXml = logParameterValueXml ?? throw new ArgumentNullException(nameof(logParameterValueXml));
		}

		public String TableName => _logParameterValueXml.TableName;

		public String FieldName => _logParameterValueXml.FieldName;

		public Int32 Id => _logParameterValueXml.Id;

		public Guid Guid => _logParameterValueXml.Guid;

		public String Name => _logParameterValueXml.Name;

		/// <summary>
		/// Новое значение.
		/// </summary>
		public String Value => _logParameterValueXml.Value;
	}
}
