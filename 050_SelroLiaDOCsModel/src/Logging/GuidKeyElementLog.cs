using System;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Записи журналов базы данных, для которых внутренний идентификатор (код) является ключом.
    /// </summary>
    public class GuidKeyElementLog
    {
        private readonly GuidKeyElement _guidKeyElement;

        /// <summary>
        /// Read-only public view over a deserialized element, whose setters stay hidden from
        /// callers.
        /// </summary>
        internal GuidKeyElementLog(GuidKeyElement guidKeyElement)
        {
            // Values are read live from the wrapped element, so later changes to it show through.
            _guidKeyElement = guidKeyElement ?? throw new ArgumentNullException(nameof(guidKeyElement));
        }

        /// <summary>
        /// Внутренний идентификатор (код) элемента.
        /// </summary>
        public int Id { get => _guidKeyElement.Id; }

        /// <summary>
        /// Уникальный идентификатор (GUID) элемента.
        /// </summary>
        public Guid Guid { get => _guidKeyElement.Guid; }
    }
}
