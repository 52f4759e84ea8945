using System.Data.Common;

namespace SelroLia.DOCs.Database.ReadExtensions
{
	/// <summary>
	/// Чтение значений типа System.Boolean.
	/// </summary>
	internal sealed class ValueReadActionBool : ValueReadAction<bool>
	{
		#region Методы

		/// <summary>
		/// Выполняет чтение поля результата запроса.
		/// </summary>
		/// <param name="reader">Результат запроса.</param>
		/// <param name="index">Порядковый номер возвращаемого столбца.</param>
		/// <returns>Поле результата запроса.</returns>
		public override bool Read(DbDataReader reader, int index)
		{
			// A NULL bit column reads as false, so callers cannot tell NULL from false.
			return reader.IsDBNull(index) ? false : reader.GetBoolean(index); // В запросах весьма часто используются поля с типом BIT.
																			  // Что бы не возвращать каждый раз null, возвращаем false.
		}

		#endregion Методы
	}
}
