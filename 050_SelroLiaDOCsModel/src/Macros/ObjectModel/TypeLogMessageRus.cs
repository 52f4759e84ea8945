/*
 * Russian-facing counterpart of TypeLogMessageObj, built only through CreateInstance. It returns a
 * new instance per call and wraps Information when no value is given.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Тип записи в журнале
	/// </summary>
	[TypeInfo(Language.RU, "Тип записи журнала", Key = "TypeLogMessageObj")]
	public class ТипЗаписиЖурнала : TypeLogMessageAccessor
	{
		private ТипЗаписиЖурнала(TypeLogMessage typeLogMessage) 
			: base(typeLogMessage)
		{
		}

		internal static ТипЗаписиЖурнала CreateInstance(TypeLogMessage typeLogMessage = TypeLogMessage.Information)
		{
			return new ТипЗаписиЖурнала(typeLogMessage);
		}
	}
}
