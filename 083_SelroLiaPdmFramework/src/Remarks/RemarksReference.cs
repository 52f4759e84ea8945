using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Remarks.Events;
using SelroLia.PdmFramework.Structure;
using System;

namespace SelroLia.PdmFramework.Remarks
{
    /// <summary> Статус запроса/замечания. </summary>
    public enum RemarkStatus
    {
        /// <summary> Новый. </summary>
        New = 0,
        /// <summary> Принято. </summary>
        Accepted = 1,
        /// <summary> Выполнено. </summary>
        Done = 2,
        /// <summary> Отменено. </summary>
        Cancel = 3,
        /// <summary> Отклонено. </summary>
        Rejected = 4
    }

    /// <summary>
    /// Review remark; its field setters only take effect in the database after SaveChanged.
    /// </summary>
    public interface IRemark
    {
        /// <summary> Глобальный идентификатор объекта. </summary>
        Guid Guid { get; }

        /// <summary> Текст запроса/замечания. </summary>
        string Text { get; set; }

        /// <summary> Бинарные данные запроса/замечания. </summary>
        byte[] BinaryData { get; set; }

        /// <summary> Xml данные запроса/замечания. </summary>
        string XmlData { get; set; }

        /// <summary> Автор. </summary>
        string Author { get; set; }

        /// <summary> Пользователь внесший последние изменения. </summary>
        string ChangeAuthor { get; set; }

        /// <summary> Текущий статус. </summary>
        RemarkStatus Status { get; }

        /// <summary> Автор закрытия запроса/замечания. </summary>
        string CloseAuthor { get; set; }

        /// <summary> Важность. </summary>
        string Importance { get; set; }

        /// <summary> Дата создания. </summary>
        DateTime? DateCreation { get; set; }

        /// <summary> Дата закрытия. </summary>
        DateTime? DateClose { get; set; }

        /// <summary> Дата последнего редактирования. </summary>
        DateTime? DateChange { get; set; }

        /// <summary>
        /// Позволяет сохранить приватные свойства, которые не передаются клиенту. Разрешено только автору запроса или администратору
        /// </summary>
        void SaveChanged();

        /// <summary>
        /// Позволяет удалить запрос или замечание из базы данных PDM.
        /// </summary>
        void Delete();

        /// <summary>
        /// Check this before calling Delete.
        /// </summary>
        bool CanDelete { get; }

        /// <summary>
        /// When true, edits through the setters are not expected to be saved.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Status history; each event carries the RemarkStatus it sets.
        /// </summary>
        ICollection<IRemarkStatusEvent> GetStatusEvents();

        ICollection<IRemarkEvent> GetRemarkEvents();

        /// <summary>
        /// Completes with true when the property dialog is confirmed.
        /// </summary>
        Task<bool> ShowPropertyAsync(IntPtr owner);
        Task<bool> ShowPropertyAsync();

        /// <summary>
        /// Reloads the fields from the server, replacing any unsaved changes.
        /// </summary>
        void Reload();
    }

    /// <summary>
    /// Remarks are attached to files, so the lookups take a file path.
    /// </summary>
    public interface IRemarksReference : IReference, IReferenceItemRepository
    {
        /// <summary>
        /// Whether remarks on this file may be edited.
        /// </summary>
        bool IsReadOnly(string filePath);
        ICollection<IRemark> GetRemarks(string filePath);
        ICollection<ICadRemark> GetCadRemarks(string filePath);
        ICollection<ICadRemark> GetCadRemarks(IWorkingCopy workingCopy);
        ICollection<IPdfRemark> GetPdfRemarks(string filePath);
        ICollection<IRequestRemark> GetRequestRemarks(string filePath);
        ICollection<IImageRemark> GetImageRemarks(string filePath);

        /// <summary>
        /// These two overloads differ only in the type of the third argument: xml text gives a PDF
        /// remark and bytes give a CAD remark.
        /// </summary>
        IPdfRemark AddRemark(string file, string text,string xmlData);
        ICadRemark AddRemark(string file, string text,byte[] binaryData);
        /// <summary>
        /// Has its own name because its signature would clash with the PDF overload.
        /// </summary>
        IImageRemark AddImageRemark(string file, string text, string xmlData);
    }
}
