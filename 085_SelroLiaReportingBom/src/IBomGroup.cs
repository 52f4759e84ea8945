using System.Collections.Generic;
using System.Data;

namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Представляет интерфейс для работы с группами состава изделия.
    /// </summary>
    public interface IBomGroup
    {
        /// <summary>
        /// Сопоставить строку состава с группой
        /// </summary>
        /// <param name="row">Строка состава для сопоставления</param>
        /// <returns>True - строка сопоставляется группе, False - строка не сопоставима группе</returns>
        bool Match(DataRow row);

        /// <summary>
        /// Version groups compare this name with the group names from the texts, so it must match
        /// them exactly.
        /// </summary>
        string Name { get; }

        IBomGroup ParentGroup { get; }

        /// <summary>
        /// Version groups return false for both flags.
        /// </summary>
        bool IsRelation { get; }
        bool IsChildObjectsList { get; }
        
        bool ContainsColumn(string columnTag);
        string OutputName { get; }
        string Header { get; }
        bool AllowGroupByParameter { get; }
        bool OutputGroupHeader { get; }
        string Tag { get; }

        /// <summary>
        /// Position fields only apply when FillPositions is true; version groups set it false and
        /// the step to zero.
        /// </summary>
        bool FillPositions { get; }
        int PositionStep { get; }
        int FirstPosition { get; }
        /// <summary>
        /// Признак объединения записей
        /// </summary>
        bool UniteRecords { get; }

        /// <summary>
        /// Возвращает дочерние группы
        /// </summary>
        /// <returns>Дочерние группы</returns>
        IEnumerable<IBomGroup> Children { get; }
    }
}
