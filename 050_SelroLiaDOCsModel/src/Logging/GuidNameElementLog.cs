using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Записи журнала объектов базы данных, абстрактный класс для имеющих имя и уникальный идентификатор (GUID) элементов в БД.
    /// </summary>
    public class GuidNameElementLog
    {
        private readonly GuidNameElement _guidNameElement;

        /// <summary>
        /// Exposes the element's name and GUID read-only; a null element is rejected.
        /// </summary>
        internal GuidNameElementLog(GuidNameElement guidNameElement)
        {
            _guidNameElement = guidNameElement ?? throw new ArgumentNullException(nameof(guidNameElement));
        }

        /// <summary>
        /// Имя элемента.
        /// </summary>
        public string Name
        {
            get => _guidNameElement.Name;
        }
        
        /// <summary>
        /// Уникальный идентификатор (GUID) элемента.
        /// </summary>
        public Guid Guid
        {
            get => _guidNameElement.Guid;
        }
    }
}
