using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.References.WorkTime
{
	/// <summary>
	/// Определяет интерфейс коллекции объектов IWorkTimeChange.
	/// </summary>
	public interface IWorkTimeChangeCollection : IEnumerable<IWorkTimeChange>
	{
		/// <summary>
		/// Получить ближайший по дате день из коллекции. 
		/// </summary>
		/// <param name="date">Дата, ближайшую к которой необходимо получить.</param>
		IWorkTimeChange GetNearestChangeDay(DateTime date);
	}
}
