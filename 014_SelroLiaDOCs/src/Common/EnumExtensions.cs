using System;

namespace SelroLia.DOCs.Common
{
	public static class EnumExtensions
	{
		/// <summary>
		/// Возвращает перечисление из строки.
		/// </summary>
		/// <param name="startIndex">Сдвиг с которого начинаем парсить строку в строковом перечислении.</param>
		public static object Parse( Type enumType, string value, int startIndex )
		{
			return Enum.Parse( enumType, value.Substring( startIndex ) );
		}
	}
}
