/*
 * A parameter value entry that also carries the value before the change. The base properties give
 * the field identity and new value; ValueOld gives the old value. All come from the same XML
 * object.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class LogParameterUpdatedValueLog : LogParameterValueLog
	{
		private readonly LogParameterUpdatedValueXml _logParameterUpdatedValueXml;

		internal LogParameterUpdatedValueLog(LogParameterUpdatedValueXml logParameterUpdatedValueXml) : base(logParameterUpdatedValueXml)
		{
			_logParameterUpdatedValueXml = logParameterUpdatedValueXml ?? throw new ArgumentNullException(nameof(logParameterUpdatedValueXml));
		}

		/// <summary>
		/// Старое значение.
		/// </summary>
		public String ValueOld => _logParameterUpdatedValueXml.ValueOld;
	}
}
