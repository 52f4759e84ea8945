using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// Статический класс содержит методы расширения для преобразований значений из модели в текст.
	/// </summary>
	public static class Converter
	{
		/// <summary>
		/// Возвращает описание элемента статуса процесса
		/// </summary>
		/// <param name="status">
		/// Статус процесса
		/// </param>
		/// <returns>
		/// Описание элемента
		/// </returns>
		public static string GetString(this ProcessReferenceObject.StatusTypes status)
		{
			// Maps each process status to its localized display text; a status without a case
			// here, including any value added to the enum later, yields an empty string rather
			// than an exception.
			switch(status)
			{
				case ProcessReferenceObject.StatusTypes.Running:	return Texts.ProcessReferenceObject_StatusTypes_Running;
				case ProcessReferenceObject.StatusTypes.Run:		return Texts.ProcessReferenceObject_StatusTypes_Run;
				case ProcessReferenceObject.StatusTypes.Paused:		return Texts.ProcessReferenceObject_StatusTypes_Paused;
				case ProcessReferenceObject.StatusTypes.Errored:	return Texts.ProcessReferenceObject_StatusTypes_Errored;
				case ProcessReferenceObject.StatusTypes.Completed:	return Texts.ProcessReferenceObject_StatusTypes_Completed;
				case ProcessReferenceObject.StatusTypes.Terminating:return Texts.ProcessReferenceObject_StatusTypes_Terminating;
				case ProcessReferenceObject.StatusTypes.Terminated:	return Texts.ProcessReferenceObject_StatusTypes_Terminated;
				// Callers get an empty string, never null, for unmapped values, so the result can
				// be concatenated or displayed without a null check.
				default:											return string.Empty;
			}
		}
	}
}
