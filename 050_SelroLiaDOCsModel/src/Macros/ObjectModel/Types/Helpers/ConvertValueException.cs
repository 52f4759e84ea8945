using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers
{
	/// <summary>
	/// Исключение, возникающее, когда значение не удается преобразовать к нужному типу.
	/// </summary>
	[Serializable]
	public class ConvertValueException : InvalidCastException
	{
		public ConvertValueException(object value, Type type, Exception innerException)
			: base(string.Format("Cannot convert object: {0} to type: {1}", value, type), innerException)
		{
		}

		protected ConvertValueException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
