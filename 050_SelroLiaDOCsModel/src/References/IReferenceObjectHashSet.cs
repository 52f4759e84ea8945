using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References.Bookmarks;
using SelroLia.DOCs.Model.References.Print;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Хэш-набор связанных справочных объектов
	/// </summary>
	public interface IReferenceObjectHashSet
	{
		/// <summary>
		/// Указывает, наличие указанного справочного объекта в наборе какого-либо его представления
		/// </summary>
		/// <param name="referenceObject">Справочный объект</param>
		/// <returns>True, если найден; в противном случае - false</returns>
		Boolean Contains(ReferenceObject referenceObject);
		
		/// <summary>
		/// Удаляет указанный справочный объект со всеми представлениями из набора и возвращает значение, 
		/// показывающее, успешно ли выполнено удаление.
		/// </summary>
		/// <param name="referenceObject">Удаляемый справочный объект</param>
		/// <returns>
		/// True, если элемент найден в наборе и удален; 
		/// false, если элемент не обнаружен в наборе связанных справочных объектов.
		/// </returns>
		Boolean Remove(ReferenceObject referenceObject);

		/// <summary>
		/// Добавляет указанный справочный объект со всеми его представлениями в набор
		/// </summary>
		/// <param name="referenceObject">Добавляемый нормативно-справочный объект</param>	
		/// <returns>True, если элемент отсутствовал в наборе связанных объектов;
		/// false, если элемент уже существовал.
		/// </returns>
		Boolean Add(ReferenceObject referenceObject);

		/// <summary>
		/// Количество объектов справочника
		/// </summary>
		Int32 Count { get; }

		/// <summary>
		/// Получает коллекцию указанных объектов из хэш-набора
		/// </summary>
		/// <typeparam name="TResult">Тип возвращаемой коллекции</typeparam>
		/// <returns>Коллекия указанных объектов</returns>
		IEnumerable<TResult> GetItems<TResult>();
	}
}
