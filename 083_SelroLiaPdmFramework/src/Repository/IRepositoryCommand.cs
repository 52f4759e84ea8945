using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelroLia.PdmFramework.Repository
{
	#region - PDMCommandType Enum -

    /// <summary>
    /// Represents command of PDM system.
    /// </summary>
    [Obsolete("Will be removed in next version. To work with commands type use " + nameof(SelroLia.PdmFramework.Commands.PdmCommandType) + ".")]
	public enum PDMCommandType
    {
        /// <summary>
        /// The numeric values are explicit, so they can be stored or compared as integers; do not
        /// renumber them.
        /// </summary>
        User = 0,
        NewFile = 1,
        CreateFolder = 2,
        GetHeadRevision = 3,
        Preview = 4,
        CheckOut = 5,
        CheckIn = 6,
        UndoCheckOut = 7,
        Import = 8,
        Remove = 9,
        Delete = 10,
        Export = 11,
    }

	#endregion

	#region - IRepositoryCommand -

    /// <summary>
    /// Команда репозитария для элемента репозитория (открепленная).
    /// </summary>
    [Obsolete("Will be removed in next version. To work with commands use " + nameof(Commands.IPdmCommand) + " interface.")]
    public interface IRepositoryCommand
    {
        /// <summary>Обработчик.
        /// Вызывается при активации команды. (Например при двойном клике по объекту)</summary>
        /// <param name="control">Управляющий элемент, через который вызывается команда</param>
        void Handler(IRepositoryItem item, IExplorerView control);

        /// <summary>Разрешение команды.
        /// Разрешает или запрещает выполнение команды.</summary>
        /// <param name="control">Управляющий элемент, через который вызывается команда</param>
        bool Enable(IRepositoryItem item, IExplorerView control);

        /// <summary>Отображение команды.
        /// Определяет отображать или нет команду.</summary>
        bool Show(IRepositoryItem item, IExplorerView control);

        /// <summary>
        /// Name and Icon are requested per item and control, so the caption and image may differ
        /// for each item.
        /// </summary>
        string Name(IRepositoryItem item, IExplorerView control);

        Icon Icon(IRepositoryItem item, IExplorerView control);
    }

	#endregion
}
