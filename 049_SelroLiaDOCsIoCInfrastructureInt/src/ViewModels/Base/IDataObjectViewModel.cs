using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;
using SelroLia.DOCs.Model.Plugins;
using System.Threading;
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	/// <summary>
	/// Row view model for grids and trees. It belongs to Collection and can supply an owner window
	/// for dialogs.
	/// </summary>
	public interface IDataObjectViewModel : IDialogOwnerWindowSource
	{
		IBaseUICollection Collection { get; }

		/// <summary>
		/// Иконка для отображения возле отображаемой строки.
		/// </summary>
		object Icon { get; }

		/// <summary>
		/// Маска прозрачности для покрытия иконки (для отображения состояния доступа активного объекта)
		/// </summary>
		object OpacityMask { get; }

		/// <summary>
		/// Отображаемая строка.
		/// </summary>
		/// <remarks>Выбранный объет может не отображаться напрямую, Name - это только то, что будет отображено в системе.</remarks>
		string Name { get; }

		/// <summary>
		/// Состояние объекта в редакторах справочников (чекбоксы дополнительных функций)
		/// </summary>
		/// <remarks>Null - не определено.</remarks>
		bool? IsChecked { get; }

		/// <summary>
		/// Определяет доступно ли отображение галки (для отчетов)
		/// </summary>
		bool IsCheckBoxEnabled { get; }

		/// <summary>
		/// При значении меньше или равным нулю задается высота строки по умолчанию.
		/// </summary>
		double RowHeight { get; }

		bool LongOperationInProgress { get; set; }

		/// <summary>
		/// Adds this object's commands to commands under parentCommand for the given bar type. The
		/// commands come from commandSource.
		/// </summary>
		void GetCommands(ILayoutViewModel commandSource, ICommandsList commands, ICommandCollection parentCommand, BarType barType, CancellationToken cancellationToken);
		void Reset();

		Context GetPropertyContext();

		/// <summary>
		/// Raised after Reset. Handlers refresh anything derived from this object.
		/// </summary>
		event Action AfterReset;
	}
}
