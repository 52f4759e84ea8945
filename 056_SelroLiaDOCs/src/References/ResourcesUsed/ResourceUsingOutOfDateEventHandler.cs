using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	/// <summary>
	/// Метод, вызываемый при попытке привязать к проекту устаревший элемент ресурса.
	/// </summary>
	/// <param name="date">Дата последней инвентаризации объекта.</param>
	/// <param name="reference">Справочник, объекты которого считаются ресурсом.</param>
	/// <param name="classObject">Класс объекта, инвентаризация которого устарела.</param>
	public delegate void ResourceUsingOutOfDateEventHandler(System.DateTime date, Reference reference, ClassObject classObject);
}
