using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelroLia.PdmFramework.Commands
{
    /// <summary>Тип отображаемой команды</summary>
    public enum PdmCommandType
    {
        /// <summary>Произвольная команда</summary>
        User = 0,
        /// <summary>Новый файл</summary>
        NewFile = 1,
        /// <summary>Создать папку</summary>
        CreateFolder = 2,
        /// <summary>Напомнить файлу его последнюю версию</summary>
        GetHeadRevision = 3,
        /// <summary>Просмотр файла.</summary>
        Preview = 4,
        /// <summary>Вернуть файл на редактирование</summary>
        CheckOut = 5,
        /// <summary>Положить файл</summary>
        CheckIn = 6,
        /// <summary>Отменить редактирование файла</summary>
        UndoCheckOut = 7,
        /// <summary>Положить новый файл</summary>
        Import = 8,
        /// <summary>Удалить с диска файл</summary>
        Remove = 9,
        /// <summary>Удаление файла с перемещением в корзину</summary>
        Delete = 10,
        /// <summary>Экспорт файла</summary>
        Export = 11,
    }

    /// <summary>Команда.</summary>
    public interface IPdmCommand
    {
        /// <summary>Запуск команды на исполнение.</summary>
        void Execute(IPdmCommandsRepository sender, PdmCommandEventArgs args);

        /// <summary>Запрос состояния команды.</summary>
        void Update(IPdmCommandsRepository sender, PdmCommandEventArgs args);

        /// <summary>true, если команда должна быть активна.</summary>
        Boolean Enabled { get; }

        /// <summary>true, если команда должна быть видна.</summary>
        Boolean Visible { get; }

        /// <summary>Заголовок команды.</summary>
        String Caption { get; }

        /// <summary>Изображение команды.</summary>
        Icon Icon { get; }

        /// <summary>Тип команды.</summary>
        PdmCommandType Type { get; }
    }
}
