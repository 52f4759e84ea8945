/*
 * English-facing log entry type whose private constructor leaves CreateInstance as the only way
 * in. Each call builds a new instance, which wraps Information by default.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Тип записи в журнале
	/// </summary>
	[TypeInfo(Language.EN, "Type log message")]
	public class TypeLogMessageObj : TypeLogMessageAccessor
	{
		private TypeLogMessageObj(TypeLogMessage typeLogMessage) 
			: base(typeLogMessage)
		{
		}

		internal static TypeLogMessageObj CreateInstance(TypeLogMessage typeLogMessage = TypeLogMessage.Information)
		{
			return new TypeLogMessageObj(typeLogMessage);
		}
	}
}
