/*
 * Declares a flags enum that picks which hierarchy-related objects to include, plus two internal
 * reader contracts. One contract walks a collection through a base reference data reader. The
 * other holds master identifiers, a link path and group, result slave identifiers and a queue of
 * integer links, and runs its queries one call at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelroLia.DOCs;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Loggers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    /// <summary>
    /// These are bit flags. AllLevelDown is 0x02 | 0x08 = 0x0A and AllLevelUp is 0x0C, so test for
    /// LevelDown by masking, not by equality, because AllLevelDown also carries that bit.
    /// </summary>
    [Flags]
    public enum ComplexHierarchyLevelObjectsType
    {
        /// <summary>
        /// Без дополнительных объектов.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Объекты вершин.
        /// </summary>
        Root = 0x01,

        /// <summary>
        /// Дочерние объекты.
        /// </summary>
        LevelDown = 0x02,

        /// <summary>
        /// Родительские объекты.
        /// </summary>
        LevelUp = 0x04,

        /// <summary>
        /// Все объекты.
        /// </summary>
        All = 0x08,

        /// <summary>
        /// Все дочерние объекты.
        /// </summary>
        AllLevelDown = LevelDown | All,

        /// <summary>
        /// Все родительские объекты.
        /// </summary>
        AllLevelUp = LevelUp | All
    }

    internal interface IReaderQueue
    {
        BaseReferenceDataReader Reader { get; }
        ICollection Current { get; }

        void Build(ICollection items);

        /// <summary>
        /// Returns a bool, which lets a caller loop until it reports false.
        /// </summary>
        bool Dequeue();
    }

    internal interface ILinkReader
    {
        ReferenceLoadSettings Settings { get; }
        bool ReturnEmpty { get; set; }
        IReadOnlyCollection<int> MasterIds { get; }
        List<int> LinkPath { get; }
        ParameterGroup LinkGroup { get; }
        bool IsAnyReferenceLink { get; }
        IReadOnlyCollection<int> ResultSlaveIds { get; }
        ReaderQueue<int> LinksQueue { get; }
        /// <summary>
        /// Returns a bool on each call, so a caller can repeat it until it reports false.
        /// </summary>
        bool ExecuteNextQuery();
    }
}
