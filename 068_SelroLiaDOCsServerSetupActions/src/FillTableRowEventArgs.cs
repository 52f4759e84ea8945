using System.Collections.Generic;
using System.ComponentModel;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Класс, представляющий данные, связанные с событием, происходящим во время заполнения строки таблицы. 
	/// </summary>
    public class FillTableRowEventArgs : CancelEventArgs
    {
    	private readonly Dictionary<string, string> _values; 

		/// <summary>
		/// Pairs columns and values by index, so values must be at least as long as columns; a
		/// repeated column name keeps its last value.
		/// </summary>
		internal FillTableRowEventArgs(string[] columns, string[] values)
		{
			_values = new Dictionary<string, string>(columns.Length);

			for (int i = 0; i < columns.Length; i++)
			{
				_values[columns[i]] = values[i];
			}
		}

		/// <summary>
		/// Значение устанавливаемое в колонке. 
		/// </summary>
		/// <param name="column">Имя колонки</param>
		/// <returns>Значение для установки</returns>
		public string this[string column]
		{
			get
			{
				string result;

				// An unknown column yields null instead of throwing.
				if ( !_values.TryGetValue( column, out result ) )
				{
					return null;
				}

				return result;
			}
		}
    }
}
