/*
 * Supplies the commands available for one or several work session items. Command icons are keyed
 * by Guid, the same type as a command's IconKey. A replaceable function filters the command list.
 * Transform validation returns a bool and reports its reason through an out string, and the
 * validator delegate can also be replaced.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroLia.PdmFramework.WorkSession.Transformations;

namespace SelroLia.PdmFramework.WorkSession
{
    public enum WorkSessionCommandType
    {
        CreateObject,
        AddObject,
        DeleteObject,
        PropertyObject,
        Representation, // Задать представление
        CopyObject,
        PasteObject,
        Cute, // Вырезать
        BorrowObject, // Позаимствовать
        SaveWorkModelAs, // Сохранить сборку как...
        CommandGroup, // группа команд
        Unload, // Выгрузить деталь из компоновки
        Invisible, // сделать деталь невидимой
        SemiTransparent, // Полупрозрачность
        UserEvent, // Выполнить пользовательскую функцию
    }

    /// <summary>
    /// Has the same signature as TryValidateTransform: a bool result, with the reason passed back
    /// through the out string.
    /// </summary>
    public delegate bool TryValidateTransformDelegate(ICollection<IWorkObjectItem> items, out String reason);
    public interface IWorkSessionCommandService
    {
        Dictionary<Guid, byte[]> CommandIcons { get; }

        IEnumerable<IWorkSessionCommand> GetAvailableCommands(IWorkObjectItem item);
        IEnumerable<IWorkSessionCommand> GetAvailableCommands(ICollection<IWorkObjectItem> items);
        Func<IEnumerable<IWorkSessionCommand>, IEnumerable<IWorkSessionCommand>> FilterCommands { get; set; }
        Boolean TryValidateTransform(ICollection<IWorkObjectItem> items, out String reason);
        TryValidateTransformDelegate TransformValidator { get; set; }
    }
}
