using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Stages
{
	/// <summary>
	/// Содержит константы, описывающие параметры записи о стадии состояния объекта.
	/// </summary>
	public static class ObjectStageParameterExtension
	{
		/// <summary>
		/// Возвращает описание для записи данного параметра записи о стадии состояния объекта.
		/// </summary>
		/// <param name="parameter">Параметр записи о стадии состояния объекта.</param>
		/// <returns>Данное свойство возвращает значение типа <see cref="string"/>, описывающее параметр записи о стадии состояния объекта.</returns>
		public static string GetName(this ObjectStageParameter parameter)
		{
			switch (parameter)
			{
				case ObjectStageParameter.Stage:
					return Texts.Stage;
				case ObjectStageParameter.StartDate:
					return Texts.StartDateText;
				case ObjectStageParameter.EndDate:
					return Texts.EndDateText;
				case ObjectStageParameter.User:
					return Texts.User;
				case ObjectStageParameter.IsActual:
					return Texts.IsActualFeminine;
				default:
					// Unknown values give an empty string instead of throwing.
					return string.Empty;
			}
		}
	}
}
