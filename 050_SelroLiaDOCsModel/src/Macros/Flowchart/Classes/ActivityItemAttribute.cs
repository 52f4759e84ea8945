using System;

using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Описывает действие блок-схемы как элемент панели инструментов: идентификатор, группу,
	/// названия из ресурсов, иконку и тип результата.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ActivityItemAttribute : Attribute
	{
		/// <param name="id">Идентификатор элемента.</param>
		/// <param name="isVisible">Показывать ли элемент на панели инструментов.</param>
		public ActivityItemAttribute(string id, bool isVisible = true)
		{
			Id = new Guid(id);
			IsVisible = isVisible;
		}

		/// <summary>
		/// Идентификатор элемента.
		/// </summary>
		public Guid Id { get; }

		/// <summary>
		/// Показывать ли элемент на панели инструментов.
		/// </summary>
		public bool IsVisible { get; }

		/// <summary>
		/// Группа панели инструментов.
		/// </summary>
		public ToolboxGroup Group { get; set; }

		/// <summary>
		/// Имя ресурса с названием действия.
		/// </summary>
		public string NameRes { get; set; }

		/// <summary>
		/// Имя ресурса с описанием действия.
		/// </summary>
		public string DescriptionRes { get; set; }

		/// <summary>
		/// Имя файла иконки.
		/// </summary>
		public string IconFileName { get; set; }

		/// <summary>
		/// Размер иконки.
		/// </summary>
		public IconSize IconSize { get; set; }

		/// <summary>
		/// Идентификатор источника иконки (символа объекта).
		/// </summary>
		public int SourceId { get; set; }

		/// <summary>
		/// Идентификатор типа результата.
		/// </summary>
		public string ResultTypeId { get; set; }

		/// <summary>
		/// Имя типа результата.
		/// </summary>
		public string ResultTypeName { get; set; }

		/// <summary>
		/// Показывать ли результат действия.
		/// </summary>
		public bool ShowResult { get; set; } = true;

		/// <summary>
		/// Действие устарело.
		/// </summary>
		public bool IsObsolete { get; set; }
	}
}
