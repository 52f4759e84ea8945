using System;
using System.Xml.Schema;
using CommonSharpLibrary;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Members have no explicit values, so each number is its position counting from MasterID = 0.
    /// Inserting or reordering members shifts every later field, and Context is the only nullable
    /// field.
    /// </summary>
    public enum LinkSystemFields
    {
        #region  general

        /// <summary>
        ///     Ид главного объекта связи.
        /// </summary>
        [NotNullable]
        MasterID,

        /// <summary>
        ///     Ид подчиненного объекта связи.
        /// </summary>
        [NotNullable]
        SlaveID,

        /// <summary>
        /// ID клиентского представления, в котором добавили связь
        /// </summary>
        [NotNullable]
        AddedClientViewID,

        /// <summary>
        /// ID клиентского представления, в котором удалили связь
        /// </summary>
        [NotNullable]
        DeletedClientViewID,

        /// <summary>
        /// ID номера транзакции, в которой создали связь
        /// </summary>
        [NotNullable]
        CreatedChangelistID,

        /// <summary>
        /// ID номера транзакции, в которой удалили связь
        /// </summary>
        [NotNullable]
        DeletedChangelistID,

        /// <summary>
        /// Дополнительный контекст у связи.
        /// </summary>
        [Nullable(true)]
        Context,

        /// <summary>
        /// Версия мастер объекта на момент создания связи(!)
        /// </summary>
        [NotNullable]
        MasterVersion,

        /// <summary>
        /// Версия подчиненного объекта на момент создания связи(!)
        /// </summary>
        [NotNullable]
        SlaveVersion,

        /// <summary>
        /// Direction is last, so a field appended after it leaves existing numbers unchanged.
        /// </summary>
        [NotNullable]
        Direction, // Однонаправленная или двунаправленная связь

        /// <summary>
        ///     Ид родительского объекта связи иерархии.
        /// </summary>
        [NotNullable]
        ParentObjectId,

        [NotNullable]
        QuantityDescriptor,

        [NotNullable]
        LinkDescriptor,

        [NotNullable]
        IsTree,

        [NotNullable]
        MasterClassId,

        [NotNullable]
        SlaveClassId,

        [NotNullable]
        Path,

        [NotNullable]
        ComputedRemark
        
        #endregion
    }
}
